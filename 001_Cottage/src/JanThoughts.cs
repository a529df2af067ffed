using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Jan's thoughts, in three tiers each tied to where the night has got to. Not random lines
    /// – ordered ones. A night with lines of its own says one of them per tier instead.
    /// </summary>
    public sealed class JanThoughts : MonoBehaviour
    {
        /// <summary>
        /// Seconds between thoughts, drawn at random from this range each time.
        /// </summary>
        public float MinGap = 110f, MaxGap = 170f;

        static readonly string[][] Tiers =
        {
            new[] { "Her slippers are still by the stove.",
                    "I came to clear the house out. I haven't touched a thing.",
                    "The cold comes through the walls like water." },
            new[] { "She wrote Jeníček on the first page. Nobody has called me that in thirty years.",
                    "Why can't I remember that winter? Not a single day of it.",
                    "When I talk to myself, the house goes quiet. As if it were listening." },
            new[] { "What if I just let the fire go out.",
                    "Somebody is breathing in the hall. It's me. It's only me.",
                    "I came to empty the house. It's emptying me." }
        };

        /// <summary>Lines per night, one for each tier; a night without its own falls back to the tiers.</summary>
        static readonly string[][] NightLines =
        {
            /* Night 1 */ new[] { "First night in her house. It smells of her.", "The silence here is so loud.", "Thirty years. Why did I never come?" },
            /* Night 2 */ null,
            /* Night 3 */ new[] { "I keep counting the logs. As if it would help.", "There was a boy on a sledge in my dream. Or was it me.", "I haven't heard my own voice all day." },
            /* Night 4 */ new[] { "I don't want to sleep. I don't want to stay awake.", "Grandma, what did you do?", "My hands won't stop shaking. Not from the cold." },
            /* Night 5 */ new[] { "Jan Kubeš, 1953 to 1958. Then who am I?", "Somebody keeps saying Jeníček. In my head. In my voice.", "If I opened the door, would it stop?" },
            /* Night 6 */ new[] { "I could walk out into the snow and just keep walking.", "The house breathes when I don't.", "Nobody would come looking. Nobody did then." },
            /* Night 7 */ new[] { "Last night. Then what?", "Everybody I've heard this week is out there. Everybody.", "Whatever happens, I won't open. I won't." },
        };
        /// <summary>
        /// Index of the next line per tier. A night with its own lines offers one line per tier, so
        /// each tier speaks at most once.
        /// </summary>
        readonly int[] next = new int[3];
        float due = -1f;

        void Update()
        {
            var runner = NightRunner.Instance;
            var flow = GameFlow.Instance;
            if (runner == null || runner.State == null) return;
            if (flow == null || flow.State != FlowState.Night || flow.Paused) return;

            // The first thought comes after 60% of a gap, which is 66 to 102 s with the defaults.
            if (due < 0f) { due = Time.time + Random.Range(MinGap, MaxGap) * 0.6f; return; }
            if (Time.time < due) return;

            var ns = runner.State;
            // While busy, try again in 15 s rather than waiting a whole new gap.
            if (ns.Current != null || BedInteractable.Asleep || DoorInteractable.AtDoor
                || Notebook.Instance != null && Notebook.Instance.IsOpen)
            { due = Time.time + 15f; return; }

            // Thirds of the full night, not of the current clock range.
            int tier = ns.Clock.Progress < 0.33f ? 0 : ns.Clock.Progress < 0.66f ? 1 : 2;
            // Night numbers outside 1 to 7 clamp to the nearest end of the table.
            int night = Mathf.Clamp(ns.Config.Night, 1, NightLines.Length);
            // A null entry, as for night 2, falls back to the tier's three shared lines.
            var source = NightLines[night - 1] != null ? new[] { NightLines[night - 1][tier] } : Tiers[tier];
            // Once a tier is spent, stay silent until the night's progress reaches the next tier.
            if (next[tier] >= source.Length) { due = Time.time + Random.Range(MinGap, MaxGap); return; }

            string line = source[next[tier]++];
            Subtitles.Show(line, 6f);
            GameJournal.Note("Myšlenka: " + line);
            due = Time.time + Random.Range(MinGap, MaxGap);
        }
    }
}
