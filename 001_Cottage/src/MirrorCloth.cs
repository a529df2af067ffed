/*
 * Keeps a cloth over a mirror in one of two poses: hung, using the local transform stored in
 * Awake, or lying on the floor after Slip moves, scales and turns it. Covered drives both the
 * prompt and the collider setup. Refresh enables the Behind collider only while the mirror is
 * uncovered and resizes the BoxCollider for the current pose. Use restores the stored hung pose,
 * so Awake must have run first. Use and Slip each return early when the cloth is already in their
 * target state, so repeated calls make no sound or journal entry.
 */
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Zrcadlo zakryté plátnem. Když plátno sklouzne (Slip), leží na podlaze a zrcadlo je odkryté;
    /// hráč ho může znovu zakrýt.
    /// </summary>
    public sealed class MirrorCloth : Interactable
    {
        public bool Covered { get; private set; } = true;
        public Vector3 FloorLocalPos;
        public Vector3 FloorScale = new Vector3(0.45f, 0.04f, 0.55f);
        public Collider Behind;

        /// <summary>
        /// Hung pose is taken from whatever local transform the cloth starts with, and Use restores
        /// exactly these values.
        /// </summary>
        private Vector3 hungPos;
        private Vector3 hungScale;
        private Quaternion hungRot;
        private BoxCollider box;

        void Awake()
        {
            hungPos = transform.localPosition;
            hungRot = transform.localRotation;
            hungScale = transform.localScale;
            box = GetComponent<BoxCollider>();
            Refresh();
        }

        void Refresh()
        {
            if (Behind != null) Behind.enabled = !Covered;
            if (box == null) return;
            if (Covered)
            {
                // t is the thinnest axis of the hung scale. That axis gets box size 6 and the
                // others get 1, which thickens the collider across the cloth's thin side. For
                // example, hungScale (1, 1.2, 0.02) gives size (1, 1, 6). If two axes tie for
                // smallest, both get 6.
                float t = Mathf.Min(hungScale.x, Mathf.Min(hungScale.y, hungScale.z));
                box.size = new Vector3(hungScale.x == t ? 6f : 1f, hungScale.y == t ? 6f : 1f, hungScale.z == t ? 6f : 1f);
            }
            else
            {
                // On the floor the box is stretched to 5 along local Y, the axis that FloorScale
                // makes thinnest (0.04).
                box.size = new Vector3(1f, 5f, 1f);
            }
        }

        public override string Prompt
        {
            get
            {
                // No prompt is given while the cloth is covered or when Night or its State is
                // null, so the action is offered only during a night with the cloth on the floor.
                if (Night == null || Night.State == null || Covered) return null;
                return Loc.T("Cover the mirror");
            }
        }

        public override void Use()
        {
            if (Covered) return;
            Covered = true;
            transform.localPosition = hungPos;
            transform.localRotation = hungRot;
            transform.localScale = hungScale;
            Refresh();
            Sfx.PlayAt("cloth1", transform.position, 0.5f, 1f);
            PlayerHands.Reach(0.7f);
            GameJournal.Note("Zakryl zrcadlo: " + transform.parent.name);
        }

        /// <summary>Plátno sklouzne ze zrcadla na podlahu.</summary>
        public void Slip()
        {
            if (!Covered) return;
            Covered = false;
            Sfx.PlayAt("cloth1", transform.position, 0.95f, 0.7f, 30f, 2500f);
            Sfx.PlayAt("cloth1", transform.position, 0.5f, 0.55f, 30f, 1800f);
            Subtitles.Directional("Cloth slides to the floor somewhere in the house", transform.position);
            transform.localPosition = FloorLocalPos;
            transform.localScale = FloorScale;
            // Lying flat keeps only the hung yaw, offset by 17 degrees, and drops pitch and roll.
            transform.localRotation = Quaternion.Euler(0, hungRot.eulerAngles.y + 17f, 0);
            Refresh();
            GameJournal.Note("Plátno sklouzlo ze zrcadla: " + transform.parent.name);
        }
    }
}
