using UnityEngine;

namespace Cottage
{
    /// <summary>Tempo návštěv: odstupy mezi vyžádanými návštěvami a klid,
    /// který si hra může vyžádat.</summary>
    public static class Tempo
    {
        /// <summary>Minimum mezi dvěma vyžádanými návštěvami.</summary>
        public static float MinGap = 20f;
        /// <summary>Jak dlouho po návštěvě zůstane klid.</summary>
        public static float AfterVisit = 50f;
        /// <summary>Kolik sekund před naplánovanou návštěvou se už nic nevyžádá.</summary>
        public static float BeforeVisit = 20f;

        /// <summary>
        /// -999 lets the first demand and the first check pass immediately. The state is static and
        /// outlives scenes, and Reset clears it.
        /// </summary>
        private static float lastDemand = -999f;
        private static float quietUntil = -999f;

        public static void Reset()
        {
            lastDemand = -999f;
            quietUntil = -999f;
        }

        /// <summary>
        /// Smí tahle chvíle vyžádat návštěvu? NE, když:
        ///  – trvá vyžádaný klid,
        ///  – od poslední je to méně než MinGap,
        ///  – teď zrovna probíhá setkání,
        ///  – do BeforeVisit sekund přijde naplánovaná návštěva.
        /// </summary>
        public static bool CanDemand(Cottage.Core.NightState s)
        {
            // Records nothing. A caller that acts on a true result must call Demand to start the
            // MinGap.
            float t = Time.time;
            if (t < quietUntil) return false;
            if (t - lastDemand < MinGap) return false;
            // Without night state only the timers apply.
            if (s == null) return true;
            if (s.Current != null) return false;                  // právě teď něco klepe
            if (VisitWithin(s, BeforeVisit)) return false;
            return true;
        }

        public static void Demand() => lastDemand = Time.time;

        /// <summary>Klid na daný počet sekund.</summary>
        public static void Quiet(float seconds)
        {
            // Max keeps a longer quiet from being cut short by a shorter request.
            quietUntil = Mathf.Max(quietUntil, Time.time + seconds);
        }

        /// <summary>Je během `seconds` naplánovaná návštěva?</summary>
        public static bool VisitWithin(Cottage.Core.NightState s, float seconds)
        {
            foreach (var v in s.Config.Visits)
                if (v.Hour > s.Clock.Hour && s.Clock.SecondsUntil(v.Hour) < seconds) return true;
            return false;
        }

        /// <summary>Po návštěvě je ještě chvíli klid.</summary>
        public static void VisitOver()
        {
            quietUntil = Mathf.Max(quietUntil, Time.time + AfterVisit);
        }
    }
}
