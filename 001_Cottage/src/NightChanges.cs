using System.Collections.Generic;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Noc od noci se mění uspořádání domu: od zadané noci se předmět posune a natočí
    /// a v tu noc se změna zapíše do deníku.
    /// </summary>
    public sealed class NightChanges : MonoBehaviour
    {
        [System.Serializable]
        public sealed class Change
        {
            public Transform Target;
            public int FromNight = 3;       // od které noci
            public Vector3 Move;            // o kolik se to posune (lokálně)
            public Vector3 Turn;            // a jak se to natočí
            public string Note;            // co se do deníku napíše (krátce)
        }

        public List<Change> Changes = new List<Change>();

        /// <summary>
        /// One entry per Target, holding its first pose. Several changes on the same Target
        /// therefore stack on that one pose.
        /// </summary>
        private readonly Dictionary<Transform, (Vector3 pos, Quaternion rot)> original = new Dictionary<Transform, (Vector3, Quaternion)>();
        private int applied = -1;

        void Awake()
        {
            foreach (var c in Changes)
            {
                if (c.Target != null && !original.ContainsKey(c.Target))
                    original[c.Target] = (c.Target.localPosition, c.Target.localRotation);
            }
        }

        void Update()
        {
            var flow = GameFlow.Instance;
            // With no flow or progress, the layout for night 1 applies.
            int night = flow != null && flow.Progress != null ? flow.Progress.Night : 1;
            // The layout is rebuilt only when the night number changes, not every frame.
            if (night == applied) return;
            applied = night;

            // Nejdřív každý k původnímu místu, pak jedna změna za druhou — tak se změny
            // správně skládají a změna z minulé noci nezůstane viset ve vzduchu.
            foreach (var kv in original) { kv.Key.localPosition = kv.Value.pos; kv.Key.localRotation = kv.Value.rot; }
            foreach (var c in Changes)
            {
                if (c.Target == null || night < c.FromNight) continue;
                var t = c.Target;
                // Otáčí se kolem středu svých rendererů.
                var centre = t.position;
                bool got = false;
                var b = new Bounds();
                foreach (var r in t.GetComponentsInChildren<Renderer>())
                {
                    if (!got) { b = r.bounds; got = true; }
                    else b.Encapsulate(r.bounds);
                }
                // Without renderers, the turn pivots on the target's own position.
                if (got) centre = b.center;
                var parentRot = t.parent != null ? t.parent.rotation : Quaternion.identity;
                // Conjugating by the parent rotation makes Turn act in the parent's axes while
                // still pivoting around a world-space centre.
                var d = parentRot * Quaternion.Euler(c.Turn) * Quaternion.Inverse(parentRot);
                t.position = centre + d * (t.position - centre);
                t.rotation = d * t.rotation;
                // Move is applied after the turn, in parent space, and is not rotated by Turn.
                t.localPosition += c.Move;
                // The note is written only on exactly FromNight, so a night that is skipped past
                // writes nothing.
                if (night == c.FromNight && !string.IsNullOrEmpty(c.Note))
                    GameJournal.Note("Změna v domě: " + c.Note);
            }
        }
    }
}
