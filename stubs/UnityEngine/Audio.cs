// Stand-in for Unity's audio, and for the Steam Audio plug-in's source: plain objects that
// keep the values set on them and play nothing. A source counts as playing from Play until its
// clip's length has passed.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>A sound; the game makes some from samples, and none are shipped.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };

        public bool SetData(float[] data, int offsetSamples) => true;
    }

    /// <summary>Plays a clip, in the world or flat.</summary>
    public class AudioSource : Behaviour
    {
        float startedAt = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float time { get; set; }

        /// <summary>From Play until the clip's length has passed, for ever when looping; never without a clip.</summary>
        public bool isPlaying => clip != null && (loop ? startedAt > float.NegativeInfinity : Time.time - startedAt < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));

        public void Play() => startedAt = Time.time;

        public void Stop() => startedAt = float.NegativeInfinity;
    }

    /// <summary>The listener: the master volume and pause.</summary>
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    /// <summary>The audio system's settings: no spatializer plug-in is loaded here.</summary>
    public static class AudioSettings
    {
        public static string GetSpatializerPluginName() => "";
    }
}

namespace SteamAudio
{
    public enum OcclusionType { Raycast, Volumetric }
    public enum TransmissionType { FrequencyIndependent, FrequencyDependent }
    public enum HRTFInterpolation { Nearest, Bilinear }

    /// <summary>Stand-in for the Steam Audio plug-in's source: the values are kept, nothing is heard.</summary>
    public class SteamAudioSource : UnityEngine.Behaviour
    {
        public bool directBinaural;
        public HRTFInterpolation interpolation;
        public bool distanceAttenuation;
        public bool occlusion;
        public OcclusionType occlusionType;
        public float occlusionRadius;
        public int occlusionSamples;
        public bool transmission;
        public TransmissionType transmissionType;
    }
}
