/*
 * Adds a fixed bundle of matches, candles and salt to the night's supplies once. The take is
 * recorded in the GameFlow progress, so the prompt disappears afterwards.
 */
using UnityEngine;

namespace Cottage
{
    /// <summary>Zásoba ve sklepě, kterou na začátku nemáš; vzít se dá jen jednou.</summary>
    public sealed class SupplyFind : Interactable
    {
        public string PromptText = "Open the tea tin";
        public string FoundText = "Matches in a box sealed with wax – dry. Two candles. A little bag of salt.";
        public int Matches = 6;
        public int Candles = 2;
        public int Salt = 2;

        /// <summary>
        /// Reads the flag from GameFlow progress rather than from this object, so it is false
        /// whenever GameFlow or its progress is absent.
        /// </summary>
        private bool Taken => GameFlow.Instance != null && GameFlow.Instance.Progress != null
                              && GameFlow.Instance.Progress.CellarTinTaken;

        public override string Prompt => Night != null && Night.State != null && !Taken
            ? Loc.T(PromptText) : null;

        public override void Use()
        {
            if (Taken) return;
            var flow = GameFlow.Instance;
            if (flow != null && flow.Progress != null) flow.Progress.CellarTinTaken = true;

            var s = Night.State.Supplies;
            // Counts are added, not set, so existing supplies are kept.
            s.Matches += Matches; s.Candles += Candles; s.Salt += Salt;
            Sfx.PlayAt("metalLatch", transform.position, 0.3f, 1.4f, 6f);
            Subtitles.Show(FoundText, 6f);
            GameJournal.Note($"Plechovka ve sklepě: sirky +{Matches}, svíčky +{Candles}, sůl +{Salt}.");
        }
    }
}
