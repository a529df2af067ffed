/*
 * Builds two mitten hands out of primitives under the Head transform and moves them every
 * LateUpdate. The static StrikeMatch, Reach and Brace only store expiry times on the singleton.
 * LateUpdate compares those times with Time.time and the HoldingLamp flag, eases three blend
 * weights, and interpolates each hand between hidden, lamp, reach and brace poses. On top of the
 * pose it adds shiver shake, a spring swing driven by head velocity, and a walking bob, and it
 * runs the match flame and light. The spring swing also tilts the LampAnchor under the left hand.
 */
using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    /// <summary>
    /// Ruce hráče v palčácích: levá drží lampu, pravá sahá a škrtá sirkou,
    /// obě se umí opřít o zeď.
    /// </summary>
    public sealed class PlayerHands : MonoBehaviour
    {
        public static PlayerHands Instance { get; private set; }
        /// <summary>
        /// Parent of both hands; Start falls back to this object's own transform when it is unset.
        /// </summary>
        public Transform Head;

        private Transform left, right;
        /// <summary>
        /// A child of the left hand whose world rotation LateUpdate overwrites each frame, so
        /// anything attached to it hangs upright.
        /// </summary>
        public Transform LampAnchor { get; private set; }

        /// <summary>
        /// Raises the left hand into the lamp pose; nothing in this class sets it.
        /// </summary>
        public bool HoldingLamp;

        /// <summary>
        /// Poses are offsets local to Head; the hidden ones sit below and behind the view.
        /// </summary>
        private static readonly Vector3 LeftHidden = new(-0.24f, -0.62f, 0.25f);
        private static readonly Vector3 LeftLamp = new(-0.20f, -0.33f, 0.47f);
        private static readonly Vector3 RightHidden = new(0.24f, -0.62f, 0.25f);
        private static readonly Vector3 RightReach = new(0.17f, -0.19f, 0.42f);

        // Ruce opřené o zeď.
        private static readonly Vector3 BraceL = new(-0.17f, -0.16f, 0.40f);
        private static readonly Vector3 BraceR = new(0.17f, -0.16f, 0.40f);

        /// <summary>
        /// Start in the past so no strike shows at startup.
        /// </summary>
        private float matchStart = -10f, matchUntil = -10f;

        /// <summary>Škrtnutí sirkou; nepovedené jen krátce zajiskří.</summary>
        public static void StrikeMatch(bool ok)
        {
            if (Instance == null) return;
            Instance.matchOk = ok;
            Instance.matchStart = Time.time;
            // A successful strike burns 1.9 s and a failed one lasts 0.8 s; the reach runs
            // slightly longer so the hand stays raised until the flame is gone.
            Instance.matchUntil = Time.time + (ok ? 1.9f : 0.8f);
            Reach(ok ? 2f : 0.9f);
        }

        public static void Reach(float seconds = 0.55f)
        {
            // Max keeps a short reach from cutting off a longer one already running.
            if (Instance != null) Instance.reachUntil = Mathf.Max(Instance.reachUntil, Time.time + seconds);
        }

        private float reachUntil = -10f;
        private float braceUntil = -10f;
        private bool matchOk;

        /// <summary>
        /// Bracing lapses 0.15 s after the last call, so callers must keep calling it every frame
        /// to hold the pose.
        /// </summary>
        public static void Brace() { if (Instance != null) Instance.braceUntil = Time.time + 0.15f; }
        private Transform matchT;
        private Light matchLight;
        private Renderer flame;

        /// <summary>
        /// Blend weights from 0 to 1 that move toward their targets over time instead of jumping.
        /// </summary>
        private float leftT, rightT, braceT;

        // Setrvačnost pohledu.
        private Vector3 lastHeadPos, swing, swingVel;

        private void Awake() => Instance = this;
        private void OnDestroy() { if (Instance == this) Instance = null; }

        private void Start()
        {
            if (Head == null) Head = transform;

            var wool = KnitMaterial(new Color(0.46f, 0.13f, 0.10f), new Color(0.78f, 0.70f, 0.55f));
            var coat = KnitMaterial(new Color(0.16f, 0.14f, 0.12f), new Color(0.20f, 0.18f, 0.15f));

            left = BuildHand("HandL", -1, wool, coat);
            right = BuildHand("HandR", 1, wool, coat);
            left.localPosition = LeftHidden;
            right.localPosition = RightHidden;

            var anchor = new GameObject("LampAnchor").transform;
            anchor.SetParent(left, false);
            anchor.localPosition = new Vector3(0f, 0.035f, 0.06f);
            LampAnchor = anchor;

            BuildMatch();
            lastHeadPos = Head.position;
        }

        private void BuildMatch()
        {
            matchT = new GameObject("Match").transform;
            matchT.SetParent(right, false);
            matchT.localPosition = new Vector3(-0.03f, 0.02f, 0.12f);
            matchT.localRotation = Quaternion.Euler(-25f, -20f, 0);

            Part(PrimitiveType.Cube, "Stick", matchT, new Vector3(0, 0, 0.025f), new Vector3(0.004f, 0.004f, 0.05f), Vector3.zero, Solid(new Color(0.75f, 0.62f, 0.42f)));
            Part(PrimitiveType.Sphere, "MatchHead", matchT, new Vector3(0, 0, 0.052f), new Vector3(0.007f, 0.007f, 0.009f), Vector3.zero, Solid(new Color(0.45f, 0.08f, 0.05f)));

            var f = Part(PrimitiveType.Sphere, "Flame", matchT, new Vector3(0, 0.008f, 0.06f), new Vector3(0.012f, 0.022f, 0.012f), Vector3.zero, FlameMaterial());
            flame = f.GetComponent<Renderer>();

            var lg = new GameObject("MatchLight");
            lg.transform.SetParent(matchT, false);
            lg.transform.localPosition = new Vector3(0, 0.02f, 0.06f);
            matchLight = lg.AddComponent<Light>();
            matchLight.type = LightType.Point;
            matchLight.color = new Color(1f, 0.66f, 0.32f);
            matchLight.range = 2.4f;
            matchLight.intensity = 0;
            matchLight.enabled = false;

            matchT.gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            if (left == null) return;
            // The floor stops a zero delta time from dividing by zero in the head-velocity step.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            var state = NightRunner.Instance != null ? NightRunner.Instance.State : null;
            float shiver = state != null ? state.Heat.Shiver : 0f;

            // Perlin minus 0.5 lies roughly within ±0.5, so the amplitude goes from about ±0.001 m
            // at no shiver to ±0.007 m at shiver 1, and ReduceShake quarters it.
            Vector3 Shake(float seed) =>
                new Vector3(
                    Mathf.PerlinNoise(Time.time * 16f, seed) - 0.5f,
                    Mathf.PerlinNoise(seed, Time.time * 16f) - 0.5f, 0) * (0.012f * shiver + 0.002f)
                    * (GameSettings.ReduceShake ? 0.25f : 1f);

            bool bracing = Time.time < braceUntil;
            bool reaching = Time.time < reachUntil;

            // A full transition takes 1/3 s for the left hand, 1/4 s for the right and 1/6 s for
            // the brace.
            leftT = Mathf.MoveTowards(leftT, (HoldingLamp || bracing) ? 1f : 0f, dt * 3f);
            rightT = Mathf.MoveTowards(rightT, (reaching || bracing) ? 1f : 0f, dt * 4f);
            braceT = Mathf.MoveTowards(braceT, bracing ? 1f : 0f, dt * 6f);

            // Setrvačnost: ruce se při pohybu hlavy zpožďují a dokmitávají.
            var vel = (Head.position - lastHeadPos) / dt;
            lastHeadPos = Head.position;
            var local = Head.InverseTransformDirection(vel);
            local.y = 0;
            // A damped spring with stiffness 40 and damping 3.5, pushed against the head's local
            // velocity, so the hands lag behind motion and settle back; the swing is then capped
            // at 0.35.
            swingVel += (-swing * 40f - swingVel * 3.5f - local * 6f) * dt;
            swing += swingVel * dt;
            swing = Vector3.ClampMagnitude(swing, 0.35f);

            // Levá drží lampu, nebo se opírá o zeď; při chůzi se houpe.
            float sway = Mathf.Sin(Time.time * 7.5f) * Mathf.Clamp01(local.magnitude / 1.5f) * 0.008f;
            // The brace weight first moves the held pose toward the wall, and leftT then brings it
            // up from hidden through the Smooth curve.
            var leftRest = Vector3.Lerp(LeftLamp, BraceL, braceT);
            var leftC = Vector3.Lerp(LeftHidden, leftRest, Smooth(leftT));
            left.localPosition = leftC + Shake(1.3f) + Vector3.up * sway;
            left.localRotation = Quaternion.Euler(
                Mathf.Lerp(-8f, -70f, braceT), 8f, Mathf.Lerp(-10f, 0f, braceT));

            // Lampa visí svisle a houpe se se setrvačností.
            if (LampAnchor != null)
                LampAnchor.rotation = Quaternion.Euler(0, Head.eulerAngles.y, 0)
                    * Quaternion.Euler(swing.z * 25f, 0f, -swing.x * 25f);

            float q = 0;
            var reach = RightReach;
            bool strike = Time.time < matchUntil;
            if (strike)
            {
                float n = Time.time - matchStart;
                // A half-sine flick over the first 0.25 s that peaks at 0.125 s and pulls the hand
                // 6 cm inward and 1 cm up.
                q = n < 0.25f ? Mathf.Sin(n / 0.25f * Mathf.PI) : 0;
                reach = new Vector3(0.14f, -0.16f, 0.40f);
            }

            var rightC = Vector3.Lerp(RightHidden, Vector3.Lerp(reach, BraceR, braceT), Smooth(rightT));
            right.localPosition = rightC +
                new Vector3(-q * 0.06f, q * 0.01f, 0) + Shake(4.1f) + Vector3.up * sway;
            right.localRotation = Quaternion.Euler(
                Mathf.Lerp(-12f, -70f, braceT), -8f, Mathf.Lerp(10f, 0f, braceT));

            if (matchT != null)
            {
                matchT.gameObject.SetActive(strike);
                if (strike)
                {
                    float n = Time.time - matchStart;
                    // A good strike lights after 0.2 s and keeps burning, while a failed one shows
                    // flame only from 0.2 to 0.32 s, as a spark.
                    bool lit = matchOk ? n > 0.2f : (n > 0.2f && n < 0.32f);
                    // For a good strike the flame reaches full strength 1/8 s after lighting
                    // (n=0.25 gives 0.4) and fades out over the last 1/3 s; a spark stays fixed at
                    // 0.6.
                    float fade = !lit ? 0
                        : matchOk ? Mathf.Clamp01((n - 0.2f) * 8f) * Mathf.Clamp01((matchUntil - Time.time) * 3f)
                        : 0.6f;
                    flame.enabled = lit;
                    // The flame scales from 0.7 to about 1.2 times its base size with fade and
                    // flicker.
                    flame.transform.localScale = new Vector3(0.012f, 0.022f, 0.012f) *
                        (0.7f + 0.5f * fade * (0.9f + 0.2f * Mathf.PerlinNoise(Time.time * 20f, 0.5f)));
                    matchLight.enabled = lit;
                    // Intensity peaks near 1.3 times 1.15 at full fade.
                    matchLight.intensity = 1.3f * fade * (0.85f + 0.3f * Mathf.PerlinNoise(Time.time * 18f, 2f));
                }
            }
        }

        /// <summary>
        /// The cubic ease 3t²−2t³, which maps 0.5 to 0.5 with zero slope at both ends.
        /// </summary>
        private static float Smooth(float t) => t * t * (3f - 2f * t);

        // ---------- Model ----------

        private Transform BuildHand(string name, float side, Material wool, Material coat)
        {
            // A side of -1 builds the left hand and +1 the right, mirroring the thumb's offset and
            // roll.
            var root = new GameObject(name).transform;
            root.SetParent(Head, false);

            Part(PrimitiveType.Sphere, "Mitten", root, new Vector3(0, 0, 0.06f), new Vector3(0.085f, 0.048f, 0.135f), Vector3.zero, wool);
            Part(PrimitiveType.Capsule, "Thumb", root, new Vector3(-side * 0.04f, 0.012f, 0.045f), new Vector3(0.03f, 0.036f, 0.03f), new Vector3(65f, 0, side * 40f), wool);
            Part(PrimitiveType.Cylinder, "Cuff", root, new Vector3(0, 0, -0.035f), new Vector3(0.075f, 0.035f, 0.06f), new Vector3(90f, 0, 0), wool);
            Part(PrimitiveType.Cylinder, "Sleeve", root, new Vector3(0, -0.005f, -0.17f), new Vector3(0.105f, 0.11f, 0.095f), new Vector3(90f, 0, 0), coat);
            return root;
        }

        /// <summary>
        /// Every part loses its collider and neither casts nor receives shadows, so the hands never
        /// shade the view or the scene.
        /// </summary>
        private static GameObject Part(PrimitiveType type, string name, Transform parent, Vector3 pos, Vector3 scale, Vector3 euler, Material m)
        {
            var g = GameObject.CreatePrimitive(type);
            g.name = name;
            Object.Destroy(g.GetComponent<Collider>());
            g.transform.SetParent(parent, false);
            g.transform.localPosition = pos;
            g.transform.localScale = scale;
            g.transform.localRotation = Quaternion.Euler(euler);
            var mr = g.GetComponent<Renderer>();
            mr.sharedMaterial = m;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return g;
        }

        /// <summary>
        /// Tries the URP Lit shader first and then Standard.
        /// </summary>
        private static Shader Lit =>
            Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");

        private static Material Solid(Color c)
        {
            var m = new Material(Lit);
            // Both _BaseColor and color are set so the tint works with either shader.
            m.SetColor("_BaseColor", c);
            m.color = c;
            m.SetFloat("_Smoothness", 0.2f);
            return m;
        }

        private static Material FlameMaterial()
        {
            var m = Solid(new Color(1f, 0.75f, 0.35f));
            m.EnableKeyword("_EMISSION");
            // Emission values above 1 make the flame glow brighter than its base color.
            m.SetColor("_EmissionColor", new Color(3.0f, 1.6f, 0.5f));
            return m;
        }

        /// <summary>Procedurálně upletený materiál s občasnými chlupy jiné barvy.</summary>
        private static Material KnitMaterial(Color baseCol, Color fleck)
        {
            const int W = 64, H = 64;
            var tex = new Texture2D(W, H, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Repeat,
            };
            // The fixed seed makes the flecks the same on every run.
            var rng = new System.Random(7);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    // Each stitch is 8 pixels wide and 6 rows tall; the cosine of the diagonal
                    // braid value makes weave swing between 0.5 and 1.
                    float u = (x % 8) / 8f - 0.5f;
                    float v = (y % 6) / 6f;
                    float braid = Mathf.Abs(u) * 2f - v;               // úhlopříčné pruhy copánku
                    float weave = 0.75f + 0.25f * Mathf.Cos(braid * Mathf.PI * 2f);
                    float seam = (x % 8 == 0) ? 0.6f : 1f;             // tmavší šev mezi oky
                    var col = baseCol * weave * seam;
                    // About 2 % of pixels get a fleck, mixed halfway toward the fleck color.
                    if (rng.NextDouble() < 0.02) col = Color.Lerp(col, fleck, 0.5f);  // chlup jiné barvy
                    col.a = 1;
                    tex.SetPixel(x, y, col);
                }
            tex.Apply();

            var m = new Material(Lit);
            m.SetTexture("_BaseMap", tex);
            m.mainTexture = tex;
            // The texture repeats three times in each direction across a part's UVs.
            m.SetTextureScale("_BaseMap", new Vector2(3f, 3f));
            m.SetColor("_BaseColor", Color.white);
            m.SetFloat("_Smoothness", 0.05f);
            return m;
        }
    }
}
