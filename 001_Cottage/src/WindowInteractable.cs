/*
 * Scraping the window's frost takes a three-second hold and keeps the glass clear for
 * ClearSeconds. While the window is clear, a use is instant and reports whether someone stands at
 * the door and whether their breath mists the glass. A lit, carried, undimmed lamp within
 * DazzleDistance blocks the view. Update swaps the frost material or hides the frost to match
 * IsClear.
 */
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Okno. Seškrábni námrazu a chvíli vidíš ven – na toho, kdo stojí u dveří,
    /// a jestli mu od dechu mlží sklo.
    /// </summary>
    public sealed class WindowInteractable : Interactable
    {
        public Renderer Frost;
        public Material Full;                // ledová deska
        public Material Scraped;             // seškrábnutá deska
        public float ClearSeconds = 60f;     // pak okno zase zamrzne
        public bool IsClear => Time.time < clearUntil;

        /// <summary>
        /// Starts at -1, so the window begins frosted.
        /// </summary>
        private float clearUntil = -1f;

        public bool Dazzled
        {
            get
            {
                var lampInteractable = LampInteractable.Instance;
                // Nesená rozsvícená lampa blízko okna – ledová stěna jen září.
                return lampInteractable != null && lampInteractable.Carried && Night != null && Night.State != null
                    && Night.State.Light.LampLit && !Night.State.Light.Dimmed
                    && Vector3.Distance(lampInteractable.LightPosition, transform.position) < DazzleDistance;
            }
        }
        public float DazzleDistance = 1.6f;

        public override float HoldSeconds => IsClear ? 0f : 3f;
        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null) return null;
                return IsClear ? Loc.T("Look out of the window")
                               : Loc.T("Scrape the frost off the window");
            }
        }

        public override void Use()
        {
            // Scraping does not end the use: the same press goes on to look out.
            if (!IsClear)
            {
                clearUntil = Time.time + ClearSeconds;
                AudioDirector.Scrape(transform.position);
                Subtitles.Show("You scrape the frost off the glass.", 3f);
            }
            // Checked after scraping, so the glass is still cleared even when the lamp blocks the
            // view.
            if (Dazzled)
            {
                Subtitles.Show("The frost blazes in the lamplight. You can't see out.", 4f);
                return;
            }
            var enc = Night.State.Current;
            // A visitor who is still approaching is not yet at the door, so the view reads as
            // empty.
            if (enc == null || enc.Phase == Cottage.Core.EncounterPhase.Approaching)
            {
                Subtitles.Show("Only snow and darkness outside.", 3f);
                return;
            }
            // The encounter's ObserveBreath result decides which of the two messages is shown.
            bool fog = enc.ObserveBreath();
            Subtitles.Show(fog ? "Someone at the door. Mist forms on the glass."
                               : "Someone at the door. The glass stays clear.", 5f);
        }

        private void Update()
        {
            if (Frost == null) return;
            if (Full != null && Scraped != null)
            {
                Frost.enabled = true;
                var target = IsClear ? Scraped : Full;
                if (Frost.sharedMaterial != target) Frost.sharedMaterial = target;
            }
            else Frost.enabled = !IsClear;   // bez desek aspoň prosvit
        }
    }
}
