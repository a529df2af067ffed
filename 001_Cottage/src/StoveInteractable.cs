/*
 * Lets the player feed, light or warm themselves at the stove, choosing one action from the
 * current night's HeatModel and Supplies. Prompt and Use test the same conditions, so the prompt
 * names the branch Use takes. Update fades the fire light toward a level set by whether the fire
 * burns, smoulders or is out.
 */
using UnityEngine;

namespace Cottage
{
    /// <summary>Kamna: přiložit polínko, zapálit nebo hřát se rukama.
    /// Světlo bliká a dohasíná.</summary>
    public sealed class StoveInteractable : Interactable
    {
        public Light FireLight;
        public float BurningIntensity = 3.5f;
        private float warmedAt = -99f;
        public Renderer Embers;

        private Cottage.Core.HeatModel Heat => Night.State.Heat;
        private Cottage.Core.Supplies Supplies => Night.State.Supplies;

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null) return null;
                // The log already burning counts toward capacity: with 2 logs waiting and a fire
                // lit, pendingFuel is 3.
                int pendingFuel = Heat.LogsInStove + (Heat.Burning ? 1 : 0);
                bool full = pendingFuel >= Cottage.Core.HeatModel.StoveCapacity;
                // A match is offered only when the stove is cold, has no embers and holds wood;
                // with embers left, the branches below offer another log instead.
                if (!Heat.Burning && !Heat.HasEmbers && Heat.LogsInStove > 0)
                {
                    if (Supplies.Matches <= 0) return Loc.T("No matches left");
                    return Loc.F("Strike a match ({0} left)", Supplies.Matches);
                }
                if (full || Supplies.Logs <= 0)
                {
                    if (Heat.Burning) return Loc.T("Warm your hands");
                }
                if (Supplies.Logs <= 0) return Loc.T("No wood left");
                if (full) return Loc.T("The stove is full");
                return Loc.F("Put a log in ({0} left)", Supplies.Logs);
            }
        }

        public override void Use()
        {
            var s = Night.State;
            int pendingFuel = Heat.LogsInStove + (Heat.Burning ? 1 : 0);
            bool full = pendingFuel >= Cottage.Core.HeatModel.StoveCapacity;

            // Plná kamna nebo žádné dřevo, a hoří – hřej se.
            if (full || Supplies.Logs <= 0)
            {
                if (Heat.Burning)
                {
                    // Jen jednou za chvíli.
                    if (Time.time - warmedAt < 4f) return;
                    warmedAt = Time.time;
                    Heat.WarmBody(0.04f);
                    s.Sanity.WarmHands();
                    PlayerHands.Reach(1.2f);
                    Subtitles.Show("You hold your hands to the stove until they sting.", 3f);
                    return;
                }
            }
            // This test needs Burning false, so it cannot overlap the warming branch above; the
            // order of the two tests does not change the outcome.
            if (!Heat.Burning && !Heat.HasEmbers && Heat.LogsInStove > 0)
            {
                if (Supplies.Matches <= 0) return;                    // není čím
                bool lit = s.LightStove(Night.Rng.NextDouble());
                AudioDirector.Match(lit);
                PlayerHands.StrikeMatch(lit);
                Subtitles.Show(lit ? "The match catches. The wood starts to crackle."
                    : (s.Light.LastMatchDamp ? "The match is damp. It just smears on the box."
                                             : "The match snaps and goes out."), 3f);
                return;
            }
            if (s.AddLog())
            {
                AudioDirector.LogIntoStove(transform.position);
                // Burning is read after AddLog, so the message describes the stove once the log is
                // in.
                Subtitles.Show(Heat.Burning ? "The log thuds into the fire." : "You put a log into the cold stove.", 2.5f);
            }
        }

        private void Update()
        {
            if (Night == null || Night.State == null || FireLight == null) return;
            // The target is full intensity while burning, a quarter with embers only (3.5 becomes
            // 0.875), and zero otherwise.
            float intensity = Heat.Burning ? BurningIntensity : (Heat.HasEmbers ? BurningIntensity * 0.25f : 0f);
            // The noise term spans plus or minus 0.06 and the sine adds the same, so the target
            // wobbles between about 0.88 and 1.12 of itself.
            float flicker = 1f + 0.12f * (Mathf.PerlinNoise(Time.time * 7f, 0.3f) - 0.5f)
                              + 0.06f * Mathf.Sin(Time.time * 23f);
            // Easing at four times deltaTime per frame makes the light fade gradually when the
            // fire dies, and the light is switched off once it is near zero.
            FireLight.intensity = Mathf.Lerp(FireLight.intensity, intensity * flicker, Time.deltaTime * 4f);
            FireLight.enabled = FireLight.intensity > 0.02f;
            if (Embers != null) Embers.enabled = Heat.Burning || Heat.HasEmbers;
        }
    }
}
