using System;

namespace Cottage.Core {
    /// <summary>
    /// Sanity. It falls all night — slowly where something is done about it, faster in the
    /// dark, with something left open, or while the cottage is neglected.
    /// </summary>
    public sealed class SanityModel {
        /// <summary>The cottage at rest.</summary>
        public float BaseDrain = 0.00036f;

        /// <summary>With no light going at all.</summary>
        public float DarkDrain = 0.0007f;

        /// <summary>A door or a window left standing open.</summary>
        public float OpenDrain = 0.0005f;

        /// <summary>Sitting by a burning stove with everything shut — the cottage is working.</summary>
        public float FireRest = 0.0009f;

        /// <summary>Someone else taken in for the night.</summary>
        public bool Company;
        /// <summary>
        /// Drains are per second. BaseDrain alone empties a full 1.0 in about 2778 s. Dark plus
        /// something open makes 0.00156/s.
        /// </summary>
        public float CompanyRest = 0.00015f;

        /// <summary>The worst the cottage's own state can add to it.</summary>
        public float NeglectCap = 0.0007f;

        /// <summary>Neglect summed over all its causes, per second.</summary>
        public float Extra;

        /// <summary>A drink boiled on the burning stove — calming a little.</summary>
        public float WarmHandsCalm = 0.02f;

        /// <summary>There is only so much drinking that settles anyone.</summary>
        public float WarmHandsCap = 0.2f;
        public float WarmHandsTotal { get; private set; }

        /// <summary>A shock never takes it below this in one go.</summary>
        public const float ShockFloor = 0.05f;
        /// <summary>What the one drink or the one pipe of the night gives back.</summary>
        public float Calming = 0.3f;

        /// <summary>Whether the one drink of the night is gone.</summary>
        public bool TeaUsed { get; private set; }
        /// <summary>Whether the one pipe of the night is smoked.</summary>
        public bool CigaretteUsed { get; private set; }

        /// <summary>Below this there is no sleeping.</summary>
        public float NoSleepBelow = 0.35f;

        /// <summary>
        /// Sleep is allowed at exactly NoSleepBelow.
        /// </summary>
        public bool CanSleep { get { return Value >= NoSleepBelow; } }

        public float Value { get; private set; } = 1f;
        public bool Broken { get { return Value <= 0f; } }

        /// <summary>Whose fault the ground lost is.</summary>
        public DrainLedger Ledger { get; } = new DrainLedger();
        public SanityCause DarkCause = SanityCause.Dark;

        public float Strain { get { return 1f - Value; } }

        /// <summary>
        /// Tick never clears neglect. It keeps adding up until this is called.
        /// </summary>
        public void ClearNeglect() {
            Extra = 0f;
            Array.Clear(neglect, 0, neglect.Length);
        }

        /// <summary>Neglect feeds the cottage's own drain, but it is counted in that ledger.</summary>
        public void AddNeglect(SanityCause cause, float perSecond) {
            // Zero or negative amounts are ignored, so neglect can never lower the drain.
            if (perSecond <= 0f) return;
            neglect[(int)cause] += perSecond;
            Extra += perSecond;
        }

        /// <summary>
        /// Indexed by the SanityCause value, so every cause passed in must be below
        /// DrainLedger.Causes.
        /// </summary>
        private readonly float[] neglect = new float[DrainLedger.Causes];

        public void Tick(float dt, bool anyLight, bool somethingOpen, bool byTheFire) {
            if (dt <= 0f || Broken) return;

            // Capped once, over the summed ledger — so every cause that fed the overflow is
            // still there to keep its share of what the wall takes back.
            float feed = Math.Min(NeglectCap, Math.Max(0f, Extra));

            float pace = anyLight ? 0f : DarkDrain;
            float openDrain = somethingOpen ? OpenDrain : 0f;
            float demand = BaseDrain + feed + pace + openDrain;
            // Taken before the rests, so the ledger splits by what drained, not by what was left
            // after resting.
            float wanted = demand;
            // Rests can push demand below zero. Sitting by the fire with only BaseDrain gives
            // -0.00054/s, and Value rises.
            if (byTheFire && !somethingOpen) demand -= FireRest;
            if (Company) demand -= CompanyRest;

            float was = Value;
            Value = Clamp01(Value - demand * dt);
            float lost = was - Value;

            // Nothing is booked when Value rose or held still.
            if (lost <= 0f || wanted <= 0f) return;

            // This frame's ground is split in proportion to what asked for it.
            float scale = lost / wanted;
            Ledger.Add(SanityCause.Night, BaseDrain * scale);
            Ledger.Add(DarkCause, pace * scale);
            Ledger.Add(SanityCause.Open, openDrain * scale);
            if (feed <= 0f) return;

            float sum = 0f;
            for (int i = 0; i < neglect.Length; i++) sum += neglect[i];
            // A neglect ledger driven by hand (the tests) may owe `feed` without the
            // per-cause split, so the divisor is whichever of the two is larger.
            float eSum = Math.Max(Extra, sum);
            // The capped feed is split by each cause's share. With 0.0006 and 0.0004 capped to
            // 0.0007, they get 0.00042 and 0.00028 (times scale).
            for (int i = 0; i < neglect.Length; i++)
                if (neglect[i] > 0f) Ledger.Add((SanityCause)i, feed * scale * neglect[i] / eSum);
            // Whatever Extra holds beyond the per-cause array is booked to Neglect.
            if (eSum - sum > 0f)
                Ledger.Add(SanityCause.Neglect, feed * scale * (eSum - sum) / eSum);
        }

        /// <summary>
        /// In an instant. Never straight to zero — a man does not go out of himself in one
        /// breath, and the game must not rob the player of the warning before it takes the night.
        /// </summary>
        public void Shock(float amount, SanityCause cause = SanityCause.Other) {
            if (amount <= 0f || Broken) return;
            float before = Value;
            // At or below the floor, a shock takes nothing. From 0.3, a shock of 0.5 stops at 0.05
            // and books 0.25.
            float floor = Value > ShockFloor ? ShockFloor : Value;
            Value = Math.Max(floor, Clamp01(Value - amount));
            Ledger.Add(cause, before - Value);
        }

        public void Set(float v) { Value = Clamp01(v); }

        /// <summary>One drink in a night; after that, or once broken, it does nothing.</summary>
        public bool DrinkTea() {
            if (TeaUsed || Broken) return false;
            TeaUsed = true;
            // Used up even when Value is already 1, and the extra is lost.
            Value = Clamp01(Value + Calming);
            return true;
        }

        /// <summary>Warm hands at the stove: a little calm each time, up to a cap for the night.</summary>
        public float WarmHands() {
            if (Broken || WarmHandsTotal >= WarmHandsCap) return 0f;
            // 0.02 a time against a cap of 0.2 is ten uses. Calm clamped away at 1 still counts
            // toward the cap.
            float add = Math.Min(WarmHandsCalm, WarmHandsCap - WarmHandsTotal);
            WarmHandsTotal += add;
            Value = Clamp01(Value + add);
            return add;
        }

        /// <summary>One pipe a night.</summary>
        public bool Smoke() {
            // Kept apart from tea. Each can be used once in the same night, and neither undoes a
            // breakdown.
            if (CigaretteUsed || Broken) return false;
            CigaretteUsed = true;
            Value = Clamp01(Value + Calming);
            return true;
        }

        private static float Clamp01(float v) { return v < 0f ? 0f : v > 1f ? 1f : v; }
    }
}
