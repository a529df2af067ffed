using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// A thing in the room you can look at. Each look shows the next of its lines;
    /// once the night is far enough along, a late line can show at the end.
    /// </summary>
    public sealed class MemoryInteractable : Interactable
    {
        public string[] Lines;
        public float LateProgress = 0.55f;
        public string LateLine;

        public string PromptText = "Look closer";
        public string Sound = "cloth1";

        /// <summary>
        /// Below Lines.Length, index is the next line; Lines.Length means all lines shown, and
        /// Lines.Length + 1 means done.
        /// </summary>
        int index;
        float lastUse = -10f;
        bool lateShown;

        bool LatePending => !lateShown && !string.IsNullOrEmpty(LateLine)
                            && Night != null && Night.State != null && Night.State.Clock.Progress >= LateProgress;

        /// <summary>
        /// True once the listed lines have run out and no late line is pending,
        /// so the object has nothing more to say.
        /// </summary>
        public bool Exhausted => Lines != null && index > Lines.Length && !LatePending;

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null || Exhausted) return null;
                var s = Loc.T(PromptText);
                // This counts the next line, so four lines after one look gives (2/4).
                if (Lines != null && Lines.Length > 2 && index > 0 && index < Lines.Length)
                    s += $" ({index + 1}/{Lines.Length})";
                return s;
            }
        }

        public override void Use()
        {
            if (Lines == null || Lines.Length == 0) return;
            // Presses that come too close together are ignored.
            if (Time.time - lastUse < 0.6f) return;
            lastUse = Time.time;
            if (Exhausted) return;

            string line;
            // A pending late line replaces the last listed line, so with three lines it comes
            // third.
            if (index >= Lines.Length - 1 && LatePending)
            {
                line = LateLine;
                lateShown = true;
                // If it is the last beat, leave the listed lines behind it.
                if (index < Lines.Length) index = Lines.Length;
            }
            else if (index < Lines.Length)
            {
                line = Lines[index];
                index++;
            }
            else
            {
                line = "Nothing more here.";
                // A late line that becomes pending later still shows, because Exhausted then turns
                // false.
                index = Lines.Length + 1;
            }
            Sfx.PlayAt(Sound, transform.position, 0.45f, 1f, 6f);
            Subtitles.Show(line, 6f);
            // The note uses the GameObject name, not the line shown.
            GameJournal.Note("Vzpomínka: " + name);
        }
    }
}
