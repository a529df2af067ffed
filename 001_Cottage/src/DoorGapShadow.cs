using UnityEngine;
using UnityEngine.Rendering;
using Cottage.Core;

namespace Cottage
{
    /// <summary>
    /// Lamplight leaking through the gap under the closed front door, broken by the shadow of two
    /// feet while a visitor stands outside. A visitor whose shadow is still never shifts its weight.
    /// </summary>
    public sealed class DoorGapShadow : MonoBehaviour
    {
        public Renderer Slit, Spill;          // the Slit bar, and its spill out across the floor
        public float FeetU = 0.38f;           // u along the slit where the feet stand
        public float ReachMetres = 1.8f;

        public float Brightness { get; private set; }

        /// <summary>
        /// One texture serves both materials: u runs along the door, v across the gap.
        /// </summary>
        const int W = 128, H = 16;
        Texture2D tex;
        Color32[] px;
        Material slitMat, spillMat;
        float nextPaint, lookTime;

        void Start()
        {
            tex = new Texture2D(W, H, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;           // smooth spill, no steps across the floor
            px = new Color32[W * H];
            var unlit = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Texture");
            slitMat = new Material(unlit);
            slitMat.SetTexture("_BaseMap", tex); slitMat.mainTexture = tex;
            if (Slit != null) Slit.sharedMaterial = slitMat;
            if (Spill != null)
            {
                // Additive, so the spill only ever adds light to the floor.
                spillMat = new Material(unlit);
                spillMat.SetTexture("_BaseMap", tex); spillMat.mainTexture = tex;
                spillMat.SetFloat("_Surface", 1f); spillMat.SetFloat("_Blend", 2f);
                spillMat.SetFloat("_SrcBlend", (float)BlendMode.One);
                spillMat.SetFloat("_DstBlend", (float)BlendMode.One);
                spillMat.SetFloat("_ZWrite", 0f);
                spillMat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                spillMat.SetOverrideTag("RenderType", "Transparent");
                spillMat.renderQueue = 3000;
                Spill.sharedMaterial = spillMat;
            }
            // Paints once so the texture holds the dim, empty gap before the first Update.
            Paint(0f, null, 0f);
        }

        void Update()
        {
            var rn = NightRunner.Instance;
            var st = rn != null ? rn.State : null;
            var lampI = LampInteractable.Instance;
            float target = 0f;
            if (st != null && st.Light.LampLit && !st.Light.Dimmed && lampI != null)
            {
                // A lit lamp near the door brightens the gap, less so when it is held high.
                Vector3 d = lampI.LightPosition - transform.position;
                float dist = new Vector2(d.x, d.z).magnitude;
                // Example: a lamp 0.9 m away with ReachMetres 1.8 gives 0.5. Held 1.1 m above, the
                // height factor is 0.75, for a target of 0.375.
                target = Mathf.Clamp01(1f - dist / ReachMetres) * Mathf.Lerp(1f, 0.5f, Mathf.Clamp01((d.y - 0.6f) / 1f));
            }
            // Brightness follows the target at 3 per second, about a third of a second end to end.
            Brightness = Mathf.MoveTowards(Brightness, target, Time.deltaTime * 3f);

            var enc = st != null ? st.Current : null;
            // The shadow shows while the visitor stands outside, from the silence before the first
            // knock until the encounter resolves, but not while knocking; a visitor still on the
            // road casts none, so nothing is painted or read.
            bool showing = enc != null && enc.Phase != EncounterPhase.Approaching && enc.Phase != EncounterPhase.Knocking && !enc.Resolved;
            if (Time.time >= nextPaint)
            {
                // Repaints at most 20 times a second, since every paint uploads the whole texture.
                nextPaint = Time.time + 0.05f;
                Paint(Brightness, showing ? enc.Visitor : null, Time.time);
            }

            // Looking at the lit gap long enough names what the shadow does — once per encounter.
            var cam = Camera.main;
            // Fires only while ObservedShadow is false.
            if (showing && Brightness > 0.35f && cam != null && !enc.ObservedShadow)
            {
                Vector3 to = transform.position - cam.transform.position;
                // The camera must be within 3.2 m and within 18° of facing the gap. Any break
                // restarts the 0.8 s count.
                bool opposite = to.magnitude < 3.2f && Vector3.Angle(cam.transform.forward, to) < 18f;
                lookTime = opposite ? lookTime + Time.deltaTime : 0f;
                if (lookTime > 0.8f)
                    Subtitles.Show(enc.ObserveShadow()
                        ? "Under the door: the shadow of two feet. They do not move at all."
                        : "Under the door: the shadow of two feet, shifting from one to the other.", 5f);
            }
            else lookTime = 0f;
        }

        void Paint(float bright, VisitorDef visitor, float t)
        {
            // 0.025 keeps the gap faintly lit even with no lamp. At full brightness it reaches
            // 0.975.
            float floor = 0.025f + bright * 0.95f;
            float left = 0f, right = 0f;
            bool still = visitor != null && visitor.ShadowStill;
            if (visitor != null)
            {
                // The feet sit 0.22 apart in u. Example: FeetU 0.38 puts them at 0.27 and 0.49.
                left = FeetU - 0.11f;
                right = FeetU + 0.11f;
                if (!still)
                {
                    // The feet drift a little, the far one lagging behind.
                    float shift = Mathf.Sin(t * 0.9f) * 0.025f + (Mathf.PerlinNoise(t * 0.4f, 3f) - 0.5f) * 0.05f;
                    left += shift;
                    right += shift * 0.6f + Mathf.Sin(t * 1.7f) * 0.01f;
                }
            }
            for (int x = 0; x < W; x++)
            {
                float u = (x + 0.5f) / W;
                // The edges get 75% of the centre's light.
                float lustre = floor * (0.75f + 0.25f * Mathf.Sin(u * Mathf.PI));   // brightest mid-door
                if (visitor != null)
                {
                    // Weight shifts from one foot to the other unless the shadow is still.
                    float wLeft = still ? 1f : 0.75f + 0.25f * Mathf.Sin(t * 0.9f);
                    // wLeft swings between 0.5 and 1.0, and wRight between 0.75 and 1.25, capped
                    // at 1 below.
                    float wRight = still ? 1f : 1.75f - wLeft;
                    // A foot removes up to 94% of the light at its centre. At 0.065 from it, Blob
                    // is e^-1 ≈ 0.37.
                    lustre *= 1f - 0.94f * Blob(u, left, 0.065f) * wLeft;
                    lustre *= 1f - 0.94f * Blob(u, right, 0.065f) * Mathf.Clamp01(wRight);
                }
                for (int y = 0; y < H; y++)
                {
                    float v = (y + 0.5f) / H;
                    // Rows brighten from 55% at v = 0 to 100% at v = 1.
                    float shade = lustre * (0.55f + 0.45f * v);
                    // A warm lamp colour: green is 74% and blue 48% of red.
                    px[y * W + x] = new Color32(
                        (byte)(255 * Mathf.Clamp01(shade)), (byte)(255 * Mathf.Clamp01(shade * 0.74f)),
                        (byte)(255 * Mathf.Clamp01(shade * 0.48f)), 255);
                }
            }
            tex.SetPixels32(px);
            tex.Apply(false);
            if (spillMat != null)
                spillMat.SetColor("_BaseColor", new Color(0.35f, 0.35f, 0.35f, 1f));
        }

        static float Blob(float u, float c, float r) { float k = (u - c) / r; return Mathf.Exp(-k * k); }
    }
}
