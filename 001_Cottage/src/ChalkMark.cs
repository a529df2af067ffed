/*
 * Models a chalk mark that fades during a running night, but only on nights whose config enables
 * chalk, going from fresh to bare over FadeSeconds. Its renderer's alpha follows Fresh. Once the
 * mark has faded, Update periodically rattles the door with a latch, a knock, a small sanity shock
 * and a startle, counting each rattle. The player can retrace the mark once it is at 0.6 or below,
 * which spends one piece of chalk and restores it fully.
 */
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Křídová značka nad dveřmi. Časem bledne; u vybledlé značky občas sama
    /// zachrastí závora. Obtáhnout ji lze, dokud zbývá křída.
    /// </summary>
    public sealed class ChalkMark : Interactable
    {
        public Renderer Mark;
        public Transform Door;
        /// <summary>Zásoba křídy.</summary>
        public int Chalk = 3;

        /// <summary>Jak čerstvá značka je (1 bílá, 0 vybledlá).</summary>
        public float Fresh { get; private set; } = 1f;
        /// <summary>
        /// At the default 330 s, going from 1 to below 0.15 takes about 280 s.
        /// </summary>
        public bool Faded => Fresh < 0.15f;
        /// <summary>Kolikrát zachrastila závora.</summary>
        public int Rattles { get; private set; }
        public float FadeSeconds = 330f;

        /// <summary>
        /// The earliest time the next rattle may happen.
        /// </summary>
        float nextRattle;
        Material mat;

        public override string Prompt
        {
            get
            {
                // No prompt until Fresh drops to 0.6, which is 132 s after a retrace at the
                // default fade.
                if (Night == null || Night.State == null || Fresh > 0.6f) return null;
                return Chalk > 0 ? Loc.F("Retrace the chalk ({0} left)", Chalk) : Loc.T("No chalk left");
            }
        }

        public override void Use()
        {
            if (Fresh > 0.6f || Chalk <= 0) return;
            Chalk--;
            Fresh = 1f;
            Sfx.PlayAt("frost_scrape", transform.position, 0.35f, 1.8f, 6f);
            PlayerHands.Reach(0.9f);
            GameJournal.Note("Obtáhl křídu nad dveřmi.");
        }

        void Update()
        {
            var n = NightRunner.Instance;
            if (n == null || !n.Running || n.State == null || n.State.Over) return;
            if (n.State.Config.Chalk)
                Fresh = Mathf.Max(0, Fresh - Time.deltaTime / FadeSeconds);
            if (Mark != null)
            {
                // Renderer.material gives this renderer its own material copy, cached here so it
                // is made once.
                if (mat == null) mat = Mark.material;
                var c = mat.GetColor("_BaseColor");
                // Alpha runs from 0.06 when faded to 0.9 when fresh, so a faded mark stays faintly
                // visible.
                c.a = Mathf.Lerp(0.06f, 0.9f, Fresh);
                mat.SetColor("_BaseColor", c);
            }

            // While the mark is not faded, this keeps pushing the timer ahead, so the first rattle
            // comes 10–20 s after fading.
            if (!Faded) { nextRattle = Time.time + Random.Range(10f, 20f); return; }
            if (Time.time < nextRattle) return;
            // The timer is re-armed before the event check, so a rattle skipped during an event
            // waits a full 35–55 s.
            nextRattle = Time.time + Random.Range(35f, 55f);
            if (n.State.Current != null) return;

            var at = Door != null ? Door.position : transform.position;
            Sfx.PlayAt("metalLatch", at, 0.7f, 0.75f, 20f);
            Sfx.PlayAt(Sfx.Variant("knock_medium_", 5), at, 0.35f, 0.6f, 20f, 1500f);
            n.State.Sanity.Shock(0.02f, SanityCause.Chalk);
            BodyEffects.Spike(0.35f);
            BedInteractable.Startle();
            Rattles++;
            GameJournal.Note("Závora zachrastila (křída vybledlá).");
        }
    }
}
