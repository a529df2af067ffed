using System.Collections.Generic;

namespace Cottage.Core.Scenarios {
    /// <summary>
    /// What one night leaves behind for the nights after it.
    /// </summary>
    public sealed class CampaignProgress {
        public bool TomasFroze;
        public bool TomasHelped;

        public int HumansFrozen;
        public int CreaturesLetIn;
        public int Seed;

        public int ChoppedLogs;
        public int CleanedMask;
        public int ScatteredMask;

        public bool CellarSacksMoved;
        public bool CellarKey;

        public bool CellarUnlocked;
        public bool CellarVisited;
        public bool CellarTinTaken;

        public bool MittenTaken;

        public int BurntMask;
        public int DiaryPages;
        public NightEcho Echo;

        public int Night = 1;   // which night this is about
        public List<string> MissingNext = new List<string>();   // who the creatures let in were standing in as

        /// <summary>Reduces a morning's report to its flags.</summary>
        public static NightEcho EchoOf(MorningReport r) {
            // Flags combine. Kind is given only when no other flag was raised.
            var e = NightEcho.None;
            if (r == null) return e;
            bool kindness = false;
            foreach (var en in r.Entries) {
                if (en.Outcome == Outcome.Harmed) e |= NightEcho.LetIn;
                if (en.Outcome == Outcome.Froze) e |= NightEcho.Froze;
                if (en.Outcome == Outcome.Circled) e |= NightEcho.Circled;
                // Only a human sent home counts as turned away.
                if (en.WasHuman && en.Outcome == Outcome.WentHome) e |= NightEcho.TurnedAway;
                if (en.Outcome == Outcome.BroughtWood || en.Outcome == Outcome.Helped) kindness = true;
            }
            if (r.WindowWatched) e |= NightEcho.Watched;
            if (r.HejkalCircles) e |= NightEcho.Hejkal;
            if (e == NightEcho.None && kindness) e = NightEcho.Kind;   // a kindness lands even on a quiet night
            return e;
        }

        public void Record(int night, MorningReport r) {
            // Night, Echo and MissingNext are replaced each night. The counts and the tourist flags
            // only ever grow.
            Night = night;
            Echo = EchoOf(r);
            MissingNext.Clear();
            foreach (var en in r.Entries) {
                if (en.Outcome == Outcome.Froze) HumansFrozen++;
                if (en.Outcome == Outcome.Harmed) CreaturesLetIn++;
                // Each imitated name goes in once, however many times it was let in.
                if (en.Outcome == Outcome.Harmed && !string.IsNullOrEmpty(en.Imitates)
                    && !MissingNext.Contains(en.Imitates)) MissingNext.Add(en.Imitates);
                if (en.VisitorId == "tourist" && en.Outcome == Outcome.Froze) TomasFroze = true;
                if (en.VisitorId == "tourist" && en.Outcome == Outcome.Helped) TomasHelped = true;
            }
        }
    }
}
