using UnityEngine;

namespace Cottage {
    /// <summary>Something the player can use: a prompt, a use action and an optional hold time.</summary>
    public abstract class Interactable : MonoBehaviour
    {
        public abstract string Prompt { get; }
        public abstract void Use();
        public virtual float HoldSeconds => 0f;
        /// Whether the thing can also be used in the morning.
        public virtual bool InMorning => false;
        /// <summary>
        /// Shortcut for subclasses; it may be null, which callers such as InteractHighlight check.
        /// </summary>
        protected static NightRunner Night => NightRunner.Instance;
    }
}
