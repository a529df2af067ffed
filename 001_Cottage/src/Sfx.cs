using UnityEngine;
using Cottage.Core;
using System.Collections.Generic;

namespace Cottage
{
    /// <summary>
    /// One place for every one-shot sound. Sources are spawned where the action happens so
    /// positional sounds come from the right place in the cottage.
    /// </summary>
    public static class Sfx
    {
        /// <summary>
        /// Misses are cached as null too, so a missing clip is loaded and warned about only once.
        /// </summary>
        private static readonly Dictionary<string, AudioClip> cache = new Dictionary<string, AudioClip>();

        /// <summary>HRTF on positional sources.</summary>
        public static bool Binaural = true;

        public static AudioClip Clip(string name)
        {
            if (!cache.TryGetValue(name, out var c))
            {
                c = Resources.Load<AudioClip>("Audio/" + name);
                cache[name] = c;
                if (c == null) Debug.LogWarning("[Cottage] Missing sound " + name);
            }
            return c;
        }

        /// <summary>
        /// Example: Variant("knock", 3) gives knock0 to knock2, because the integer Random.Range
        /// excludes its upper bound.
        /// </summary>
        public static string Variant(string prefix, int count) => prefix + Random.Range(0, count);

        // The first name that has a clip, otherwise the last one.
        public static string Pick(params string[] names)
        {
            foreach (string n in names)
            {
                if (!cache.TryGetValue(n, out var c)) { c = Resources.Load<AudioClip>("Audio/" + n); cache[n] = c; }
                if (c != null) return n;
            }
            // names must hold at least one entry.
            return names[names.Length - 1];
        }

        /// <summary>2D one-shot (UI). Returns the source so callers can stop it.</summary>
        public static AudioSource Play2D(string name, float volume = 1f, float pitch = 1f)
            => Play(name, Vector3.zero, volume, pitch, 0f, 30f, 0f);

        public static AudioSource PlayAt(string name, Vector3 pos, float volume = 1f, float pitch = 1f,
            float maxDistance = 40f, float muffleHz = 0f)
            => Play(name, pos, volume, pitch, 1f, maxDistance, muffleHz);

        private static AudioSource Play(string name, Vector3 pos, float volume, float pitch, float spatial,
            float maxDistance, float muffleHz)
        {
            var clip = Clip(name);
            // A missing clip plays nothing and returns null, so callers must check before stopping
            // it.
            if (clip == null) return null;
            var go = new GameObject("Sfx_" + name);
            go.transform.position = pos;
            var src = go.AddComponent<AudioSource>();
            Configure(src, clip, volume, spatial, maxDistance);
            src.pitch = pitch;
            if (muffleHz > 0f)
            {
                var lp = go.AddComponent<AudioLowPassFilter>();
                // Binaural sources get a cutoff 2.5x higher.
                lp.cutoffFrequency = src.spatialize ? muffleHz * 2.5f : muffleHz;
            }
            src.Play();
            // Lives for the clip length stretched by pitch plus 0.3 s: 2 s at pitch 0.5 lasts 4.3
            // s. Pitch is clamped at 0.1 here.
            Object.Destroy(go, clip.length / Mathf.Max(0.1f, pitch) + 0.3f);
            return src;
        }

        /// <summary>A source that loops until destroyed.</summary>
        public static AudioSource Loop(string name, Transform parent, Vector3 localPos, float volume, float spatial,
            float maxDistance = 20f)
        {
            var clip = Clip(name);
            // Even without a clip a silent source is created and returned, so the caller always
            // gets something to destroy.
            var go = new GameObject("Loop_" + name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            var src = go.AddComponent<AudioSource>();
            Configure(src, clip, volume, spatial, maxDistance);
            src.loop = true;
            if (clip != null)
            {
                src.Play();
                // Random phase so loops don't pulse in sync.
                src.time = Random.Range(0f, clip.length * 0.8f);
            }
            return src;
        }

        private static AudioSource Configure(AudioSource s, AudioClip clip, float volume, float spatial, float maxDistance)
        {
            s.clip = clip;
            s.volume = volume;
            s.spatialBlend = spatial;
            // Linear falloff from 1 m to maxDistance, with Doppler off.
            s.rolloffMode = AudioRolloffMode.Linear;
            s.minDistance = 1f;
            s.maxDistance = maxDistance;
            s.dopplerLevel = 0f;
            s.playOnAwake = false;

            // Real HRTF for anything that sits in the world around the player. Flat UI and stereo
            // beds stay dry.
            if (Binaural && spatial >= 0.99f && !string.IsNullOrEmpty(AudioSettings.GetSpatializerPluginName()))
            {
                s.spatialize = true;
                var a = s.gameObject.AddComponent<SteamAudio.SteamAudioSource>();
                a.directBinaural = true;
                a.interpolation = SteamAudio.HRTFInterpolation.Bilinear; // smooth azimuth transitions
                a.distanceAttenuation = false; // the AudioSource rolloff already does the falloff
                // Walls occlude the sound and let part of it through.
                a.occlusion = true;
                a.occlusionType = SteamAudio.OcclusionType.Volumetric;
                a.occlusionRadius = 0.3f;
                a.occlusionSamples = 8;
                a.transmission = true;
                a.transmissionType = SteamAudio.TransmissionType.FrequencyDependent;
            }
            return s;
        }
    }
}
