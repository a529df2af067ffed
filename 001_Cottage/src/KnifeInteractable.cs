using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// A kitchen knife. It can be taken unless it already lies under the pillow, and put away again.
    /// </summary>
    public sealed class KnifeInteractable : Interactable
    {
        /// <summary>
        /// Static so other code can read it. It is cleared by PutAway or when this component is
        /// destroyed.
        /// </summary>
        public static bool Held { get; private set; }
        public Renderer[] Visual;

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null) return null;
                // Not offered while held or while the knife is under the pillow.
                if (Held || BedInteractable.KnifeUnderPillow) return null;
                return Loc.T("Take the knife");
            }
        }

        public override void Use()
        {
            if (Held || BedInteractable.KnifeUnderPillow) return;
            Held = true;
            // The displayed knife vanishes once taken.
            if (Visual != null) foreach (var r in Visual) if (r != null) r.enabled = false;
            Sfx.PlayAt("metalLatch", transform.position, 0.3f, 2f, 6f, 0f);
            GameJournal.Note("Vzal nůž.");
        }

        /// <summary>The knife is no longer held.</summary>
        public static void PutAway() { Held = false; }
        /// <summary>Scene unload – the knife is no longer held.</summary>
        void OnDestroy() { Held = false; }
    }
}
