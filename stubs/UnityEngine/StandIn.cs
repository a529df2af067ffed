// The engine stand-in's own host calls (not a Unity API): the program that plays Unity's part
// runs frames, drives the keyboard and mouse, reads the screen and registers the scene builder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    /// <summary>What the host does to the engine: frames, input, the screen, the data folder, scenes and quit.</summary>
    public static class StandIn
    {
        /// <summary>Exceptions the scripts threw; the engine logged them and went on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Builds the scene with the given index; called at the start and by every LoadScene.</summary>
        public static Action<int> SceneBuilder
        {
            get => Engine.SceneBuilder;
            set => Engine.SceneBuilder = value;
        }

        /// <summary>The folder Application.persistentDataPath names.</summary>
        public static string DataFolder
        {
            get => Application.persistentDataPath;
            set => Application.persistentDataPath = value;
        }

        /// <summary>Whether Application.Quit was called.</summary>
        public static bool QuitRequested => Application.QuitRequested;

        /// <summary>The texts of the last frame's Repaint, in drawing order.</summary>
        public static IReadOnlyList<ScreenText> Screen => GUI.Shown;

        /// <summary>Builds scene 0 through the builder.</summary>
        public static void LoadFirstScene() => Engine.BuildScene(0);

        /// <summary>Runs one frame of the given unscaled seconds.</summary>
        public static void Frame(float seconds) => Engine.Frame(seconds);

        /// <summary>A key by its Input System name, as "e", "enter", "digit1" or "upArrow"; null if there is none.</summary>
        public static Key? KeyNamed(string name)
            => Enum.TryParse(name, true, out Key k) && k != Key.None && Enum.IsDefined(typeof(Key), k) && !name.All(char.IsDigit) ? k : (Key?)null;

        public static void KeyDown(Key key) => InputState.SetKey(key, true);

        public static void KeyUp(Key key) => InputState.SetKey(key, false);

        /// <summary>Moves the mouse by pixels, x right and y up, before the next frame.</summary>
        public static void MoveMouse(float dx, float dy) => InputState.MoveMouse(new Vector2(dx, dy));

        /// <summary>Puts the pointer on a point of the screen, from the top left, and holds the left button down.</summary>
        public static void MouseDownAt(Vector2 point)
        {
            InputState.PointAt(point);
            InputState.SetButton(0, true);
        }

        public static void MouseUp() => InputState.SetButton(0, false);

        /// <summary>The last screen's text that contains the words, buttons before other texts; null if none.</summary>
        public static ScreenText FindText(string words)
        {
            var shown = Screen.Where(t => t.Alpha > 0.05f && t.Text.IndexOf(words, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return shown.FirstOrDefault(t => t.IsButton) ?? shown.FirstOrDefault();
        }

        /// <summary>Types characters into the focused text field on the next frame.</summary>
        public static void Type(string text)
        {
            foreach (char c in text) InputState.Type(c);
        }

        /// <summary>Drops every object and the engine's state, for a fresh scene in the same process.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Exceptions.Clear();
            Application.QuitRequested = false;
            Time.timeScale = 1f;
            foreach (Key k in Enum.GetValues(typeof(Key)))
                if (k != Key.None) InputState.SetKey(k, false);
            InputState.SetButton(0, false);
        }
    }
}
