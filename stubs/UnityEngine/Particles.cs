// Stand-in for Unity's particle systems: plain objects with the modules the game sets; no
// particle is simulated or drawn.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere, Hemisphere, Cone, Box }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    /// <summary>A curve of values over a particle's life; kept as given.</summary>
    public sealed class AnimationCurve
    {
        public float startTime, startValue, endTime, endValue;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve { startTime = timeStart, startValue = valueStart, endTime = timeEnd, endValue = valueEnd };
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>Colour over time, by keys; kept as given.</summary>
    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    /// <summary>Draws a particle system; nothing is drawn here.</summary>
    public class ParticleSystemRenderer : Renderer { }

    /// <summary>A particle system: its settings are kept; nothing is emitted or drawn.</summary>
    public class ParticleSystem : Component
    {
        /// <summary>A number, a random range or a curve.</summary>
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public AnimationCurve curve;

            public MinMaxCurve(float constant) : this(constant, constant) { }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
                curve = null;
            }

            /// <summary>
            /// Unlike Unity, which keeps the multiplier apart and marks the curve mode, this stub
            /// copies the multiplier into constantMin and constantMax and has no mode at all.
            /// </summary>
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this(multiplier, multiplier) => this.curve = curve;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A colour or a gradient.</summary>
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient { color = c };
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient { gradient = g, color = Color.white };
        }

        /// <summary>
        /// Modules are classes here and structs in Unity; in both, a write through a module reaches
        /// the system, since Unity's struct forwards to its system.
        /// </summary>
        public sealed class MainModule
        {
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public bool loop = true, playOnAwake = true;
            public ParticleSystemSimulationSpace simulationSpace;
        }

        public sealed class EmissionModule
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f;
        }

        public sealed class ShapeModule
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float angle = 25f, radius = 1f;
            public Vector3 scale = Vector3.one;
        }

        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve x, y, z;
        }

        public sealed class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        public sealed class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        public sealed class NoiseModule
        {
            public bool enabled;
            public MinMaxCurve strength = 1f;
            public float frequency = 0.5f;
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public NoiseModule noise { get; } = new NoiseModule();

        /// <summary>
        /// Play, Stop, Emit and Simulate ignore every argument, including withChildren, so child
        /// systems are never started or stopped as they would be in Unity.
        /// </summary>
        public void Play(bool withChildren = true) { }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { }

        public void Emit(int count) { }

        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { }
    }
}
