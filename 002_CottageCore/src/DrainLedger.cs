/*
 * Accumulates sanity loss per cause in a double array indexed by the cause's integer value, keeps
 * a running total alongside it, and returns ranked, filtered breakdowns through Top and Sorted.
 */
using System;
using System.Collections.Generic;

namespace Cottage.Core
{
    /// <summary>
    /// Úbytek příčetnosti rozepsaný podle příčin. Součet se počítá zvlášť,
    /// rozpis slouží jen k ohlédnutí zpět.
    /// </summary>
    public sealed class DrainLedger
    {
        /// <summary>
        /// The slot count equals the number of SanityCause members, so indexing assumes their
        /// values run from 0 to Causes-1.
        /// </summary>
        public static readonly int Causes = Enum.GetValues(typeof(SanityCause)).Length;
        readonly double[] amounts = new double[Causes];
        double total;

        public float Total => (float)total;

        public void Add(SanityCause cause, float amount)
        {
            // The negated test drops zero, negative and NaN amounts alike.
            if (!(amount > 0f)) return;
            amounts[(int)cause] += amount;
            total += amount;
        }

        public float Of(SanityCause cause) => (float)amounts[(int)cause];

        /// <summary>Všechny nenulové položky od největší k nejmenší.</summary>
        public List<DrainEntry> Sorted() => Top(Causes, 0f);

        public List<DrainEntry> Top(int max, float minAmount, params SanityCause[] skip)
        {
            var list = new List<DrainEntry>();
            for (int i = 0; i < Causes; i++)
            {
                float a = (float)amounts[i];
                if (a <= 0f || a < minAmount) continue;
                if (skip != null && Array.IndexOf(skip, (SanityCause)i) >= 0) continue;
                list.Add(new DrainEntry { Cause = (SanityCause)i, Amount = a });
            }
            // Largest amounts come first, and equal amounts fall back to ascending cause value, so
            // the order is the same on every call.
            list.Sort((x, y) => x.Amount == y.Amount
                ? ((int)x.Cause).CompareTo((int)y.Cause)
                : y.Amount.CompareTo(x.Amount));
            // A negative max is treated as zero and empties the list.
            if (list.Count > max) list.RemoveRange(Math.Max(0, max), list.Count - Math.Max(0, max));
            return list;
        }
    }
}
