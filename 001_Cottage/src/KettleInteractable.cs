/*
 * Boils water on the stove and serves a cup of tea. Use starts heating by setting heated to zero,
 * but only when the stove burns, Sanity.TeaUsed is unset and the bucket is not frozen. Update adds
 * seconds only while the stove keeps burning, flips ready at BoilSeconds and then puffs steam.
 * Using it while ready pours the tea: it warms the body, calls DrinkTea and resets the kettle.
 * Prompt mirrors these checks in the same order.
 */
using UnityEngine;

namespace Cottage
{
    public sealed class KettleInteractable : Interactable
    {
        public float BoilSeconds = 45f;
        public float Warmth = 0.25f;

        /// <summary>
        /// Seconds of boiling so far, with -1 meaning not on the hob; any value of 0 or more blocks
        /// a new start until the tea is poured.
        /// </summary>
        float heated = -1f;
        bool ready;
        ParticleSystem steam;
        float nextPuff;

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null) return null;
                // Pouring is checked first, so a ready kettle is still offered even after TeaUsed
                // is set.
                if (ready) return Loc.T("Pour a cup of hot tea");
                if (Night.State.Sanity.TeaUsed) return null;
                if (heated >= 0f) return null;
                if (WaterBucket.Instance != null && WaterBucket.Instance.Frozen) return Loc.T("The water in the bucket is frozen");
                return !Night.State.Heat.Burning ? Loc.T("The stove is cold") : Loc.T("Put the kettle on");
            }
        }

        public override void Use()
        {
            var state = Night.State;
            if (ready)
            {
                ready = false;
                heated = -1f;
                state.Heat.WarmBody(Warmth);
                state.Sanity.DrinkTea();
                Sfx.PlayAt("cloth1", transform.position, 0.4f, 0.8f, 6f, 0f);
                Subtitles.Show("Hot tea. For a moment your hands stop shaking.", 4f);
                GameJournal.Note("Napil se čaje.");
                return;
            }
            if (heated >= 0f || !state.Heat.Burning || state.Sanity.TeaUsed) return;
            if (WaterBucket.Instance != null && WaterBucket.Instance.Frozen)
            {
                Subtitles.Show("The bucket in the kitchen has frozen over. Break the ice first.", 3.5f);
                return;
            }
            heated = 0f;
            Sfx.PlayAt("metalLatch", transform.position, 0.4f, 1.3f, 8f, 0f);
            Subtitles.Show("You put the kettle on the hob.", 3f);
        }

        void Update()
        {
            if (Night == null || Night.State == null) return;
            if (steam == null) steam = BodyEffects.CreateVapour(transform, new Vector3(0f, 0.15f, 0f));
            if (heated >= 0f && !ready)
            {
                // A stove that goes out pauses the boil: with BoilSeconds at 45 and the fire out
                // for 10 s midway, the hiss comes 55 s after the kettle goes on.
                if (Night.State.Heat.Burning) heated += Time.deltaTime;
                if (heated >= BoilSeconds)
                {
                    ready = true;
                    Subtitles.Directional("The kettle starts to hiss", transform.position, 4f);
                }
            }
            if (ready && Time.time > nextPuff)
            {
                nextPuff = Time.time + 1.2f;
                steam.Emit(6);
            }
        }
    }
}
