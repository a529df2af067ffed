/*
 * Collects one MorningEntry per handled visit plus night-wide flags, and turns them into
 * per-outcome counts and a single score.
 */
using System.Collections.Generic;

namespace Cottage.Core
{
    /// <summary>Jedna odbavená návštěva.</summary>
    public sealed class MorningEntry
    {
        public string VisitorId;
        public bool WasHuman;
        /// <summary>Koho návštěva napodobovala.</summary>
        public string Imitates;
        public Decision Decision;
        public Outcome Outcome;
        public Tracks Tracks;
    }

    /// <summary>Ranní shrnutí noci.</summary>
    public sealed class MorningReport
    {
        /// <summary>
        /// The field is readonly only as a reference; entries are added to the existing list.
        /// </summary>
        public readonly List<MorningEntry> Entries = new List<MorningEntry>();
        public bool HejkalCircles;
        public int ForestCallsAnswered;
        public bool WindowWatched;
        public bool KlekaniceAtWindow;

        /// <summary>
        /// This is a linear scan that returns 0 for an empty report.
        /// </summary>
        public int Count(Outcome o)
        {
            int n = 0;
            for (int i = 0; i < Entries.Count; i++) if (Entries[i].Outcome == o) n++;
            return n;
        }

        public int Score()
        {
            int s = 0;
            for (int i = 0; i < Entries.Count; i++)
            {
                // Outcomes without a case add nothing to the score.
                switch (Entries[i].Outcome)
                {
                    case Outcome.BroughtWood: case Outcome.Helped: s += 2; break;
                    case Outcome.WentHome: s += 1; break;
                    case Outcome.Froze: case Outcome.Harmed: s -= 3; break;
                    case Outcome.Circled: s -= 1; break;
                }
            }
            // For example, one Helped, one Harmed and HejkalCircles set give 2 - 3 - 1 = -2.
            if (HejkalCircles) s -= 1;
            return s;
        }
    }
}
