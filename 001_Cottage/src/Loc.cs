using System.Collections.Generic;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Small hand-rolled localization. Strings pass through <see cref="T"/>; the
    /// English text is both the source of truth and the key. A string with no
    /// translation falls back to the English, so a missed key degrades rather than
    /// showing a bare identifier.
    /// </summary>
    public static class Loc
    {
        public static string Language { get; private set; } = "cs";
        static Dictionary<string, string> table;

        public static string DefaultFor(SystemLanguage system)
        {
            switch (system)
            {
                case SystemLanguage.Czech:
                case SystemLanguage.Slovak: return "cs";
                default: return "en";
            }
        }

        public static void SetLanguage(string lang)
        {
            Language = lang;
            // Dropping the table makes the next T load the new language's file.
            table = null;
        }

        public static string T(string en)
        {
            // English never loads a table, and null or empty comes back unchanged.
            if (string.IsNullOrEmpty(en) || Language == "en") return en;
            if (table == null) Load();
            return table.TryGetValue(en, out var loc) ? loc : en;
        }

        public static string F(string en, params object[] args)
        {
            // Translations must keep the same {0} placeholders as the English.
            return string.Format(T(en), args);
        }

        static void Load()
        {
            table = new Dictionary<string, string>();
            var asset = Resources.Load<TextAsset>("Localization/" + Language);
            // A missing file leaves an empty table, so every string stays in English.
            if (asset == null) return;
            string pendingEn = null;
            foreach (var raw in asset.text.Split('\n'))
            {
                var line = raw.TrimEnd('\r').TrimStart('\uFEFF');
                // A new en line replaces a pending one that got no translation.
                if (line.StartsWith("en: ")) { pendingEn = line.Substring(4); continue; }
                // Lines before any en line are ignored, and a repeated English key keeps the last
                // translation.
                if (pendingEn != null && line.StartsWith(Language + ": "))
                {
                    table[pendingEn] = line.Substring(Language.Length + 2);
                    pendingEn = null;
                }
            }
        }
    }
}
