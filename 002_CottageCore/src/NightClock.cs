using System;

namespace Cottage.Core
{
    /// <summary>
    /// Noc od soumraku do svítání. Čtrnáct herních hodin od 17:00 do 7:00
    /// se promítá do skutečné délky noci v sekundách.
    /// </summary>
    public sealed class NightClock
    {
        public const float DuskHour = 17f;
        /// <summary>
        /// Hours after midnight go past 24, so 31 is 7:00. Format wraps them back.
        /// </summary>
        public const float DawnHour = 31f;          // 7:00 dalšího dne
        public const float MaxSpringHours = 8f;     // plně natažené hodiny jdou 8 hodin

        public float RealNightSeconds { get; }
        public float Hour { get; private set; }        // skutečný čas ve světě chalupy
        public float ShownHour { get; private set; }   // co ukazují hodiny
        public float SpringHours { get; private set; }
        public float Progress => Clamp01((Hour - DuskHour) / (DawnHour - DuskHour));
        /// <summary>
        /// With 960 s: 14/960 ≈ 0.0146 h/s, so a game hour lasts about 68.6 s.
        /// </summary>
        public float GameHoursPerSecond => (DawnHour - DuskHour) / RealNightSeconds;
        public bool IsDawn => Hour >= DawnHour;
        public bool PendulumRunning => SpringHours > 0f && !Halted;

        /// <summary>Hodiny někdo zastavil; znovu se rozejdou po natažení.</summary>
        public bool Halted { get; private set; }
        public void Halt() => Halted = true;

        public NightClock(float realNightSeconds, float startSpringHours = 4f)
        {
            if (realNightSeconds <= 0f) throw new ArgumentOutOfRangeException(nameof(realNightSeconds));
            RealNightSeconds = realNightSeconds;
            Hour = DuskHour;
            ShownHour = DuskHour;
            SpringHours = Math.Min(MaxSpringHours, Math.Max(0f, startSpringHours));
        }

        public void Tick(float dt)
        {
            if (dt <= 0f || IsDawn) return;
            float delta = dt * GameHoursPerSecond;
            // World time runs even while the clock is stopped. Only ShownHour lags.
            Hour = Math.Min(DawnHour, Hour + delta);
            // hodiny jdou, jen dokud mají natažené pero
            if (SpringHours > 0f && !Halted)
            {
                // The spring runs down in game hours. A 4 h spring from 17:00 stops the hands at
                // 21:00.
                float shown = Math.Min(delta, SpringHours);
                ShownHour += shown;
                SpringHours -= shown;
            }
        }

        public void Wind(float hours)
        {
            if (hours <= 0f) return;
            // Winding restarts a halted clock. The spring never goes past 8 h.
            Halted = false;
            SpringHours = Math.Min(MaxSpringHours, SpringHours + hours);
        }

        /// <summary>Skutečné sekundy do daného času (0, pokud už nastal).</summary>
        public float SecondsUntil(float hour) =>
            Math.Max(0f, (hour - Hour) / GameHoursPerSecond);

        public static string Format(float hour)
        {
            // Minutes are truncated, not rounded: 17.5 gives "17:30" and 31 gives "07:00".
            float wrapped = hour % 24f;
            int h = (int)wrapped;
            int m = (int)((wrapped - h) * 60f);
            return h.ToString("00") + ":" + m.ToString("00");
        }

        static float Clamp01(float v) => v < 0f ? 0f : (v > 1f ? 1f : v);
    }
}
