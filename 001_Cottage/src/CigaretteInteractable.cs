/*
 * Lets the player smoke once per night, which calms sanity through Sanity.Smoke and plays a timed
 * smoke effect in view. A match is spent only when neither the stove nor any light is burning. The
 * smoking flag hides the prompt and blocks reuse while the coroutine runs.
 */
using System.Collections;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// One cigarette per night, the thing that steadies the nerves.
    /// </summary>
    public sealed class CigaretteInteractable : Interactable
    {
        public float SmokeSeconds = 25f;

        ParticleSystem smoke;
        bool smoking;

        public override string Prompt
        {
            get
            {
                // No prompt while smoking or once tonight's cigarette is used.
                if (Night == null || Night.State == null || smoking) return null;
                var st = Night.State;
                if (st.Sanity.CigaretteUsed) return null;
                // This prompt shows only when there is no fire, no light and no match, and Use
                // then does nothing.
                if (!st.Heat.Burning && !st.Light.AnyLight && st.Supplies.Matches <= 0) return Loc.T("No matches left");
                return Loc.T("Light a cigarette");
            }
        }

        public override void Use()
        {
            var st = Night.State;
            if (smoking || st.Sanity.CigaretteUsed) return;
            if (!st.Heat.Burning && !st.Light.AnyLight)
            {
                if (st.Supplies.Matches <= 0) return;
                st.Supplies.Matches--;
                AudioDirector.Match(true);
            }
            st.Sanity.Smoke();
            GameJournal.Note("Zapálil si cigaretu.");
            Subtitles.Show("The first drag burns. Your hands are a little steadier.", 4f);
            // StartCoroutine runs Smoke up to its first yield at once, so smoking is already true
            // when Use returns.
            StartCoroutine(Smoke());
        }

        IEnumerator Smoke()
        {
            smoking = true;
            var cam = Camera.main;
            // The vapour emitter is made once under the camera and reused on later smokes.
            if (smoke == null && cam != null)
                smoke = BodyEffects.CreateVapour(cam.transform, new Vector3(0.05f, -0.12f, 0.35f));
            // With 25 s and 3.5 s steps, t runs 0, 3.5, … 24.5, giving 8 puffs over about 28 s.
            for (float t = 0f; t < SmokeSeconds; t += 3.5f)
            {
                if (smoke != null) smoke.Emit(10);
                if (Sfx.Clip("cigarette_drag") != null)
                    Sfx.Play2D("cigarette_drag", 0.3f, Random.Range(0.95f, 1.05f));
                yield return new WaitForSeconds(3.5f);
            }
            smoking = false;
        }
    }
}
