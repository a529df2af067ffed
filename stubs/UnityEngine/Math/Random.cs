// Stand-in for Unity's Random: only the members the game calls, plus InitState for repeatable runs.
namespace UnityEngine
{
    /// <summary>The engine's shared random number source.</summary>
    public static class Random
    {
        // Seeded from the clock, as a fresh game session would be, until InitState is called.
        static System.Random rng = new System.Random();

        /// <summary>Restarts the sequence from seed, so a run can be repeated.</summary>
        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value
        {
            get
            {
                // Next() gives [0, int.MaxValue - 1]; dividing by the top value includes 1.
                return (float)(rng.Next() / (double)(int.MaxValue - 1));
            }
        }

        /// <summary>A float in [minInclusive, maxInclusive], both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        /// <summary>An int in [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return rng.Next(minInclusive, maxExclusive);
        }
    }
}
