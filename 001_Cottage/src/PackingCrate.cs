using UnityEngine;
using System;

namespace Cottage
{
    /// <summary>
    /// Grandma's packing crate. The item in hand is packed into it.
    /// </summary>
    public sealed class PackingCrate : Interactable
    {
        public static PackingCrate Instance { get; private set; }

        private void Awake() { Instance = this; }
        private void OnDestroy() { if (Instance == this) Instance = null; }

        public override string Prompt
        {
            get
            {
                // With no night state, the crate shows no prompt at all.
                if (Night == null || Night.State == null) return null;
                // Holding something takes precedence over the packed count.
                if (HeldThing.Current != null) return Loc.T("Put it in the crate");

                int total = 0, done = 0;
                foreach (var item in CleanupItem.All) { total++; if (item.Done) done++; }
                // No cleanup items in the scene means no prompt.
                if (total <= 0) return null;

                return Loc.F("Grandmother's things: {0} of {1} packed", done, total);
            }
        }

        public override void Use()
        {
            var item = HeldThing.Current;
            if (item == null) return;
            item.PackFromHand();
            PlayerHands.Reach(0.8f);
        }

        /// <summary>
        /// Throws up to <paramref name="count"/> packed items out of the crate to seeded spots around the house.
        /// Returns how many were moved.
        /// </summary>
        public static int ScatterFromCrate(int count, int seed)
        {
            int moved = 0;
            // Shuffle the packed items deterministically by seed.
            var candidates = CleanupItem.All.FindAll(c => c.Done);
            var rng = new System.Random(seed);
            // Fisher–Yates shuffle: the same seed and the same item order pick the same items.
            for (int i = candidates.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                (candidates[i], candidates[j]) = (candidates[j], candidates[i]);
            }
            foreach (var item in candidates)
            {
                // If fewer items are packed than count, all of them move.
                if (moved >= count) break;
                // Each spot depends on the item's Index and the seed, so a replay lands items in
                // the same places.
                item.ScatterTo(ScatterSpots.For(item.Index, seed));
                moved++;
            }
            if (moved > 0)
            {
                if (Instance != null) Sfx.PlayAt("log_thud_1", Instance.transform.position, 0.5f, 0.8f, 20f);
                GameJournal.Note(string.Format("Bytost rozházela {0} věcí z bedny po domě.", moved));
            }
            return moved;
        }
    }
}
