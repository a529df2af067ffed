namespace Cottage.Core {
    /// <summary>What is on hand when the night begins.</summary>
    public sealed class Supplies {
        /// <summary>
        /// Counts are kept so that DampMatches ≤ Matches, SourMilk ≤ Milk and FalseSalt ≤ Salt. The
        /// spoiled ones are a part of each total.
        /// </summary>
        public int Logs;
        public int Matches;
        public int Candles;

        /// <summary>Kerosene in the lamp. None left and the lamp is dark.</summary>
        public float KeroseneSeconds;

        /// <summary>Salt for the gift and for the step.</summary>
        public int Salt;
        /// <summary>
        /// What is not salt: it pours and lies on the step like salt, and there is nothing behind it.
        /// </summary>
        public int FalseSalt;

        /// <summary>
        /// Bread, milk and matches for the visitors who come bearing gifts.
        /// </summary>
        public int Bread;
        public int Milk;
        public int SourMilk;
        public int Woodpile;
        /// <summary>
        /// Matches too damp to stay lit; striking one spends it for nothing.
        /// </summary>
        public int DampMatches;

        /// <summary>
        /// Every field is a value type, so the clone shares nothing with the original.
        /// </summary>
        public Supplies Clone() { return (Supplies)MemberwiseClone(); }

        /// <returns>True if both the bread and the salt are here.</returns>
        public bool HasGift { get { return Bread > 0 && Salt > 0; } }

        /// <summary>Takes one gift: a round of bread and a pinch of salt.</summary>
        /// <returns>False, taking nothing, if either is missing.</returns>
        public bool TakeGift() {
            if (!HasGift) return false;
            Bread--;
            Salt--;
            return true;
        }

        public bool TakeLog() {
            if (Logs <= 0) return false;
            Logs--;
            return true;
        }

        public bool TakeMatch() {
            if (Matches <= 0) return false;
            // When every match left is damp, the one taken is damp too.
            if (DampMatches >= Matches) DampMatches--;
            Matches--;
            return true;
        }

        /// <summary>Strikes a match; a damp one is spent like any other.</summary>
        /// <param name="roll">0..1, from whatever decides the night's spoilage.</param>
        /// <param name="damp">True when the match was one of the damp ones.</param>
        /// <returns>False if there were none to strike at all.</returns>
        public bool StrikeMatch(double roll, out bool damp) {
            damp = false;
            if (Matches <= 0) return false;
            // The chance of a damp match is the damp share. With 2 damp of 8, a roll below 0.25
            // strikes a damp one. Either way one leaves Matches.
            if (DampMatches > 0 && roll < (double)DampMatches / Matches) {
                DampMatches--;
                damp = true;
            }
            Matches--;
            return true;
        }

        /// <summary>Takes a milk; the sour ones go first.</summary>
        /// <param name="sour">True if the one taken was one of the sour ones.</param>
        public bool TakeMilk(out bool sour) {
            sour = false;
            if (Milk <= 0) return false;
            // No roll here: every sour milk is taken before any good one.
            if (SourMilk > 0) {
                SourMilk--;
                sour = true;
            }
            Milk--;
            return true;
        }
    }

}
