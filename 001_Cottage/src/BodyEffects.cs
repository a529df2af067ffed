/*
 * Each frame, a fear level is derived from the night's state and eased toward it, and fear, cold
 * and mental strain then drive a global URP volume, a jitter of the head and puffs of breath.
 * Start builds the volume profile and the breath emitter in code; Update reads NightRunner,
 * GameFlow and GameSettings. Fear and the spike are static, so other scripts can read the fear or
 * push a sudden jolt with Spike. Start resets both statics, so each scene begins calm.
 */
using Cottage.Core;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Cottage
{
    // The fear as the body feels it: a post-processing volume that closes in as fear and strain rise,
    // a faint breath in the cold, and a slight shake of the camera when shivering or afraid.
    public sealed class BodyEffects : MonoBehaviour
    {
        public Transform Head;

        /// <summary>
        /// Eased toward the frame's target in Update: it rises at 0.2 per second and falls at 0.05
        /// per second, so it climbs faster than it calms.
        /// </summary>
        public static float Fear { get; private set; }
        static float spike;
        /// <summary>
        /// Keeps the larger of the pending spike and the new amount: Spike(0.5) while the spike is
        /// 0.3 leaves 0.5. Update decays it at 0.08 per second, so 0.5 holds the fear target up for
        /// about six seconds.
        /// </summary>
        public static void Spike(float amount) => spike = Mathf.Max(spike, amount);

        Volume volume;
        Vignette vignette;
        ColorAdjustments color;
        FilmGrain grain;
        ParticleSystem breathFx;
        /// <summary>
        /// Only x and z of this are used; the height comes from the controller's eye height every
        /// frame.
        /// </summary>
        Vector3 headBase;
        /// <summary>
        /// Time.time after which the next puff of breath may be emitted.
        /// </summary>
        float nextBreath;

        void Start()
        {
            // Statics outlive the scene, so a leftover fear or spike from a previous run is
            // cleared here.
            Fear = 0;
            spike = 0;
            if (Head != null)
            {
                // Recorded before any shake offsets the head.
                headBase = Head.localPosition;
            }

            var go = new GameObject("BodyFX_Volume");
            go.transform.SetParent(transform, false);
            volume = go.AddComponent<Volume>();
            volume.isGlobal = true;
            volume.priority = 10;
            // The profile is made at runtime, not loaded as an asset; these overrides are only
            // starting values, because Update rewrites them every frame.
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            vignette = profile.Add<Vignette>(true);
            vignette.intensity.Override(0.30f);
            vignette.smoothness.Override(0.8f);
            vignette.color.Override(new Color(0.02f, 0.03f, 0.06f));
            // The colour follows the cold and the panic: both wash it out.
            color = profile.Add<ColorAdjustments>(true);
            color.saturation.Override(-20f);
            color.colorFilter.Override(Color.white);
            color.postExposure.Override(0f);
            grain = profile.Add<FilmGrain>(true);
            grain.intensity.Override(0.15f);
            volume.sharedProfile = profile;

            // A little breath in the frost: small particles in front of the face.
            breathFx = CreateVapour(Head != null ? Head : transform, new Vector3(0, -0.12f, 0.25f));
        }

        // A cloud of breath – small soft particles in front of the face.
        public static ParticleSystem CreateVapour(Transform parent, Vector3 localPos)
        {
            var go = new GameObject("BreathVapour");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            var ps = go.AddComponent<ParticleSystem>();
            // With looping off, play on awake off and a zero emission rate, the system emits
            // nothing by itself; puffs appear only through the Emit call in Update.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = false;
            main.playOnAwake = false;
            main.startLifetime = 1.6f;
            main.startSpeed = 0.35f;
            main.startSize = 0.14f;
            main.startColor = new Color(0.9f, 0.93f, 1f, 0.35f);
            // World space keeps each puff where it was breathed out while the head moves on.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 60;
            var emission = ps.emission;
            emission.rateOverTime = 0;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 12f;
            shape.radius = 0.02f;
            var size = ps.sizeOverLifetime;
            size.enabled = true;
            // Each particle grows linearly from 0.4 to 1.6 times its start size over its life.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.4f, 1f, 1.6f));
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0.18f, 0f), new GradientAlphaKey(0f, 1f) });
            col.color = g;
            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.sharedMaterial = VapourMaterial();
            return ps;
        }

        static Material vapourMat;
        /// <summary>
        /// Built once and shared by every vapour emitter through the static field.
        /// </summary>
        static Material VapourMaterial()
        {
            if (vapourMat != null)
            {
                return vapourMat;
            }
            var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float dx = (x + 0.5f) / 64f * 2f - 1f, dy = (y + 0.5f) / 64f * 2f - 1f;
                    // A soft round dot: alpha falls off as the square of one minus the distance
                    // from the centre, so a pixel halfway to the edge gets 0.25 before the Perlin
                    // noise scales it by 0.7 to 1.
                    float a = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    float n = Mathf.PerlinNoise(x * 0.15f, y * 0.15f);
                    tex.SetPixel(x, y, new Color(1, 1, 1, a * a * (0.7f + 0.3f * n)));
                }
            }
            tex.Apply();
            vapourMat = new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit") ?? Shader.Find("Sprites/Default"));
            vapourMat.SetTexture("_BaseMap", tex);
            vapourMat.mainTexture = tex;
            vapourMat.SetColor("_BaseColor", new Color(1, 1, 1, 0.35f));
            // These shader properties switch the material to alpha-blended transparency without
            // writing depth, so overlapping puffs blend softly.
            vapourMat.SetFloat("_Surface", 1);
            vapourMat.SetFloat("_Blend", 0);
            vapourMat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            vapourMat.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
            vapourMat.SetFloat("_ZWrite", 0);
            vapourMat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            vapourMat.SetOverrideTag("RenderType", "Transparent");
            vapourMat.renderQueue = 3000;
            return vapourMat;
        }

        void Update()
        {
            var runner = NightRunner.Instance;
            var s = runner != null ? runner.State : null;
            bool outside = GameFlow.Instance != null && GameFlow.Instance.PlayerOutside;

            // The calm baseline, kept when the runner is missing or stopped or the night is over.
            float target = 0.08f;
            if (s != null && runner.Running && !s.Over)
            {
                if (s.Current != null)
                {
                    // Knocking gives 0.4, Approaching gives 0.6, and any other encounter phase
                    // gives 0.75.
                    target = s.Current.Phase == EncounterPhase.Knocking ? 0.4f :
                             s.Current.Phase == EncounterPhase.Approaching ? 0.6f : 0.75f;
                }
                if (s.ActiveCall != null)
                {
                    target = Mathf.Max(target, 0.55f);
                }
                if (!s.Light.AnyLight && !s.Heat.Burning)
                {
                    // Darkness with no fire adds to whatever else is happening: a knock in the
                    // dark gives 0.55.
                    target += 0.15f;
                }
            }
            target = Mathf.Max(target, spike);
            spike = Mathf.MoveTowards(spike, 0, Time.deltaTime * 0.08f);
            // The target is capped at 1. With a target of 0.6 and fear at 0, the rise takes three
            // seconds; falling back from 0.6 to 0.08 takes about ten.
            Fear = Mathf.MoveTowards(Fear, Mathf.Clamp01(target), Time.deltaTime * (target > Fear ? 0.2f : 0.05f));

            // Cold: from the body's warmth; outside it is never less than 0.35.
            float cold = s != null ? 1f - s.Heat.BodyWarmth : 0f;
            if (outside)
            {
                cold = Mathf.Max(cold, 0.35f);
            }
            float shiver = s != null ? s.Heat.Shiver : 0f;

            if (vignette != null)
            {
                // The reduced-vignette setting scales the fear, cold and panic part to 30% and the
                // base of 0.28 to 60%. Without it, fear 0.5 and cold 0.4 give 0.28 + 0.15 + 0.1 =
                // 0.53.
                float accessScale = GameSettings.ReduceVignette ? 0.3f : 1f;
                vignette.intensity.value = (0.28f * (GameSettings.ReduceVignette ? 0.6f : 1f))
                                           + (0.30f * Fear + 0.25f * cold) * accessScale;
                // Brightness (Settings): a preference, added to whatever the light has done.
                color.postExposure.value = 0.20f + GameSettings.Brightness * 1.2f;
                // Morning: the grey dawn is brighter, and the cold weighs less.
                if (GameFlow.Instance != null && GameFlow.Instance.State == FlowState.Morning)
                {
                    color.postExposure.value += 0.7f;
                    // The reduced cold also feeds the breath check further down.
                    cold *= 0.4f;
                }
                // The vignette tint moves from near-black blue toward a pale frost blue, at most
                // 60% of the way when cold is 1.
                vignette.color.value = Color.Lerp(new Color(0.02f, 0.03f, 0.06f), new Color(0.55f, 0.65f, 0.8f), cold * 0.6f);

                // Panic: not the chill of the frost, but the mind overloading:
                // the colours wash out and grey, the grain sharpens and the vignette closes.
                float panic = s != null ? Mathf.Clamp01((s.Sanity.Strain - 0.3f) / 0.7f) : 0f;
                // With cold 0.5 and panic 0.5 this is -10 - 22.5 - 20 = -52.5.
                color.saturation.value = -10f - 45f * cold - 40f * panic;
                color.colorFilter.value = Color.Lerp(Color.white, new Color(0.8f, 0.88f, 1f), cold);
                grain.intensity.value = 0.18f + 0.35f * Fear + 0.30f * panic;
                vignette.intensity.value += 0.2f * panic * accessScale;
            }

            // Shake: from shivering and from fear.
            if (Head != null)
            {
                // Full shivering moves the head by up to about 0.006 units and full fear by 0.002;
                // the reduced-shake setting cuts both to 20%.
                float amp = (0.006f * shiver + 0.002f * Fear) * (GameSettings.ReduceShake ? 0.2f : 1f);
                // Perlin noise minus 0.5 is centred on zero, so the head wobbles both ways around
                // its rest position.
                float nx = (Mathf.PerlinNoise(Time.time * 18f, 0.1f) - 0.5f) * amp;
                float ny = (Mathf.PerlinNoise(0.7f, Time.time * 18f) - 0.5f) * amp;
                Head.localPosition = new Vector3(headBase.x, FirstPersonController.EyeHeight, headBase.z) + new Vector3(nx, ny, 0f);
            }

            // The breath shows outside (or in a cold house) every few seconds.
            if (breathFx != null && (cold > 0.25f || outside) && Time.time > nextBreath)
            {
                // A puff every 3.6 seconds, with 6 to 16 particles depending on the cold: cold 0.5
                // gives 11.
                nextBreath = Time.time + 3.6f;
                breathFx.Emit(Mathf.RoundToInt(6 + 10 * cold));
            }
        }
    }
}
