using UnityEngine;

namespace Cottage
{
    /// <summary>Night darkness inside the house. At night, the ambient colours and the fog are
    /// blended between outside and inside values by InsideK (0 = outside, 1 = inside),
    /// depending on whether the player is outside, and a weak fill light sits at the head.
    /// Outside of the night nothing is written. Install also builds one dark reflection
    /// probe per room box of the house.</summary>
    public sealed class InteriorDarkness : MonoBehaviour
    {
        public Transform House, Head;

        public const string CubePath = "Assets/Game/Generated/DarkInteriorCube.cubemap";

        public float InsideK { get; private set; } = 1f;
        [Header("Ambient outside, at night (= the builder's night trilight)")]
        public Color OutsideSky = new Color(0.07f, 0.085f, 0.13f);
        public Color OutsideEquator = new Color(0.045f, 0.05f, 0.065f);
        public Color OutsideGround = new Color(0.03f, 0.028f, 0.03f);
        [Header("Ambient inside, at night (≈ half, no black screen)")]
        public Color InsideSky = new Color(0.035f, 0.04f, 0.06f);
        public Color InsideEquator = new Color(0.022f, 0.024f, 0.03f);
        public Color InsideGround = new Color(0.012f, 0.011f, 0.012f);
        [Header("Fog (outside = the builder's night fog)")]
        public float OutsideFogDensity = 0.030f;
        public Color OutsideFogColor = new Color(0.1f, 0.12f, 0.17f);
        public float InsideFogDensity = 0.006f;
        public Color InsideFogColor = new Color(0.03f, 0.03f, 0.035f);
        public bool DriveFog = true;
        public float BlendSeconds = 1.5f;
        [Header("Fill light on the head")]
        public float FillIntensity = 0.10f;
        public float FillRange = 2.8f;
        public Color FillColor = new Color(0.55f, 0.6f, 0.75f);

        Light fill;
        bool wroteNight;
        float nextHeadLookup;

        public static InteriorDarkness Install(Transform parent, Transform house, Transform head)
        {
            var go = new GameObject("InteriorDarkness");
            if (parent != null) go.transform.SetParent(parent, false);
            var d = go.AddComponent<InteriorDarkness>();
            d.House = house; d.Head = head;
            // Probes are built only for a house passed in here; a house found later in Start gets
            // none.
            if (house != null) BuildProbes(house);
            return d;
        }

        void Start()
        {
            if (House == null && PhantomLight.Instance != null) House = PhantomLight.Instance.House;
            EnsureFill();
        }

        void EnsureFill()
        {
            if (fill != null) return;
            if (Head == null)
            {
                // The head is looked up at most once per second, and unscaled time keeps the
                // lookup running while the game is paused.
                if (Time.unscaledTime < nextHeadLookup) return;
                nextHeadLookup = Time.unscaledTime + 1f;
                var cam = Camera.main;
                if (cam == null) return;
                Head = cam.transform;
            }
            fill = new GameObject("EyesFill").AddComponent<Light>();
            fill.transform.SetParent(Head, false);
            fill.transform.localPosition = new Vector3(0f, 0.05f, 0.1f);
            fill.type = LightType.Point;
            fill.color = FillColor;
            fill.range = FillRange;
            fill.shadows = LightShadows.None;
            // Starts dark; Update sets the intensity every frame.
            fill.intensity = 0f;
        }

        void Update()
        {
            var g = GameFlow.Instance;
            var n = NightRunner.Instance;
            // Without a GameFlow, the running NightRunner decides whether it is night.
            bool night = g != null ? g.State == FlowState.Night : n != null && n.Running;
            EnsureFill();
            // At the default FillIntensity, Brightness 0 gives 0.10 and 0.5 gives 0.15; the factor
            // is clamped to 0.5..2.5, so the intensity stays within 0.05..0.25.
            if (fill != null) fill.intensity = night ? FillIntensity * Mathf.Clamp(1f + GameSettings.Brightness, 0.5f, 2.5f) : 0f;
            // The fill light follows the night even without a GameFlow, but ambient and fog are
            // written only with one. Leaving the night clears wroteNight, so the next night starts
            // with a snap.
            if (g == null || !night) { wroteNight = false; return; }
            bool outside = g.PlayerOutside;
            // On the first night frame, snap to the target instead of blending from a stale value.
            if (!wroteNight) InsideK = outside ? 0f : 1f;
            // The step is deltaTime / BlendSeconds, so a full change from 0 to 1 takes
            // BlendSeconds (1.5 s); the 0.05 floor keeps the divisor above zero.
            InsideK = Mathf.MoveTowards(InsideK, outside ? 0f : 1f, Time.deltaTime / Mathf.Max(0.05f, BlendSeconds));
            Apply(InsideK);
            wroteNight = true;
        }

        void Apply(float k)
        {
            RenderSettings.ambientSkyColor = Color.Lerp(OutsideSky, InsideSky, k);
            RenderSettings.ambientEquatorColor = Color.Lerp(OutsideEquator, InsideEquator, k);
            RenderSettings.ambientGroundColor = Color.Lerp(OutsideGround, InsideGround, k);
            // With DriveFog off the fog is left as it is, and only the ambient colours are
            // written.
            if (!DriveFog) return;
            RenderSettings.fogDensity = Mathf.Lerp(OutsideFogDensity, InsideFogDensity, k);
            RenderSettings.fogColor = Color.Lerp(OutsideFogColor, InsideFogColor, k);
        }

        void OnDisable()
        {
            // Disabled during the night: leave the outside values behind.
            var g = GameFlow.Instance;
            // Undone only when this component wrote values during the current night.
            if (wroteNight && g != null && g.State == FlowState.Night) Apply(0f);
            wroteNight = false;
            if (fill != null) fill.intensity = 0f;
        }

        /// <summary>Replaces the house's interior probes with one dark custom reflection probe
        /// per room box.</summary>
        public static void BuildProbes(Transform house)
        {
            if (house == null) return;
            var old = house.Find("InteriorProbes");
            // Find looks only at direct children. In play mode Destroy is deferred, so the old
            // probes remain until the end of the frame.
            if (old != null) { if (Application.isPlaying) Destroy(old.gameObject); else DestroyImmediate(old.gameObject); }
            // One cubemap is shared by all the probes built in this call.
            var cube = DarkCube();
            var root = new GameObject("InteriorProbes").transform;
            root.SetParent(house, false);
            var areas = RoomBoxes;
            for (int i = 0; i < areas.GetLength(0); i++)
            {
                // The heights are columns 4 and 5.
                float x0 = areas[i, 0], z0 = areas[i, 1], x1 = areas[i, 2], z1 = areas[i, 3];
                var p = new GameObject("Probe_" + i).transform;
                p.SetParent(root, false);
                // Example: the first box gives the local centre (3.275, 1.3, 2.175).
                p.localPosition = new Vector3((x0 + x1) / 2f, (areas[i, 4] + areas[i, 5]) / 2f, (z0 + z1) / 2f);
                var rp = p.gameObject.AddComponent<ReflectionProbe>();
                rp.mode = UnityEngine.Rendering.ReflectionProbeMode.Custom;
                rp.customBakedTexture = cube;
                rp.boxProjection = true;
                rp.size = WorldBox(house, x0, areas[i, 4], z0, x1, areas[i, 5], z1);
                rp.blendDistance = 0.5f;
                rp.importance = 1;
                rp.intensity = 1f;
            }
        }

        /// <summary>World-space size of a house-local box (the house may be rotated),
        /// shrunk to 85 % on X and Z.</summary>
        static Vector3 WorldBox(Transform house, float x0, float y0, float z0, float x1, float y1, float z1)
        {
            // Starts as a point at corner 0; bits 1, 2 and 4 of i pick x1, y1 and z1, so i = 5 is
            // (x1, y0, z1).
            var bounds = new Bounds(house.TransformPoint(new Vector3(x0, y0, z0)), Vector3.zero);
            for (int i = 1; i < 8; i++)
                bounds.Encapsulate(house.TransformPoint(new Vector3(
                    (i & 1) != 0 ? x1 : x0, (i & 2) != 0 ? y1 : y0, (i & 4) != 0 ? z1 : z0)));
            // Shrunk on X/Z so that a box does not reach into the neighbouring rooms.
            return new Vector3(bounds.size.x * 0.85f, bounds.size.y, bounds.size.z * 0.85f);
        }

        /// <summary>Small uniform dark cubemap for the interior probes: the floor face darkest,
        /// the top face a little lighter and the side faces lightest.</summary>
        static Cubemap DarkCube()
        {
            var wall = new Color(0.020f, 0.015f, 0.011f);
            var floor = new Color(0.008f, 0.006f, 0.005f);
            var top = new Color(0.012f, 0.010f, 0.009f);
            // Sixteen pixels per face edge, half-float, no mipmaps.
            var cube = new Cubemap(16, TextureFormat.RGBAHalf, false) { name = "DarkInteriorCube" };
            var px = new Color[16 * 16];
            foreach (CubemapFace face in System.Enum.GetValues(typeof(CubemapFace)))
            {
                // Unknown is not a real face and is skipped.
                if (face == CubemapFace.Unknown) continue;
                var c = face == CubemapFace.PositiveY ? top : face == CubemapFace.NegativeY ? floor : wall;
                for (int i = 0; i < px.Length; i++) px[i] = c;
                cube.SetPixels(px, face);
            }
            // Uploads the pixel data to the texture on the GPU.
            cube.Apply();
            return cube;
        }

        /// <summary>Room boxes in house-local metres, one probe each.</summary>
        public static readonly float[,] RoomBoxes =
        {
            // x0, z0, x1, z1, y0, y1
            { 0.5f, 0.5f, 6.05f, 3.85f, 0f, 2.6f },
              { 0.5f, 5.75f, 6.05f, 9.1f, 0f, 2.6f },
              { 2f, 3.85f, 6.05f, 5.75f, 0f, 2.82f },
              { 6.05f, 0.5f, 8.4f, 9.1f, 0f, 2.6f },
              { 8.4f, 0.5f, 11.45f, 3.95f, 0f, 2.6f },
              { 11.45f, 0.5f, 14.5f, 3.95f, 0f, 2.6f },
              { 8.4f, 3.95f, 14.5f, 9.1f, 0f, 2.6f },
              { 0.5f, 0.6f, 6.05f, 9f, 2.82f, 5.22f },
              { 6.05f, 0.6f, 11.45f, 9f, 2.82f, 5.22f },
              { 11.45f, 0.6f, 14.5f, 9f, 2.82f, 5.22f },
              { 0.5f, 2.5f, 14.5f, 7.1f, 5.34f, 8.6f },
        };
    }
}
