/*
 * Splits logs at a chopping block in two modes, chosen by the GameFlow state. In the morning it
 * allows up to MaxPerMorning chops. Each chop reveals the next hidden log object and reports the
 * count to GameFlow. At night, outside, each chop adds one log to a shared armful capped at 3 and
 * tells NightOutside, whose ChopsLeft limits how many remain. Prompt shows text for the same
 * conditions that Use checks.
 */
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    public sealed class ChoppingBlock : Interactable
    {
        /// <summary>Polena po štípání (skrytá, ukazují se po jednom).</summary>
        public GameObject[] SplitLogs;
        /// <summary>
        /// The closing subtitle says three logs and fires only when Chopped equals this cap
        /// exactly.
        /// </summary>
        public int MaxPerMorning = 3;
        /// <summary>
        /// Kept on this instance; nothing here resets it.
        /// </summary>
        public int Chopped { get; private set; }

        /// <summary>
        /// Lets the block be used in the morning as well.
        /// </summary>
        public override bool InMorning => true;
        /// <summary>
        /// A night chop needs a longer hold, 2.2 s against 1.4 s.
        /// </summary>
        public override float HoldSeconds => AtNight ? 2.2f : 1.4f;

        void Start()
        {
            // Every split log starts hidden; each morning chop reveals them in array order.
            if (SplitLogs != null)
                foreach (var l in SplitLogs) if (l != null) l.SetActive(false);
        }


        static bool AtNight => GameFlow.Instance != null && GameFlow.Instance.OutAtNight;
        public override string Prompt
        {
            get
            {
                var g = GameFlow.Instance;
                if (g == null) return null;
                if (g.State == FlowState.Morning)
                    return Chopped >= MaxPerMorning
                        ? Loc.T("Enough for tonight. Your hands are numb.")
                        : Loc.F("Split a log for tonight ({0}/{1})", Chopped, MaxPerMorning);
                var outside = NightOutside.Instance;
                if (!AtNight || outside == null) return null;
                // Arms are full if the player holds anything or already carries 3 logs.
                if (HeldThing.Current != null || WoodStoreInteractable.Carrying >= 3)
                    return Loc.T("Your arms are full");
                return outside.ChopsLeft <= 0
                    ? Loc.T("The rest is frozen into one block. No more tonight.")
                    : Loc.F("Split a log – it will be heard ({0} in your arms)", WoodStoreInteractable.Carrying);
            }
        }

        public override void Use()
        {
            var g = GameFlow.Instance;
            if (g == null) return;
            if (g.State == FlowState.Morning)
            {
                if (Chopped >= MaxPerMorning) return;
                Sfx.PlayAt("chop", transform.position, 1f, Random.Range(0.92f, 1.06f), 30f);
                PlayerHands.Reach(0.8f);
                // Chops beyond the SplitLogs array still count but reveal nothing.
                if (SplitLogs != null && Chopped < SplitLogs.Length && SplitLogs[Chopped] != null)
                    SplitLogs[Chopped].SetActive(true);
                Chopped++;
                g.MorningChopped = Chopped;
                if (Chopped == MaxPerMorning) Subtitles.Show("Three logs. That will have to do.", 3);
                return;
            }

            var outside = NightOutside.Instance;
            // The same conditions as the night prompt, plus needing ChopsLeft above zero.
            if (!AtNight || outside == null || outside.ChopsLeft <= 0 || HeldThing.Current != null) return;
            // If AddToCarry refuses, there is no sound and no chop is used up.
            if (!WoodStoreInteractable.AddToCarry(1, 3)) return;
            // Heard over 45 units at night against 30 in the morning.
            Sfx.PlayAt("chop", transform.position, 1f, Random.Range(0.92f, 1.06f), 45f);
            PlayerHands.Reach(0.8f);
            outside.Chopped();
            // The full-arms message wins when both it and the out-of-chops message apply.
            if (WoodStoreInteractable.Carrying >= 3)
                Subtitles.Show("An armful. Back inside.", 3);
            else if (outside.ChopsLeft <= 0)
                Subtitles.Show("The rest is frozen into one block. No more tonight.", 3);
            GameJournal.Note($"Naštípal v noci poleno (v náručí {WoodStoreInteractable.Carrying}, zbývá {outside.ChopsLeft}).");
        }
    }
}
