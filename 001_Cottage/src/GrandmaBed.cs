using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Babička's bed, which the player can tidy the way she left it.
    ///
    /// Getting up from the bed rumples it: the hollow shows, the pillow is pushed aside and the bed creaks.
    /// During a night the player can smooth the duvet again, which puts everything back.
    ///
    /// The state lives here, not in NightState: it is visible world state of this one object.
    /// </summary>
    public sealed class GrandmaBed : Interactable
    {
        public Transform Dent;     // the hollow where the player lay
        public Transform Pillow;

        public bool Rumpled { get; private set; }
        public int Times { get; private set; }

        Quaternion pillowRot;
        Vector3 pillowPos;

        void Awake()
        {
            // The rest pose is captured once. Use restores it, and Rumple offsets from it, so
            // repeated rumples never add up.
            if (Pillow != null) { pillowRot = Pillow.localRotation; pillowPos = Pillow.localPosition; }
            if (Dent != null) Dent.gameObject.SetActive(false);
        }

        /// <summary>
        /// A prompt is offered only during a night, and only while the bed is rumpled.
        /// </summary>
        public override string Prompt =>
            Interactable.Night != null && Interactable.Night.State != null && Rumpled
                ? Loc.T("Smooth the duvet") : null;

        public override void Use()
        {
            if (!Rumpled) return;
            Rumpled = false;
            if (Dent != null) Dent.gameObject.SetActive(false);
            if (Pillow != null) { Pillow.localRotation = pillowRot; Pillow.localPosition = pillowPos; }
            Sfx.PlayAt("cloth1", transform.position, 0.5f, 0.9f, 8f, 0f);
            PlayerHands.Reach(0.8f);

            // Only after the first time the bed was rumpled.
            if (Times == 1)
                Subtitles.Show("The duvet is warm.", 3f);

            GameJournal.Note("Urovnal babiččinu postel.");
        }

        /// <summary>Called when the player gets up from the bed: shows the hollow, pushes the pillow aside
        /// and makes the bed creak.</summary>
        public void Rumple()
        {
            // Without this guard, getting up twice would count twice and creak again.
            if (Rumpled) return;
            Rumpled = true;
            Times++;
            if (Dent != null) Dent.gameObject.SetActive(true);
            if (Pillow != null)
            {
                // 18° about the pillow's own vertical axis, shifted 0.12 m and 0.05 m.
                Pillow.localRotation = pillowRot * Quaternion.Euler(0f, 18f, 0f);
                Pillow.localPosition = pillowPos + new Vector3(0.12f, 0f, 0.05f);
            }
            Sfx.PlayAt("creak3", transform.position, 0.7f, 0.85f, 18f, 0f);
            Sfx.PlayAt("creak1", transform.position + Vector3.right * 0.3f, 0.4f, 0.7f, 14f, 0f);
            GameJournal.Note("Babiččina postel je ulehaná.");
        }
    }
}
