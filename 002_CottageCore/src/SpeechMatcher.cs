using System;
using System.Collections.Generic;

namespace Cottage.Core
{
    /// <summary>
    /// What a line of typed Czech means to the one reading it. Deliberately generous:
    /// "silvest", "slivovice", "drink" all answer the drink question, and a bare "pryc" or
    /// "odejdi" sends the man away. Anything that matches nothing is said nothing — never a
    /// guess dressed up as an answer. Accents are stripped and words are matched by their
    /// start, so "jmeno" matches "jmen".
    /// </summary>
    public static class SpeechMatcher
    {
        /// <summary>
        /// Which visitor-question each line is about — the result names an id, and the game
        /// pairs that id with that visitor's own answer (VisitorDef.AnswerFor), so
        /// no sentence lives here.
        /// </summary>
        private static readonly KeyValuePair<string, string[]>[] Questions = new[]
        {
            new KeyValuePair<string, string[]>("roof", new[] { "strech", "roof", "pokryv", "krytin" }),
            new KeyValuePair<string, string[]>("dog", new[] { "pes", "psa", "psovi", "psem", "pejs", "dog", "brok", "fen" }),
            new KeyValuePair<string, string[]>("drink", new[] { "pil", "pit", "napil", "drink", "drank", "silvest", "slivovic", "pripij" }),
            new KeyValuePair<string, string[]>("where", new[] { "odkud", "kde", "kudy", "where", "from" }),
            new KeyValuePair<string, string[]>("name", new[] { "jmen", "kdo", "who", "name", "predstav" }),
        };

        private static readonly string[] Refuse = { "pryc", "odejd", "zmiz", "vypadni", "neotevr", "tahni", "away", "leave", "begone", "nepustim" };
        private static readonly string[] Gift = { "chleb", "sul", "soli", "bread", "salt" };

        public static string Normalize(string s) {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new System.Text.StringBuilder(s.Length);
            var lower = s.ToLowerInvariant();
            foreach (char ch in lower) {
                char c = ch;
                // Works by position: each accented letter maps to the one at the same index in the
                // plain string, so both strings must keep the same length and order. Lowercasing
                // first covers capitals.
                int i = "áčďéěíňóřšťúůýž".IndexOf(c);
                if (i >= 0) c = "acdeeinorstuuyz"[i];
                // Anything not a letter or digit becomes a space. "Kdo jsi?" becomes "kdo jsi ".
                sb.Append(char.IsLetterOrDigit(c) ? c : ' ');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Counts stems, not words. A stem matching several words scores once, so "pes psa" scores
        /// 2 for dog.
        /// </summary>
        static int Score(string[] words, string[] stems) {
            int score = 0;
            foreach (var stem in stems)
                foreach (var w in words)
                    if (w.StartsWith(stem, StringComparison.Ordinal)) { score++; break; }
            return score;
        }

        /// <summary>
        /// The best reading of a typed line among the question ids offered, or Nothing when no
        /// reading beats zero — never a guess dressed up as understanding.
        /// </summary>
        public static SpeechMatch Match(string typed, ICollection<string> questionIds) {
            var words = Normalize(typed).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var nothing = new SpeechMatch { Kind = SpeechKind.Nothing };
            if (words.Length == 0) return nothing;

            // Only the question ids this visitor's scene is actually asking are scored.
            string best = null;
            int bestScore = 0;
            // The ids this scene does not offer are never scored, and a null collection scores
            // none. On equal scores the earlier entry in Questions keeps the win, because only a
            // strictly higher score replaces it.
            foreach (var q in Questions)
                if (questionIds != null && questionIds.Contains(q.Key)) {
                    int s = Score(words, q.Value);
                    if (s > bestScore) { bestScore = s; best = q.Key; }
                }

            // Scored against every line, whatever questions are on offer.
            int bestGift = Score(words, Gift), bestRefuse = Score(words, Refuse);

            // A question wins its ties, then a gift, then a refusal.
            if (bestScore > 0 && bestScore >= bestGift && bestScore >= bestRefuse)
                return new SpeechMatch { Kind = SpeechKind.Question, QuestionId = best };
            if (bestGift > 0 && bestGift >= bestRefuse)
                return new SpeechMatch { Kind = SpeechKind.Gift };
            if (bestRefuse > 0)
                return new SpeechMatch { Kind = SpeechKind.Refuse };
            return nothing;
        }
    }
}
