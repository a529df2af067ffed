/*
 * Tracks a lamp, a candle and match strikes, drawing kerosene and candles from a shared Supplies
 * object; callers light or put out each source, and Tick burns them down.
 */
using System;

namespace Cottage.Core
{
    /// <summary>
    /// Světlo v chalupě: petrolejová lampa, svíčky a zápalky.
    /// </summary>
    public sealed class LightModel
    {
        readonly Supplies supplies;
        public bool LampLit { get; private set; }
        public float CandleLeft { get; private set; }
        public bool CandleLit => CandleLeft > 0f;
        public bool AnyLight => LampLit || CandleLit;
        public float CandleSeconds = 600f;
        public bool CurtainsDrawn { get; set; }

        public LightModel(Supplies supplies) => this.supplies = supplies;

        /// <summary>Šance, že zápalka vzplane; třesoucí se ruka ji snižuje.</summary>
        public static float StrikeChance(float shiver) => 0.92f - 0.55f * Clamp01(shiver);

        /// <summary>True, když zápalka vzplane.</summary>
        public bool StrikeMatch(float shiver, double roll)
        {
            // The supplies check gets a value derived from the same roll, while the ignition test
            // below compares roll itself.
            double x = (roll * 7919.0) % 1.0;
            // Clearing the damp flag on refusal keeps the result of an earlier strike from
            // lingering.
            if (!supplies.StrikeMatch(x, out bool damp)) { LastMatchDamp = false; return false; }
            LastMatchDamp = damp;
            if (damp) return false;
            // StrikeChance falls from 0.92 with no shiver to 0.37 at full shiver; shiver 0.5 gives
            // 0.645, so a roll of 0.7 fails.
            return roll < StrikeChance(shiver);
        }

        /// <summary>Poslední zápalka byla vlhká.</summary>
        public bool LastMatchDamp { get; private set; }

        public bool LightLamp()
        {
            // Lighting needs kerosene left and uses no match here, and it resets dimming so the
            // lamp always starts at full burn.
            if (LampLit || supplies.KeroseneSeconds <= 0f) return false;
            LampLit = true;
            Dimmed = false;
            return true;
        }

        public void PutOutLamp()
        {
            LampLit = false;
            Dimmed = false;
        }

        /// <summary>Lampa ztlumená knotem: svítí dál a pálí méně petroleje.</summary>
        public bool Dimmed { get; private set; }
        public const float DimmedBurn = 0.3f;
        /// <summary>
        /// This is ignored while the lamp is out, so dimming cannot be set in advance.
        /// </summary>
        public void SetDimmed(bool dim) { if (LampLit) Dimmed = dim; }

        public bool LightCandle()
        {
            if (CandleLit || supplies.Candles <= 0) return false;
            supplies.Candles--;
            CandleLeft = CandleSeconds;
            return true;
        }

        public void PutOutCandle()
        {
            CandleLeft = 0f;
        }

        public void Extinguish()
        {
            LampLit = false;
            Dimmed = false;
            CandleLeft = 0f;
        }

        public void Tick(float dt)
        {
            if (dt <= 0f) return;
            if (LampLit)
            {
                // tlumená lampa pálí méně petroleje
                supplies.KeroseneSeconds = Math.Max(0f, supplies.KeroseneSeconds - dt * (Dimmed ? DimmedBurn : 1f));
                // Dimmed, the lamp uses 0.3 s of kerosene per second, so 10 s dimmed costs 3 s; at
                // zero the lamp goes out and dimming clears.
                if (supplies.KeroseneSeconds <= 0f) { LampLit = false; Dimmed = false; }
            }
            if (CandleLeft > 0f) CandleLeft = Math.Max(0f, CandleLeft - dt);
        }

        static float Clamp01(float v) => v < 0f ? 0f : (v > 1f ? 1f : v);
    }
}
