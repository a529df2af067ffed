using System.Collections.Generic;
using UnityEngine;

namespace Cottage
{
    // A pair of curtain panels the player can draw or open. While the window's gust latch
    // needs attention, using the curtain deals with the latch instead.
    public sealed class CurtainInteractable : Interactable
    {
        public Transform Left;
        public Transform Right;
        public Renderer Glow;          // lamp glow seen through the window
        public GustTarget Latch;
        public bool Drawn;
        public float Width = 1f;

        /// <summary>
        /// Registry of enabled curtains. The Contains guard keeps a re-enable from adding a
        /// duplicate.
        /// </summary>
        public static readonly List<CurtainInteractable> All = new List<CurtainInteractable>();

        // Whether every curtain is drawn; false when there are none.
        public static bool AllDrawn => All.Count > 0 && All.TrueForAll(c => c.Drawn);

        void OnEnable() { if (!All.Contains(this)) All.Add(this); }
        void OnDisable() { All.Remove(this); }

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null) return null;
                // Checked in both Prompt and Use, so the prompt always names the action Use will
                // take.
                if (Latch != null && Latch.NeedsAttention) return Latch.Prompt;
                return Loc.T(Drawn ? "Open the curtains" : "Draw the curtains");
            }
        }

        public override void Use()
        {
            if (Latch != null && Latch.NeedsAttention)
            {
                Latch.Use();
                return;
            }
            Drawn = !Drawn;
            Sfx.PlayAt("cloth1", transform.position, 0.45f, Random.Range(0.85f, 1.1f), 8f);
            PlayerHands.Reach(0.7f);
        }

        void Start()
        {
            // Snaps to the saved state so a curtain does not animate on load. Both panels flutter
            // using Left's rest height and scale, and without Left there is no flutter.
            t = Drawn ? 1f : 0f;
            if (Left != null) { restY = Left.localPosition.y; panelH = Left.localScale.y; measured = true; }
        }

        float t, wind, restY, panelH;
        bool measured;

        // The panels are thin boxes around a pivot at their heads, so swinging one about its
        // local x-axis by `angle` sweeps the foot inward (z = +sin) while lifting the
        // whole panel so the foot ends as high off the floor as the arc allows.
        void Flutter(Transform panel, float phase)
        {
            if (panel == null || !measured) return;
            float n = Mathf.PerlinNoise(Time.time * 0.9f + phase, phase * 3.1f) * 0.7f
                      + Mathf.PerlinNoise(Time.time * 3.4f + phase * 2f, 1.7f) * 0.3f;
            // At full wind the swing is about 12–58 degrees, following noise, plus a ±3 degree
            // tremor.
            float angle = wind * (12f + 46f * n) + wind * 3f * Mathf.Sin(Time.time * 7f + phase);
            float r = angle * Mathf.Deg2Rad;
            // Pivot at the head: the foot swings out along z and rises by (1 - cos r).
            float half = panelH * 0.5f;
            var p = panel.localPosition;
            // With panelH 2 and a 30 degree angle, the panel rises 1 × (1 − cos 30°) ≈ 0.134 and
            // moves 0.5 along z.
            p.y = restY + half * (1f - Mathf.Cos(r));
            p.z = half * Mathf.Sin(r);
            panel.localPosition = p;
            panel.localRotation = Quaternion.Euler(-angle, 0f, 0f);
        }

        void Update()
        {
            // A full open or close takes about 0.45 s; e is the smoothstep of t.
            t = Mathf.MoveTowards(t, Drawn ? 1f : 0f, Time.deltaTime * 2.2f);
            float e = t * t * (3f - 2f * t);

            // Two panels dividing the frame, slid apart. They meet near the middle when drawn
            // and leave the aperture nearly clear when open. The panel is built at the frame's
            // width (Width), so the gap between the innermost edges is the clear
            // opening the outside can see.
            float outer = Width * 0.5f + 0.09f;
            float inner = Mathf.Lerp(Width * 0.5f - 0.07f, -0.03f, e);
            Place(Left, -1f, outer, inner);
            Place(Right, 1f, outer, inner);

            // Held open in a gust, a latched curtain ripples. Loose shows a swing that lets
            // go again; Open is the hold.
            float target = Latch == null ? 0f : Latch.State == GustTarget.Status.Open ? 1f
                         : Latch.State == GustTarget.Status.Loose ? 0.16f : 0f;
            // Gusts build at 2.5 per second and settle at 0.9 per second.
            wind = Mathf.MoveTowards(wind, target, Time.deltaTime * (target > wind ? 2.5f : 0.9f));
            Flutter(Left, 0.3f);
            // Different phases keep the two panels out of step.
            Flutter(Right, 5.1f);

            // The glow shows at night while there is light or fire, and only while the
            // curtains are mostly open.
            if (Glow != null)
            {
                var gf = GameFlow.Instance;
                // A missing GameFlow counts as night, and a missing night state counts as lit.
                bool night = gf == null || gf.NightAmount > 0.55f;
                var ns = NightRunner.Instance != null ? NightRunner.Instance.State : null;
                bool light = ns == null || ns.Light.AnyLight || ns.Heat.Burning || ns.Heat.HasEmbers;
                Glow.enabled = night && light && e < 0.6f;
            }
        }

        static void Place(Transform panel, float side, float outer, float inner)
        {
            if (panel == null) return;
            // Never narrower than 0.05.
            float w = Mathf.Max(0.05f, outer - inner);
            var p = panel.localPosition;
            p.x = side * (inner + outer) * 0.5f;
            panel.localPosition = p;
            var s = panel.localScale;
            s.x = w;
            panel.localScale = s;
        }
    }
}
