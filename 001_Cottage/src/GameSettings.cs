using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// The player's settings, in one place so the start screen and the pause menu show the SAME numbers.
    ///
    /// PlayerPrefs survives restarts; the keys are prefixed so nothing else can collide.
    /// Loaded once, the fields are plain static. <see cref="Apply"/> pushes current values into the engine.
    /// </summary>
    public static class GameSettings
    {
        /// <summary>
        /// Changing the prefix orphans every value players have already saved.
        /// </summary>
        const string P = "cottage.";

        static bool loaded;

        public static float MasterVolume = 1f;
        public static bool Binaural = true;
        public static float MouseSensitivity = 1f;
        public static float GamepadSensitivity = 1f;
        public static bool InvertY;
        public static float Fov = 70f;
        public static float Brightness;
        public static bool ReduceShake;
        public static bool ReduceVignette;
        public static CaptionMode Captions = CaptionMode.Off;
        public static int CaptionSize = 20;
        public static bool CalmWinter;

        public static bool Fullscreen = true;
        public static int ResolutionIndex = -1;   // -1 = no resolution picked yet
        public static int Quality = -1;           // -1 = whatever the project ships
        public static bool VSync = true;

        public static void Load()
        {
            // Only the first call reads PlayerPrefs, so later calls cannot overwrite values the
            // menus changed in memory.
            if (loaded) return;
            loaded = true;

            MasterVolume = PlayerPrefs.GetFloat(P + "volume", 1f);
            Binaural = PlayerPrefs.GetInt(P + "binaural", 1) == 1;
            MouseSensitivity = PlayerPrefs.GetFloat(P + "mouse", 1f);
            GamepadSensitivity = PlayerPrefs.GetFloat(P + "pad", 1f);
            InvertY = PlayerPrefs.GetInt(P + "invertY", 0) == 1;
            Fov = PlayerPrefs.GetFloat(P + "fov", 70f);
            Brightness = PlayerPrefs.GetFloat(P + "brightness", 0f);
            ReduceShake = PlayerPrefs.GetInt(P + "reduceShake", 0) == 1;
            ReduceVignette = PlayerPrefs.GetInt(P + "reduceVignette", 0) == 1;
            // The stored int is cast as it is, so an unknown number stays an unnamed CaptionMode.
            Captions = (CaptionMode)PlayerPrefs.GetInt(P + "captions", 0);
            if (Captions == CaptionMode.Directional) Captions = CaptionMode.Off;   // option removed
            CaptionSize = PlayerPrefs.GetInt(P + "captionSize", 20);
            CalmWinter = PlayerPrefs.GetInt(P + "calmWinter", 0) == 1;

            // Before the first Save, this follows the current window mode.
            Fullscreen = PlayerPrefs.GetInt(P + "fullscreen", Screen.fullScreen ? 1 : 0) == 1;
            ResolutionIndex = PlayerPrefs.GetInt(P + "resolution", -1);
            // Before the first Save, this follows the quality level already active.
            Quality = PlayerPrefs.GetInt(P + "quality", QualitySettings.GetQualityLevel());
            VSync = PlayerPrefs.GetInt(P + "vsync", 1) == 1;

            // The saved language if there is one, otherwise the default for the machine's language.
            string lang = PlayerPrefs.GetString(P + "language", "");
            Loc.SetLanguage(lang == "cs" || lang == "en"
                ? lang
                : Loc.DefaultFor(Application.systemLanguage));

            // Loading applies audio, vsync and quality, but never changes resolution or window
            // mode.
            Apply(display: false);
        }

        public static void Save()
        {
            PlayerPrefs.SetFloat(P + "volume", MasterVolume);
            PlayerPrefs.SetInt(P + "binaural", Binaural ? 1 : 0);
            PlayerPrefs.SetFloat(P + "mouse", MouseSensitivity);
            PlayerPrefs.SetFloat(P + "pad", GamepadSensitivity);
            PlayerPrefs.SetInt(P + "invertY", InvertY ? 1 : 0);
            PlayerPrefs.SetFloat(P + "fov", Fov);
            PlayerPrefs.SetFloat(P + "brightness", Brightness);
            PlayerPrefs.SetInt(P + "reduceShake", ReduceShake ? 1 : 0);
            PlayerPrefs.SetInt(P + "reduceVignette", ReduceVignette ? 1 : 0);
            PlayerPrefs.SetInt(P + "captions", (int)Captions);
            PlayerPrefs.SetInt(P + "captionSize", CaptionSize);
            PlayerPrefs.SetInt(P + "calmWinter", CalmWinter ? 1 : 0);
            PlayerPrefs.SetInt(P + "fullscreen", Fullscreen ? 1 : 0);
            PlayerPrefs.SetInt(P + "resolution", ResolutionIndex);
            PlayerPrefs.SetInt(P + "quality", Quality);
            PlayerPrefs.SetInt(P + "vsync", VSync ? 1 : 0);
            PlayerPrefs.SetString(P + "language", Loc.Language);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Push the current values into the engine, so a loaded value actually takes effect instead of only
        /// being displayed. Display modes are only touched in a running player build, not in the Editor or
        /// in batch mode.
        /// </summary>
        public static void Apply(bool display = false)
        {
            // The saved volume is not clamped, only the value given to the engine.
            AudioListener.volume = Mathf.Clamp01(MasterVolume);
            Sfx.Binaural = Binaural;
            QualitySettings.vSyncCount = VSync ? 1 : 0;

            // An index outside the quality list is ignored. Setting the level that is already
            // active is skipped, because applyExpensiveChanges makes it costly.
            if (Quality >= 0 && Quality < QualitySettings.names.Length
                && Quality != QualitySettings.GetQualityLevel())
                QualitySettings.SetQualityLevel(Quality, applyExpensiveChanges: true);

            if (!display || Application.isEditor || Application.isBatchMode) return;

            Resolution[] all = Screen.resolutions;
            // The index points into Screen.resolutions as the platform lists them now. If that
            // list changes, it can land on a different size, or fall through to setting the mode
            // alone.
            if (ResolutionIndex >= 0 && ResolutionIndex < all.Length)
            {
                Resolution r = all[ResolutionIndex];
                // Fullscreen means borderless fullscreen window.
                Screen.SetResolution(r.width, r.height, Fullscreen
                    ? FullScreenMode.FullScreenWindow
                    : FullScreenMode.Windowed);
            }
            else Screen.fullScreenMode = Fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        /// <summary>The resolution picker's label for the value in use right now.</summary>
        public static string CurrentResolutionLabel()
        {
            Resolution[] all = Screen.resolutions;
            // With no valid pick, the label shows the window's actual size.
            return ResolutionIndex >= 0 && ResolutionIndex < all.Length
                ? $"{all[ResolutionIndex].width} × {all[ResolutionIndex].height}"
                : $"{Screen.width} × {Screen.height}";
        }
    }
}
