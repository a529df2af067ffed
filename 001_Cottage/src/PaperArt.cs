/*
 * Generates the notebook's paper and leather textures in code and draws a framed page with them.
 * Each texture is built on first access and kept in a static field; a fixed seed drives the stains
 * and fibre noise, so the same pattern comes back on every run. DrawPage stacks a shadow, a
 * leather frame, the ruled paper and spring marks inside a given rectangle.
 */
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Procedural paper textures for the UI — no asset pipeline needed, same look every run.
    /// </summary>
    public static class PaperArt
    {
        /// <summary>
        /// Cached results of the generators; null until the matching property is first read.
        /// </summary>
        private static Texture2D ruled, card, leather;

        public static Texture2D Ruled
        {
            // Unity's overloaded null check also treats a destroyed texture as missing, so it is
            // regenerated instead of drawn as a dead reference.
            get { return ruled != null ? ruled : (ruled = MakePaper(512, 384, true, 3)); }
        }

        public static Texture2D Card
        {
            get { return card != null ? card : (card = MakePaper(256, 48, false, 11)); }
        }

        public static Texture2D Leather
        {
            get { return leather != null ? leather : (leather = MakeLeather(128, 96)); }
        }

        private static Texture2D MakePaper(int w, int h, bool lines, int seed)
        {
            // RGBA32 with mipmaps; every pixel is written in the loops below before a single Apply
            // uploads them.
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, true);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            var rng = new System.Random(seed);

            // faint stains
            var stains = new Vector3[9];
            for (int i = 0; i < stains.Length; i++)
                stains[i] = new Vector3((float)rng.NextDouble() * w, (float)rng.NextDouble() * h, 3f + (float)rng.NextDouble() * 10f);

            var stampCentre = new Vector2(w * 0.78f, h * 0.22f); // the rough stamp zone, lower-right
            // Ring radius is 13 % of the texture height, about 50 pixels for the 384-high ruled
            // page.
            float stampR = h * 0.13f;

            var c0 = new Color(0.87f, 0.81f, 0.66f);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float u = x / (float)w, v = y / (float)h;
                    // fibre noise
                    float n = Mathf.PerlinNoise(u * 6f + seed, v * 6f) * 0.6f
                            + Mathf.PerlinNoise(u * 40f, v * 40f + seed) * 0.4f;
                    // Two noise layers, coarse and fine, weighted 0.6 and 0.4, vary brightness
                    // between 93 % and about 103 % of the base tone.
                    Color col = c0 * (0.93f + 0.10f * n);

                    // wear toward the edges
                    float edge = Mathf.Min(Mathf.Min(u, 1f - u), Mathf.Min(v, 1f - v));
                    // Edge is the distance to the nearest border in 0..1 texture units; times 9 it
                    // saturates at about 0.11, so only the outer ~11 % darkens, down to 78 % at
                    // the very border.
                    col *= Mathf.Lerp(0.78f, 1f, Mathf.Clamp01(edge * 9f));

                    // ruled lines
                    if (lines)
                    {
                        int lineStep = 32;
                        // Rows where y mod 32 is 0 or 1 become two-pixel blue lines; rows up to 40
                        // are left plain, and with SetPixel's origin at the bottom that is the
                        // lower strip of the page.
                        if (y > 40 && (y % lineStep) < 2) col = Color.Lerp(col, new Color(0.45f, 0.55f, 0.68f), 0.35f);
                        // red margin
                        if (x > 58 && x < 61) col = Color.Lerp(col, new Color(0.75f, 0.25f, 0.22f), 0.45f);
                    }

                    // stains
                    foreach (var s in stains)
                    {
                        float d = Vector2.Distance(new Vector2(x, y), new Vector2(s.x, s.y)) / s.z;
                        // The blend falls linearly from 25 % at a stain's centre to nothing at its
                        // radius.
                        if (d < 1f) col = Color.Lerp(col, new Color(0.62f, 0.48f, 0.3f), (1f - d) * 0.25f);
                    }
                    // rough stamp ring
                    if (lines)
                    {
                        // Distance from the ring's circumference, so only a band within 2.2 pixels
                        // of radius stampR is tinted, by at most 18 %.
                        float d = Mathf.Abs(Vector2.Distance(new Vector2(x, y), stampCentre) - stampR);
                        if (d < 2.2f) col = Color.Lerp(col, new Color(0.55f, 0.4f, 0.25f), (1f - d / 2.2f) * 0.18f);
                    }

                    // Colour multiplications also scale alpha, so it is reset to fully opaque
                    // before writing.
                    col.a = 1f;
                    tex.SetPixel(x, y, col);
                }
            }
            tex.Apply();
            return tex;
        }

        private static Texture2D MakeLeather(int w, int h)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, true);
            // Repeat wrap lets the small leather tile if drawn with scaled coordinates.
            tex.wrapMode = TextureWrapMode.Repeat;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // Coarse and fine noise mixed equally give a factor of 0.75 to 1.15 on the
                    // dark brown base.
                    float n = Mathf.PerlinNoise(x * 0.15f, y * 0.15f) * 0.5f + Mathf.PerlinNoise(x * 0.6f, y * 0.6f) * 0.5f;
                    var col = new Color(0.22f, 0.13f, 0.09f) * (0.75f + 0.4f * n);
                    col.a = 1f;
                    tex.SetPixel(x, y, col);
                }
            tex.Apply();
            return tex;
        }

        /// <summary>Draws a paper page with a leather frame behind it.</summary>
        public static void DrawPage(Rect r)
        {
            // The shadow sticks out 10 left and 6 above but 20 right and 24 below, so it reads as
            // cast down and to the right.
            var shadow = new Rect(r.x - 10, r.y - 6, r.width + 30, r.height + 30);
            GUI.color = new Color(0f, 0f, 0f, 0.45f);
            GUI.DrawTexture(shadow, Texture2D.whiteTexture);

            GUI.color = Color.white;
            // The leather frame extends 16 pixels beyond the page left and right and 14 above and
            // below, drawn over the shadow but under the paper.
            var frame = new Rect(r.x - 16, r.y - 14, r.width + 32, r.height + 28);
            GUI.DrawTexture(frame, Leather);

            // The ruled texture is stretched to the page rectangle, so its lines and margin scale
            // with the page size.
            GUI.DrawTexture(r, Ruled);

            // notebook spring rings along the left margin
            GUI.color = new Color(0.3f, 0.22f, 0.16f, 0.9f);
            // Short bars every 34 pixels, starting 18 pixels from the top and stopping 18 from the
            // bottom, sit just left of the page edge.
            for (float yy = r.y + 18f; yy < r.yMax - 18f; yy += 34f)
                GUI.DrawTexture(new Rect(r.x - 9f, yy, 3f, 14f), Texture2D.whiteTexture);
            // GUI.color is left white afterwards, so callers drawing after this get untinted
            // output.
            GUI.color = Color.white;
        }
    }
}
