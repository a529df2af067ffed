/*
 * Lets the player wind the bracket clock by holding interact for two seconds. Use passes WindHours
 * to the night clock's Wind and then starts a cooldown. During the cooldown the hold time drops to
 * zero and Use returns at once. Winding a clock that was stopped, from night 3 on, sets the cellar
 * key flag a single time. Otherwise a plain winding line is shown. Update drives the pendulum and
 * both hands from the clock's shown hour each frame.
 */
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// The bracket clock. Winding it adds hours to the night's clock and restarts
    /// a stopped pendulum; the hands show the hour it currently reads.
    /// </summary>
    public sealed class ClockInteractable : Interactable
    {

        public Transform Pendulum;
        public Transform HourHand;
        public Transform MinuteHand;
        public float WindHours = 4f;
        public float WindCooldown = 10f;

        /// <summary>
        /// Starting at -100 makes JustWound false from the first frame, since at time 0 the gap of
        /// 100 s is past the cooldown.
        /// </summary>
        float woundAt = -100f;

        bool JustWound => Time.time - woundAt < WindCooldown;

        /// <summary>
        /// During the cooldown an instant press only reaches Use, which then returns without
        /// effect.
        /// </summary>
        public override float HoldSeconds => JustWound ? 0f : 2f;

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null) return null;
                var clock = Night.State.Clock;
                string t = NightClock.Format(clock.ShownHour);
                if (JustWound) return Loc.F("The clock shows {0}. The spring is tight", t);
                return Loc.F(clock.PendulumRunning ? "The clock shows {0}. Wind it" : "The clock has stopped at {0}. Wind it", t);
            }
        }

        public override void Use()
        {
            if (JustWound) return;
            woundAt = Time.time;
            // Read before Wind, so the key check sees whether the clock was stopped before
            // winding.
            bool stopped = !Night.State.Clock.PendulumRunning;
            Night.State.Clock.Wind(WindHours);
            // Winding a stopped clock from the third night on turns up the cellar key.
            var flow = GameFlow.Instance;
            var prog = flow != null ? flow.Progress : null;
            // The CellarKey flag in Progress stops the key from being found a second time.
            if (stopped && prog != null && !prog.CellarKey && Night.State.Config.Night >= 3)
            {
                prog.CellarKey = true;
                Sfx.PlayAt("metalLatch", transform.position, 0.35f, 1.6f, 6f);
                Subtitles.Show("Behind the pendulum, on a red thread: a small iron key.", 6f);
                GameJournal.Note("Našel klíč od sklepa v hodinách.");
            }
            else Subtitles.Show("You wind the clock. The ticking returns.", 3f);
        }

        void Update()
        {
            if (Night == null || Night.State == null) return;
            var clock = Night.State.Clock;
            if (Pendulum != null && clock.PendulumRunning)
                Pendulum.localRotation =
                    Quaternion.Euler(0f, 0f, 12f * Mathf.Sin(Time.time * Mathf.PI));
            float hour = clock.ShownHour % 12f;
            if (HourHand != null)
                HourHand.localRotation = Quaternion.Euler(0f, 0f, -hour * 30f);
            if (MinuteHand != null)
                MinuteHand.localRotation = Quaternion.Euler(0f, 0f, -(clock.ShownHour % 1f) * 360f);
        }
    }
}
