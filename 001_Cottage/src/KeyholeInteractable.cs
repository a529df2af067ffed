using UnityEngine;

namespace Cottage
{
    /// <summary>The keyhole in Grandma's room, and the rag that closes it.</summary>
    public sealed class KeyholeInteractable : Interactable
    {
        public Renderer Rag;
        /// <summary>
        /// Static so other code can read it without a reference. OnDestroy clears it.
        /// </summary>
        public static bool Plugged { get; private set; }

        /// <summary>
        /// The rag stays hidden until the keyhole is plugged.
        /// </summary>
        void Start() { if (Rag != null) Rag.enabled = false; }

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null || Plugged) return null;
                return Loc.T("Stuff the keyhole with a rag");
            }
        }

        public override void Use()
        {
            // Plugging is one-way: nothing here pulls the rag out again.
            if (Plugged) return;
            Plugged = true;
            if (Rag != null) Rag.enabled = true;
            Sfx.PlayAt("cloth1", transform.position, 0.4f, 1.3f, 6f, 0f);
            PlayerHands.Reach(0.5f);
            GameJournal.Note("Ucpal klíčovou dírku.");
        }

        /// <summary>The next scene's keyhole must not arrive already plugged.</summary>
        void OnDestroy() { Plugged = false; }
    }
}
