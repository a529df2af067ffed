using System.Collections.Generic;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Po domě je ticho a v tom tichu se toho říká dost: boty na verandě, zvláštní štěkot
    /// z lesa, někdo se pokouší o okno. Tyhle zvuky nejsou prostředí, jsou to UDÁLOSTI –
    /// lidem, kterým není slyšet, to musí jít číst.
    /// </summary>
    public static class Subtitles
    {
        public struct Line { public string Text; public float Until; public bool Sound; }
        public static readonly List<Line> Lines = new List<Line>();

        /// <summary>Titulek z anglického textu, přeložený.</summary>
        public static void Show(string englishText, float seconds = 4f)
            => Add(Loc.T(englishText), seconds, false);

        /// <summary>Hotový text – nepřekládá se.</summary>
        public static void ShowRaw(string text, float seconds = 4f) => Add(text, seconds, false);

        /// <summary>Zvuk hry, ne řeč. Jen když jsou titulky zvuků zapnuté.</summary>
        public static void Sound(string englishText, float seconds = 4f)
        {
            // Sound captions are skipped entirely when captions are off. Show and ShowRaw always
            // display.
            if (GameSettings.Captions == CaptionMode.Off) return;
            Add(Loc.T(englishText), seconds, true);
        }

        /// <summary>
        /// Slovní směr od kamery k bodu – "ahead", "behind you", "on your left/right".
        /// </summary>
        public static string Where(Vector3 worldPos)
        {
            var cam = Camera.main;
            if (cam == null) return "nearby";
            Vector3 to = worldPos - cam.transform.position;
            // Height is flattened out, so looking up or down does not change the answer.
            Vector3 f = cam.transform.forward; f.y = 0f;
            Vector3 t = to; t.y = 0f;
            // Within about 0.7 units horizontally there is no meaningful direction.
            if (t.sqrMagnitude < 0.5f) return "right here";

            // A positive angle about up is clockwise seen from above, which is the player's right.
            // Within 40° is ahead and beyond 140° is behind.
            float a = Vector3.SignedAngle(f, t, Vector3.up);
            string s = Mathf.Abs(a) < 40f ? "ahead" :
                       Mathf.Abs(a) > 140f ? "behind you" :
                       (a > 0f ? "on your right" : "on your left");
            if (t.magnitude > 60f) s += ", far away";
            return s;
        }

        public static void Directional(string englishText, Vector3 worldPos, float seconds = 4f)
            => Sound(englishText, seconds);

        /// <summary>Přímá řeč někoho venku, nepřekládá se.</summary>
        public static void Said(string text, Vector3 worldPos, float seconds = 5f) => Add(text, seconds, false);

        private static void Add(string text, float seconds, bool sound)
        {
            Lines.Add(new Line { Text = text, Until = Time.time + seconds, Sound = sound });
            // At most four lines are kept, and the oldest is dropped first.
            if (Lines.Count > 4) Lines.RemoveAt(0);
        }

        public static void Prune()
        {
            // Iterating backwards, so a removal does not skip the next entry.
            for (int i = Lines.Count - 1; i >= 0; i--)
                if (Lines[i].Until < Time.time) Lines.RemoveAt(i);
        }
        public static void Clear() => Lines.Clear();
    }
}
