/*
 * Lets the player pour a line of salt across the threshold with a 1.5 s hold, but only while the
 * current night state has no line yet and salt is left. The prompt covers three cases: line
 * already poured, none left, or pour with the remaining count. Update shows the line renderer only
 * while the state says salt is down, and it moves its SaltScattered handler to each new
 * NightState. When the salt is scattered, a subtitle appears along with a short puff of particles.
 */
using UnityEngine;

namespace Cottage
{
    public sealed class SaltInteractable : Interactable
    {
        public Renderer Line;
        public Transform Threshold;

        public override float HoldSeconds
        {
            // Zero turns the prompt into a single-press use, which Use then ignores.
            get => Night != null && Night.State != null && CanPour ? 1.5f : 0f;
        }

        /// <summary>
        /// Reads Night.State without a null check, so it is only reached after the callers' checks.
        /// </summary>
        private bool CanPour => !Night.State.SaltOnThreshold && Night.State.Supplies.Salt > 0;

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null) return null;
                var s = Night.State;
                if (s.SaltOnThreshold) return Loc.T("A line of salt lies across the threshold");
                if (s.Supplies.Salt <= 0) return Loc.T("No salt left");
                return Loc.F("Pour a line of salt across the threshold ({0} left)", s.Supplies.Salt);
            }
        }

        public override void Use()
        {
            // Checked again, and only a successful PourSalt plays the sound and shows the
            // subtitle.
            if (!CanPour) return;
            if (Night.State.PourSalt())
            {
                // Falls back to frost_scrape when there is no salt_pour clip; heard out to 8 m.
                Sfx.PlayAt(Sfx.Pick("salt_pour", "frost_scrape"),
                    Threshold != null ? Threshold.position : transform.position, 0.5f, 1f, 8f, 0f);
                Subtitles.Show("You pour a thin line of salt across the threshold.", 4f);
            }
        }

        private Cottage.Core.NightState hooked;
        private void Update()
        {
            var night = Night;
            if (night == null || night.State == null)
            {
                if (Line != null) Line.enabled = false;
                return;
            }
            // On the first frame with a new state, the handler is moved off the previous one.
            if (hooked != night.State)
            {
                // Hooked on the first frame each state exists, and let go of the one before.
                if (hooked != null) hooked.SaltScattered -= Scattered;
                hooked = night.State;
                hooked.SaltScattered += Scattered;
            }
            if (Line != null) Line.enabled = night.State.SaltOnThreshold;
        }

        /// <summary>The wind scatters the salt line.</summary>
        private void Scattered()
        {
            Subtitles.Show("The wind blows the salt off the threshold.", 4f);

            // The subtitle still shows when there is no line renderer to puff from.
            if (Line == null) return;
            // A puff of salt where the line was.
            var g = BodyEffects.CreateVapour(Line.transform.parent, Line.transform.localPosition + Vector3.up * 0.03f);
            var pm = g.main;
            pm.startColor = new Color(1, 1, 1, 0.8f);
            pm.startSize = 0.05f;
            pm.startSpeed = 0.6f;
            pm.gravityModifier = 0.2f;
            g.Emit(40);
            // The emitter is removed after 3 s, once the 40 particles have settled.
            Object.Destroy(g.gameObject, 3f);
        }
    }
}
