using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// A door that is locked and barred: using it only says so.
    /// </summary>
    public sealed class LockedDoor : Interactable
    {
        public override string Prompt => Loc.T("The door is locked and barred");

        /// <summary>
        /// Nothing changes state: the prompt is fixed and using the door only shows a subtitle.
        /// </summary>
        public override void Use() => Subtitles.Show("Locked.", 2.5f);
    }
}
