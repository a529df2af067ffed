/*
 * Runs the snowbound day behind the main menu and blends it into the scene's night. Awake saves
 * the scene's authored lighting and sky as the night end, so it must run before Begin. After that,
 * SetNight lerps every render setting between the day constants and those saved values. Begin
 * spawns a menu camera with snowfall, silences the player's head camera and listener, and starts
 * at full day. Update drifts the camera along a path until Intro is first called, then eases it to
 * the front door while night comes in. End restores full night and the player camera, and destroys
 * what Begin created.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Cottage
{
    /// <summary>
    /// The snowbound day behind the main menu. It is lit through the same render settings as the
    /// night, so the menu is simply the day end of the day-to-night blend.
    /// </summary>
    public sealed class DayScene : MonoBehaviour
    {
        public Transform House;
        public Light Sun;
        public Material DaySky;
        /// <summary>The player rig: its head camera and ears are switched off while the menu camera runs.</summary>
        public Transform Player;

        /// <summary>
        /// True only between Begin and End, since Begin sets cam and End clears it.
        /// </summary>
        public bool Active => cam != null;

        // The day look; the night look is read from the scene in Awake.
        static readonly Color DAmbient = new(0.42f, 0.45f, 0.52f);
        static readonly Color DFog = new(0.72f, 0.76f, 0.82f);
        static readonly Color DSun = new(1.0f, 0.92f, 0.8f);
        static readonly Quaternion DSunRot = Quaternion.Euler(14f, 150f, 0f);
        // House-local drift path for the menu camera.
        static readonly Vector3[] Drift = {
            new(20.5f, 1.85f, -4.6f), new(19f, 1.75f, -4.6f), new(16.5f, 2f, -5.2f), new(14f, 2.3f, -5.6f),
        };
        static readonly Vector3 LookAt = new(9.5f, 2.6f, 3f);
        // The final look: at the front door.
        static readonly Vector3 DoorView = new(7.25f, 1.65f, -3.2f);
        static readonly Vector3 DoorLook = new(6.9f, 1.3f, 0f);

        /// <summary>
        /// The n-prefixed fields hold the night look read in Awake, because SetNight overwrites the
        /// live RenderSettings and these fields are then the only record of it.
        /// </summary>
        Color nAmbient, nEquator, nGround, nFog, nSun;
        /// <summary>
        /// dSkyExposure is the day skybox's own exposure, scaled by SetNight toward the swap point.
        /// </summary>
        float nFogDensity, nSunIntensity, nSkyExposure, dSkyExposure;
        Quaternion nSunRot;
        /// <summary>
        /// Copies of the skybox materials, so SetNight can change _Exposure without writing into
        /// the shared assets.
        /// </summary>
        Material nightSkyInst, daySkyInst;

        const float DFogDensity = 0.011f, DSunIntensity = 1.1f;

        void Awake()
        {
            nAmbient = RenderSettings.ambientLight;
            nEquator = RenderSettings.ambientEquatorColor;
            nGround = RenderSettings.ambientGroundColor;
            nFog = RenderSettings.fogColor;
            nFogDensity = RenderSettings.fogDensity;
            // With no Sun the night sun fields stay at their defaults, but SetNight skips the sun
            // too.
            if (Sun != null) { nSun = Sun.color; nSunIntensity = Sun.intensity; nSunRot = Sun.transform.rotation; }
            if (RenderSettings.skybox != null)
            {
                nightSkyInst = new Material(RenderSettings.skybox);
                // A sky shader without _Exposure counts as exposure 1.
                nSkyExposure = nightSkyInst.HasProperty("_Exposure") ? nightSkyInst.GetFloat("_Exposure") : 1f;
            }
            if (DaySky != null)
            {
                daySkyInst = new Material(DaySky);
                dSkyExposure = daySkyInst.HasProperty("_Exposure") ? daySkyInst.GetFloat("_Exposure") : 1f;
            }
        }

        public void Begin()
        {
            // A second Begin while the menu camera exists does nothing.
            if (cam != null) return;
            var go = new GameObject("MenuCamera");
            cam = go.AddComponent<Camera>();
            cam.fieldOfView = 52f;
            cam.nearClipPlane = 0.1f;
            cam.clearFlags = CameraClearFlags.Skybox;
            go.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().renderPostProcessing = true;
            go.AddComponent<AudioListener>();
            // The tag lets Camera.main find this camera; the player head is untagged below so only
            // one camera holds it.
            go.tag = "MainCamera";

            if (Player != null)
            {
                var head = Player.Find("Head");
                if (head != null)
                {
                    // The menu camera takes over the main-camera role and the ears until End.
                    playerCam = head.GetComponent<Camera>(); playerEars = head.GetComponent<AudioListener>();
                    if (playerCam != null) { playerCam.enabled = false; playerCam.tag = "Untagged"; }
                    if (playerEars != null) playerEars.enabled = false;
                }
            }

            // Parented to the menu camera, so the emitter follows the drift and is destroyed with
            // the camera.
            snow = Snowfall(go.transform);

            // An intro run before is forgotten, so the drift starts again from its first point.
            introStarted = false; introT = introShown = 0f;
            // t0 is the drift clock's origin; unscaled time keeps the menu moving whatever
            // Time.timeScale is.
            t0 = Time.unscaledTime;
            nextCrow = Time.unscaledTime + 2f;
            // Full day, with the camera at the start of the path.
            SetNight(0f);
            Place(DriftPoint(0f), LookAt);
        }

        public void End()
        {
            // Lighting goes back to the captured night wherever the intro had got to.
            SetNight(1f);
            if (playerCam != null) { playerCam.enabled = true; playerCam.tag = "MainCamera"; }
            if (playerEars != null) playerEars.enabled = true;
            // The snow's material and flake texture were made for this camera and outlive it.
            if (snow != null) { var m = snow.GetComponent<ParticleSystemRenderer>().sharedMaterial; Destroy(m.mainTexture); Destroy(m); snow = null; }
            // Destroying the camera's GameObject also removes its listener and the Snowfall child.
            if (cam != null) Destroy(cam.gameObject);
            cam = null;
        }

        /// <summary>
        /// Name-screen intro: from wherever the drift left the camera, move to the view of the front
        /// door. Called every frame of the fade; the night comes in as it goes.
        /// </summary>
        public void Intro(float progress)
        {
            // Ignored while the menu camera is not running.
            if (cam == null) return;
            // The start pose is captured only on the first call; later calls only move the target.
            if (!introStarted) { introStarted = true; introFromPos = cam.transform.position; introFromRot = cam.transform.rotation; }
            introT = Mathf.Clamp01(progress);
        }

        Camera cam, playerCam;
        AudioListener playerEars;
        ParticleSystem snow;
        float t0, nextCrow;
        bool introStarted;
        float introT;
        Vector3 introFromPos;
        Quaternion introFromRot;
        float introShown;

        void Update()
        {
            if (cam == null) return;
            float now = Time.unscaledTime;
            if (!introStarted)
            {
                // One leg of the drift takes 70 seconds, then it runs back: at 35 s u is 0.5, at
                // 105 s it is 0.5 again on the way back.
                float u = Mathf.PingPong((now - t0) / 70f, 1f);
                // Smoothstep eases the ends: u 0.25 becomes 0.0625 × 2.5 = 0.156.
                u = u * u * (3f - 2f * u);
                Place(DriftPoint(u), LookAt);
            }
            else
            {
                // Ease toward the latest intro value rather than snap to it.
                introShown = Mathf.MoveTowards(introShown, introT, Time.unscaledDeltaTime * 0.25f);
                // MoveTowards at 0.25 per second means the move takes at least 4 seconds, however
                // fast progress jumps.
                float u = introShown * introShown * (3f - 2f * introShown);
                Vector3 to = House != null ? House.TransformPoint(DoorView) : DoorView;
                Vector3 look = House != null ? House.TransformPoint(DoorLook) : DoorLook;
                cam.transform.position = Vector3.Lerp(introFromPos, to, u);
                cam.transform.rotation = Quaternion.Slerp(introFromRot, Quaternion.LookRotation(look - to), u);
                // Night reaches 1 when introShown is about 0.87 (1 / 1.15), before the camera
                // arrives.
                SetNight(Mathf.Clamp01(introShown * 1.15f));
            }
            // Far-off crows now and then, by day only.
            if (NightAmount < 0.4f && now > nextCrow)
            {
                nextCrow = now + Random.Range(7f, 16f);
                // The sound point is 25–60 m out along the camera's forward, turned up to 120°
                // either way, and 12 m up.
                Vector3 a = cam.transform.position + Quaternion.Euler(0f, Random.Range(-120f, 120f), 0f)
                    * cam.transform.forward * Random.Range(25f, 60f) + Vector3.up * 12f;
                Sfx.PlayAt(Random.value < 0.5f ? Sfx.Pick("crows_rec", "crow_caw") : Sfx.Pick("crow_caw", "crow_rec"),
                    a, 0.55f, Random.Range(0.9f, 1.05f), 150f, 0f);
            }
            if (snow != null)
            {
                var em = snow.emission;
                // Snow thickens with night: 60 flakes a second by day, 110 at NightAmount 0.5, 160
                // at full night.
                em.rateOverTime = Mathf.Lerp(60f, 160f, NightAmount);
            }
        }

        /// <summary>
        /// Starts at 1, so the state reads as night until Begin calls SetNight(0).
        /// </summary>
        public float NightAmount { get; private set; } = 1f;

        // The drift path, sampled at 16 points and pushed clear of the spruces.
        public Vector3[] PathPoints { get { if (path == null) BuildPath(); return path; } }
        /// <summary>
        /// Samples the built path linearly: with 16 points, u 0.5 gives f 7.5, halfway between
        /// points 7 and 8.
        /// </summary>
        Vector3 DriftPoint(float u)
        {
            if (path == null) BuildPath();
            float f = u * (path.Length - 1);
            // The Min keeps i + 1 in range at u = 1: f is 15, i is 14 and the fraction 1 gives the
            // last point.
            int i = Mathf.Min(path.Length - 2, (int)f);
            return Vector3.Lerp(path[i], path[i + 1], f - i);
        }
        Vector3[] path;
        /// <summary>
        /// Built once, on first use, and cached, so later moves of the trees or the house do not
        /// reshape it.
        /// </summary>
        void BuildPath()
        {
            var trees = new System.Collections.Generic.List<Transform>();
            // Scans every Transform in the loaded scenes and keeps only those named exactly
            // "Spruce".
            foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
                if (t.name == "Spruce") trees.Add(t);
            path = new Vector3[16];
            Vector3 lookW = House != null ? House.TransformPoint(LookAt) : LookAt;
            for (int i = 0; i < path.Length; i++)
            {
                // Spreads the 16 samples over the 3 segments of Drift: sample 5 gives f = 5/15 × 3
                // = 1, the second Drift point.
                float f = i / (float)(path.Length - 1) * (Drift.Length - 1);
                int k = Mathf.Min(Drift.Length - 2, (int)f);
                Vector3 p = Vector3.Lerp(Drift[k], Drift[k + 1], f - k);
                // From here on p is in world space, like the tree positions.
                p = House != null ? House.TransformPoint(p) : p;
                // Push the point out of any tree.
                for (int s = 0; s < 4; s++)
                    foreach (var t in trees)
                    {
                        Vector3 d = p - t.position; d.y = 0;
                        // Clearance is 2.8 m times the tree's x scale, with the scale floored at
                        // 0.5, so never under 1.4 m.
                        float clear = 2.8f * Mathf.Max(0.5f, t.lossyScale.x);
                        if (d.magnitude < clear)
                        {
                            Vector3 along = lookW - p; along.y = 0;     // push toward the house look point
                            // Moves the point horizontally toward the look point by its overlap
                            // plus 0.2 m. Four passes let a point pushed into one tree be pushed
                            // out again.
                            p += along.normalized * (clear - d.magnitude + 0.2f);
                        }
                    }
                path[i] = p;
            }
        }

        /// <summary>
        /// pos is already in world space; houseLook is house-local and is converted here.
        /// </summary>
        void Place(Vector3 pos, Vector3 houseLook)
        {
            Vector3 look = House != null ? House.TransformPoint(houseLook) : houseLook;
            cam.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(look - pos));
        }

        /// <summary>0 = full day, 1 = full night.</summary>
        public void SetNight(float t)
        {
            NightAmount = Mathf.Clamp01(t);
            float n = NightAmount;
            // Each setting lerps from a day constant to its captured night value; the day equator
            // and ground colours are the day ambient scaled down.
            RenderSettings.ambientLight = Color.Lerp(DAmbient, nAmbient, n);
            RenderSettings.ambientEquatorColor = Color.Lerp(DAmbient * 0.85f, nEquator, n);
            RenderSettings.ambientGroundColor = Color.Lerp(DAmbient * 0.6f, nGround, n);
            RenderSettings.fogColor = Color.Lerp(DFog, nFog, n);
            RenderSettings.fogDensity = Mathf.Lerp(DFogDensity, nFogDensity, n);
            if (Sun != null)
            {
                Sun.color = Color.Lerp(DSun, nSun, n);
                Sun.intensity = Mathf.Lerp(DSunIntensity, nSunIntensity, n);
                Sun.transform.rotation = Quaternion.Slerp(DSunRot, nSunRot, n);
            }
            // The skyboxes swap half way, each dimmed toward the swap so it doesn't pop.
            if (daySkyInst != null && nightSkyInst != null)
            {
                // For example, n 0.25 dims the day sky to 0.56 of its exposure, and n 0.75 shows
                // the night sky at 0.75.
                if (n < 0.5f)
                {
                    RenderSettings.skybox = daySkyInst;
                    if (daySkyInst.HasProperty("_Exposure"))
                        daySkyInst.SetFloat("_Exposure", dSkyExposure * Mathf.Lerp(1f, 0.12f, n * 2f));
                }
                else
                {
                    RenderSettings.skybox = nightSkyInst;
                    if (nightSkyInst.HasProperty("_Exposure"))
                        nightSkyInst.SetFloat("_Exposure", nSkyExposure * Mathf.Lerp(0.5f, 1f, (n - 0.5f) * 2f));
                }
            }
            if (cam != null) cam.backgroundColor = RenderSettings.fogColor;   // background matches the fog
        }

        /// <summary>
        /// Builds a 30 × 30 m box emitter, 6 m above and 8 m ahead of its parent.
        /// </summary>
        static ParticleSystem Snowfall(Transform parent)
        {
            var go = new GameObject("Snowfall");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, 6f, 8f);
            var ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.startLifetime = 9f;
            // Flakes have no start speed; they fall from the small gravity and drift with the
            // velocity below, in world space, so they stay put as the camera moves.
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.06f);
            main.gravityModifier = 0.045f;
            main.maxParticles = 3000;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startColor = new Color(1f, 1f, 1f, 0.85f);
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(30f, 1f, 30f);
            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = 0.35f;
            noise.frequency = 0.25f;
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(0.25f, 0.6f);   // wind, to the right
            vel.y = new ParticleSystem.MinMaxCurve(0f, 0f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.1f, 0.1f);

            var r = go.GetComponent<ParticleSystemRenderer>();
            // Falls back to a built-in sprite shader when the URP particle shader is not found.
            var mat = new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit")
                ?? Shader.Find("Sprites/Default"));
            // A soft round flake, made in code.
            var flake = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            flake.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                {
                    // Maps texel centres to −1..1, so alpha falls from the middle to 0 at the
                    // edge; the 1.4 gain widens the solid core.
                    float dx = (x + 0.5f) / 16f * 2f - 1f, dy = (y + 0.5f) / 16f * 2f - 1f;
                    float a = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy)) * 1.4f;
                    flake.SetPixel(x, y, new Color(1, 1, 1, a));
                }
            flake.Apply();
            // Set on both slots; End reads mainTexture to destroy the flake.
            mat.SetTexture("_BaseMap", flake); mat.mainTexture = flake;
            mat.SetColor("_BaseColor", Color.white);
            // Transparent alpha blending with no depth write, drawn in the transparent queue 3000.
            mat.SetFloat("_Surface", 1f);
            mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            mat.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
            mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.renderQueue = 3000;
            r.sharedMaterial = mat;
            r.shadowCastingMode = ShadowCastingMode.Off;
            ps.Simulate(8f, true, true);   // fill the volume now, so frame 1 isn't empty
            ps.Play();
            return ps;
        }
    }
}
