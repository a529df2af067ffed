/*
 * Shows what was left on the doorstep and lets the player take it while the night state reports
 * the door open. Update switches each visual on or off from the state's counts every frame. Prompt
 * and Use apply the same checks, and logs come first: they go into the player's carry through
 * WoodStoreInteractable. Only when no logs remain does a use take the bread, the milk and the
 * letter in a single step.
 */
using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    /// <summary>
    /// Věci, které někdo nechal na zápraží – polena, chléb, mléko nebo dopis.
    /// Vzít je jde jen při otevřených dveřích.
    /// </summary>
    public sealed class DoorstepItem : Interactable
    {
        public GameObject LogsVisual;
        public GameObject BreadVisual;
        public GameObject MilkVisual;
        public GameObject LetterVisual;

        public override string Prompt
        {
            get
            {
                if (!Night || Night.State == null) return null;
                var s = Night.State;
                // Uses the same gate as Use, so the prompt only shows when a use could act.
                if (!s.HasDoorstep || !s.Heat.DoorOpen) return null;
                if (s.DoorstepLogs > 0)
                    return WoodStoreInteractable.Carrying > 0
                        ? Loc.T("Your arms are full")
                        : Loc.F("Carry in the wood ({0})", s.DoorstepLogs);
                if (s.DoorstepLetter != null) return Loc.T("Pick up the letter");
                return Loc.T("Take what was left on the step");
            }
        }

        public override void Use()
        {
            var s = Night.State;
            if (!s.HasDoorstep || !s.Heat.DoorOpen) return;

            if (s.DoorstepLogs > 0)
            {
                // While any logs remain, the other items can't be taken either, so with full arms
                // a use does nothing.
                if (WoodStoreInteractable.Carrying > 0) return;   // ruce už jsou plné
                int logs = s.TakeDoorstepLogs();
                WoodStoreInteractable.StartCarry(logs);
                Sfx.PlayAt(Sfx.Variant("log_thud_", 5), transform.position, 0.6f, 1.1f, 12f);
                Subtitles.Show("You pick the frozen logs out of the snow.", 3f);
                GameJournal.Note($"Odnesl ze zápraží {logs} polen.");
                return;
            }

            // This is read before TakeDoorstep is called, so the bread and milk message reflects
            // what was on the step before taking.
            bool leftThings = s.DoorstepBread > 0 || s.DoorstepMilk > 0;
            string letter = s.TakeDoorstep();
            if (leftThings)
                Subtitles.Show("Bread wrapped in a cloth, a can of milk. Still a little warm.", 4f);
            if (letter != null)
            {
                Sfx.Play2D("bookFlip1", 0.5f, 1f);
                Notebook.AddLetter(letter);
                Subtitles.Show(letter, 10f);
                GameJournal.Note("Vzal ze zápraží dopis.");
            }
        }

        void Update()
        {
            // With no Night or no state, every visual is hidden.
            var s = Night != null ? Night.State : null;
            bool has = s != null;
            if (LogsVisual) LogsVisual.SetActive(has && s.DoorstepLogs > 0);
            if (BreadVisual) BreadVisual.SetActive(has && s.DoorstepBread > 0);
            if (MilkVisual) MilkVisual.SetActive(has && s.DoorstepMilk > 0);
            if (LetterVisual) LetterVisual.SetActive(has && s.DoorstepLetter != null);
        }
    }
}
