using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Cottage.Example
{
    /// <summary>
    /// Unity's part: builds the scene, runs frames of 1/30 s of game time, carries out the
    /// commands a player's input comes as, and reports every text as it appears on the screen.
    /// </summary>
    public sealed class Host
    {
        public const float Step = 1f / 30f;
        HashSet<string> shown = new HashSet<string>();

        /// <summary>A text that has just appeared, with the game time it appeared at.</summary>
        public event Action<float, string> Appeared;

        /// <summary>Builds the scene, with saved data in the given folder, and runs its first frame.</summary>
        public Host(string dataFolder)
        {
            StandIn.DataFolder = dataFolder;
            StandIn.SceneBuilder = Scene.Build;
            StandIn.LoadFirstScene();
        }

        /// <summary>Carries out one command line; false when it could not be done. Blank lines and # comments do nothing.</summary>
        public bool Run(string line)
        {
            int hash = line.IndexOf('#');
            var words = (hash >= 0 ? line.Substring(0, hash) : line).Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string rest = words.Length > 1 ? words[1].Trim() : "";
            var parts = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            switch (words[0].ToLowerInvariant())
            {
                case "wait":
                    if (!Number(rest, out float seconds)) return false;
                    Wait(seconds);
                    return true;
                case "press":
                case "hold":
                {
                    var key = parts.Length > 0 ? StandIn.KeyNamed(parts[0]) : null;
                    float held = 0f;
                    bool hold = words[0].ToLowerInvariant() == "hold";
                    if (key == null || (hold && (parts.Length < 2 || !Number(parts[1], out held)))) return false;
                    StandIn.KeyDown(key.Value);
                    if (hold) Wait(held); else Frame();
                    StandIn.KeyUp(key.Value);
                    Frame();
                    return true;
                }
                case "type":
                    StandIn.Type(rest);
                    Frame();
                    return true;
                case "mouse":
                    if (parts.Length < 2 || !Number(parts[0], out float dx) || !Number(parts[1], out float dy)) return false;
                    StandIn.MoveMouse(dx, dy);
                    Frame();
                    return true;
                case "click":
                {
                    var target = StandIn.FindText(rest);
                    if (target == null) return false;
                    StandIn.MouseDownAt(target.Rect.center);
                    Frame();
                    StandIn.MouseUp();
                    Frame();
                    return true;
                }
                case "goto":
                    if (!Scene.StandBefore(rest)) return false;
                    Frame();
                    return true;
                case "screen":
                    foreach (var t in Visible()) Appeared?.Invoke(Time.unscaledTime, t);
                    return true;
                default:
                    return false;
            }
        }

        static bool Number(string s, out float value) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>Runs frames for that many seconds of game time, or until the game quits.</summary>
        public void Wait(float seconds)
        {
            for (float t = 0f; t < seconds - 1e-4f && !StandIn.QuitRequested; t += Step) Frame();
        }

        /// <summary>One frame, then the texts that were not on the screen the frame before.</summary>
        public void Frame()
        {
            StandIn.Frame(Step);
            var now = Visible().ToList();
            foreach (var t in now)
                if (!shown.Contains(t)) Appeared?.Invoke(Time.unscaledTime, t);
            shown = new HashSet<string>(now);
        }

        /// <summary>The screen's texts that can be seen, one line each, buttons in brackets.</summary>
        public static IEnumerable<string> Visible()
            => StandIn.Screen.Where(t => t.Alpha > 0.05f).Select(t => t.ToString().Replace("\r", "").Replace("\n", " / ")).Distinct();
    }
}
