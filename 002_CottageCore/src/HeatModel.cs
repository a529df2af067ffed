using System;

namespace Cottage.Core
{
    /// <summary>
    /// Teplo v chalupě: kamna, která se musí stále krmit, stěny, otevřená okna a dveře,
    /// kterými teplo uniká, a tělo, které se ochlazuje.
    /// </summary>
    public sealed class HeatModel
    {
        /// <summary>
        /// The burning log counts toward capacity: three logs can wait when the stove is cold, but
        /// only two while one burns.
        /// </summary>
        public const int StoveCapacity = 3;

        public float OutsideTemp { get; set; }
        public float RoomTemp { get; private set; }
        public float BodyWarmth { get; private set; } = 1f;

        /// <summary>Polena v kamnech kromě hořícího: 0..3.</summary>
        public int LogsInStove { get; private set; }

        /// <summary>Kolik ještě hoří aktuální poleno.</summary>
        public float CurrentLogSeconds { get; private set; }

        /// <summary>Zbývající čas žhavého uhlí po dohoření polena.</summary>
        public float EmberLeft { get; private set; }

        public bool Burning => CurrentLogSeconds > 0f;
        public bool HasEmbers => !Burning && EmberLeft > 0f;
        /// <summary>
        /// 0 at warmth 0.75 or above, 1 at 0. For example, warmth 0.375 gives 0.5.
        /// </summary>
        public float Shiver => Clamp01((0.75f - BodyWarmth) / 0.75f);
        public bool Frozen => BodyWarmth <= 0f;
        public bool DoorOpen { get; set; }
        public int OpenWindows { get; set; }

        public float LogBurnSeconds = 240f;
        public float EmberSeconds = 75f;
        public float StovePower = 0.08f;          // °C/s s plně hořícím polenem
        public float WallLoss = 0.0025f;          // ztráta stěnami na °C rozdílu za s
        public float DoorLoss = 0.01f;
        public float BodyRate = 0.0005f;
        public float NeutralTemp = 9f;
        public float WindowLoss = 0.006f;

        public HeatModel(float outsideTemp, float roomTemp)
        {
            OutsideTemp = outsideTemp;
            RoomTemp = roomTemp;
        }

        /// <summary>Vloží poleno na žhavé uhlí (nebo ho založí). False, jsou-li kamna plná.</summary>
        public bool AddLog()
        {
            if (LogsInStove + (Burning ? 1 : 0) >= StoveCapacity) return false;
            LogsInStove++;
            // A log put on embers catches by itself. On a cold stove it waits for Ignite.
            if (!Burning && HasEmbers) IgniteNext();
            return true;
        }

        /// <summary>Zapálí založené poleno. False, není-li co.</summary>
        public bool Ignite()
        {
            if (Burning || LogsInStove == 0) return false;
            IgniteNext();
            return true;
        }

        /// <summary>Přiškrcení ohně o daný čas.</summary>
        public void Smother(float seconds)
        {
            if (!Burning) { EmberLeft = Math.Max(0f, EmberLeft - seconds); return; }
            CurrentLogSeconds = Math.Max(0f, CurrentLogSeconds - seconds);
            // Embers restart at full length. Waiting logs are not lit here.
            if (CurrentLogSeconds <= 0f) EmberLeft = EmberSeconds;
        }

        /// <summary>Okamžité ochlazení místnosti (průvan dveří při otevření).</summary>
        public void ChillRoom(float degrees) => RoomTemp -= Math.Max(0f, degrees);

        /// <summary>Ztráta tělesného tepla.</summary>
        public void ChillBody(float amount) => BodyWarmth = Clamp01(BodyWarmth - Math.Max(0f, amount));
        public void WarmBody(float amount)  => BodyWarmth = Clamp01(BodyWarmth + Math.Max(0f, amount));

        public void Tick(float dt, bool nearStove)
        {
            if (dt <= 0f) return;
            if (Burning)
            {
                CurrentLogSeconds -= dt;
                if (CurrentLogSeconds <= 0f)
                {
                    CurrentLogSeconds = 0f;
                    // The next log catches with no gap. Only an empty stove falls to embers.
                    if (LogsInStove > 0) IgniteNext(); else EmberLeft = EmberSeconds;
                }
            }
            else if (EmberLeft > 0f)
                EmberLeft = Math.Max(0f, EmberLeft - dt);

            // Burning and embers never overlap, because IgniteNext clears EmberLeft. Embers give a
            // quarter of the stove's power.
            float stove = Burning ? StovePower : (HasEmbers ? StovePower * 0.25f : 0f);
            // Example: at 12 °C inside and -14 °C outside, the walls lose 0.065 °C/s against the
            // stove's 0.08, a net gain of 0.015. With the door open the room loses 0.245 °C/s.
            float loss = (WallLoss + (DoorOpen ? DoorLoss : 0f) + OpenWindows * WindowLoss)
                         * (RoomTemp - OutsideTemp);
            RoomTemp += (stove - loss) * dt;

            // Only a burning stove warms quickly, at 0.06/s. Otherwise a 0 °C room drains
            // 0.0045/s, taking full warmth to zero in about 222 s.
            float bodyChange = nearStove && Burning ? 0.06f : (RoomTemp - NeutralTemp) * BodyRate;
            BodyWarmth = Clamp01(BodyWarmth + bodyChange * dt);
        }

        void IgniteNext()
        {
            LogsInStove--;
            CurrentLogSeconds = LogBurnSeconds;
            EmberLeft = 0f;
        }

        static float Clamp01(float v) => v < 0f ? 0f : (v > 1f ? 1f : v);
    }
}
