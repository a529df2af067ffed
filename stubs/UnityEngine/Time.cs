// Stand-in for Unity's Time: the frame clock that the stand-in's frame loop advances.
namespace UnityEngine
{
    /// <summary>Game time, scaled by <see cref="timeScale"/>, and the unscaled clock beside it.</summary>
    public static class Time
    {
        /// <summary>Seconds of the last frame, times the time scale.</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Seconds of the last frame, whatever the time scale.</summary>
        public static float unscaledDeltaTime { get; internal set; }

        /// <summary>Scaled seconds since the start.</summary>
        public static float time { get; internal set; }

        /// <summary>Unscaled seconds since the start.</summary>
        public static float unscaledTime { get; internal set; }

        /// <summary>Unscaled seconds since the start; the stand-in runs on game time, not the wall clock.</summary>
        public static float realtimeSinceStartup => unscaledTime;

        /// <summary>How fast game time runs: 0 stops it, 1 is normal.</summary>
        public static float timeScale { get; set; } = 1f;

        /// <summary>Frames run since the start.</summary>
        public static int frameCount { get; internal set; }
    }
}
