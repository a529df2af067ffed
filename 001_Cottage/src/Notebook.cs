/*
 * Shows grandmother's notebook as an immediate-mode GUI overlay. The whole page list is rebuilt on
 * every call from live state: a task page derived from the night goal, the night rules, the
 * cleanup items and the config's extra duties, then fixed rule pages, collected foreign letters,
 * folklore pages unlocked by night number, what the house has learned about Vašek, and the
 * stranger's page once found. Update toggles the book and moves the page index; OnGUI clamps that
 * index against a freshly built list and lays out the chosen page, shrinking the font until the
 * lines fit and striking through finished tasks.
 */
using System.Collections.Generic;
using Cottage.Core.Scenarios;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Grandmother's notebook. Tab toggles it.
    /// </summary>
    public sealed class Notebook : MonoBehaviour
    {
        public static Notebook Instance { get; private set; }
        public bool IsOpen { get; private set; }

        /// <summary>Adds the stranger's own two-line page once it has been found.</summary>
        public bool StrangerPageFound { get; set; }

        /// <summary>
        /// One notebook page. Lines and Done are parallel arrays, so the line at index i is struck
        /// through when Done[i] is true.
        /// </summary>
        private struct Page
        {
            public string Title;
            public string[] Lines;
            public bool Foreign; // written in a foreign hand
            public bool[] Done;  // per-line done mark
        }

        /// <summary>
        /// Foreign letters added to the notebook as the nights go on;
        /// the pages are rebuilt every time, so they appear without a new page being set up.
        /// </summary>
        public static readonly List<string> Letters = new List<string>();

        /// <summary>
        /// Ignores duplicates, so the same letter text adds a page only once however many times it
        /// is delivered.
        /// </summary>
        public static void AddLetter(string text)
        {
            if (!Letters.Contains(text)) Letters.Add(text);
        }

        /// <summary>Today's «to do», building itself from what this night actually demands.</summary>
        private static Page TaskPage(int night)
        {
            // The lines and done lists are filled in step with each other; every branch below adds
            // to both, keeping the indices matched.
            var lines = new List<string>();
            var done = new List<bool>();
            var goal = NightGoal.Instance;
            if (goal != null && goal.Text != null)
            {
                lines.Add(Loc.T(goal.Text));
                done.Add(goal.Done);
            }
            var rules = NightRules.Instance;
            if (rules != null && rules.NotebookLine != null)
            {
                lines.Add(rules.NotebookLine);
                done.Add(rules.KeptSoFar);
            }
            var tasks = new List<CleanupItem>(CleanupItem.All);
            // Orders tasks by the night that introduces them, then by index, so earlier nights'
            // chores stay at the top in a stable order.
            tasks.Sort((a, b) => a.TaskNight != b.TaskNight ? a.TaskNight.CompareTo(b.TaskNight) : a.Index.CompareTo(b.Index));
            foreach (var item in tasks)
            {
                // Skips items belonging to later nights, unless they have been scattered, which
                // lists them early.
                if (item.TaskNight > night && !item.Scattered) continue;
                var line = Loc.T(string.IsNullOrEmpty(item.TaskText) ? item.PromptText : item.TaskText);
                // The hint is added only while a scattered item is still outstanding; once packed
                // again the plain line shows, struck through.
                if (item.Scattered && !item.Done) line += " " + Loc.T("(thrown out of the crate – somewhere in the house)");
                lines.Add(line);
                done.Add(item.Done);
            }
            var run = NightRunner.Instance;
            var cfg = run != null && run.State != null ? run.State.Config : null;
            if (cfg != null)
            {
                if (cfg.Mirrors)
                {
                    bool all = true;
                    // All starts true, so with no MirrorCloth in the scene the mirror line counts
                    // as done.
                    foreach (var m in Object.FindObjectsByType<MirrorCloth>(FindObjectsSortMode.None))
                        if (!m.Covered) all = false;
                    lines.Add(Loc.T("Keep the mirrors covered"));
                    done.Add(all);
                }
                if (cfg.ClockHalts)
                {
                    lines.Add(Loc.T("Wind the clock when it stops"));
                    // Counts as done only while the pendulum is running, so the line loses its
                    // strike-through whenever the clock stops again.
                    done.Add(run.State.Clock.PendulumRunning);
                }
                var spirit = Object.FindFirstObjectByType<HouseSpirit>();
                if (cfg.HouseSpirit && spirit != null)
                {
                    lines.Add(Loc.T("A saucer of milk for the hospodáříček"));
                    done.Add(spirit.Fed);
                }
                var pan = FumigationPan.Instance;
                if (cfg.Fumigation && pan != null)
                {
                    lines.Add(Loc.T("Smoke every room before eleven"));
                    done.Add(pan.Done);
                }
                var bed = Object.FindFirstObjectByType<GrandmaBed>();
                if (cfg.GrandmaBed && bed != null)
                {
                    lines.Add(Loc.T("Smooth her bed upstairs"));
                    // The task is smoothing the bed, so its done mark is the inverse of Rumpled.
                    done.Add(!bed.Rumpled);
                }
            }
            // The title is formatted with the night number, e.g. night 3 gives «To do – night 3»
            // after translation.
            return new Page { Title = Loc.F("To do – night {0}", night), Lines = lines.ToArray(), Done = done.ToArray() };
        }

        /// <summary>
        /// Index into the list built by Pages(); Update bounds it within the list, and OnGUI clamps
        /// it again because the list can grow or shrink between frames.
        /// </summary>
        private int page;
        private Font hand, foreign;
        private GUIStyle body, title, small, btn;
        private Texture2D paper;

        private void Awake()
        {
            Instance = this;
            // Caveat is the normal hand and Kalam the foreign hand; OnGUI picks between them per
            // page through the Foreign flag.
            hand = Resources.Load<Font>("Fonts/Caveat");
            foreign = Resources.Load<Font>("Fonts/Kalam");
        }

        /// <summary>
        /// Rebuilt on each call rather than cached, so new letters, unlocked lore and changed task
        /// states appear without any refresh step. Without a running night it treats the night as
        /// 1.
        /// </summary>
        private List<Page> Pages()
        {
            var run = NightRunner.Instance;
            int night = run != null && run.State != null ? run.State.Config.Night : 1;
            // The task page is always first, so index 0 is the current to-do list.
            var list = new List<Page> { TaskPage(night) };
            list.Add(new Page
            {
                Title = "Grandmother",
                Lines = new[]
                {
                    "When the bell rings, be under a roof.",
                    "Whoever calls from the forest, do not answer.",
                    "Whoever won't give a name, don't ask in. Never say 'come in'.",
                    "The living knock however the hand falls.",
                    "The glass shows who breathes.",
                    "Bread and salt on the threshold.",
                }
            });
            list.Add(new Page
            {
                Title = "",
                Lines = new[]
                {
                    "Salt across the threshold. The wind takes it.",
                    "Shine a light under the door. Whoever doesn't shift his feet isn't cold.",
                    "Draw the curtains. Light carries.",
                    "If it leans on the door, lean back.",
                }
            });
            list.Add(new Page
            {
                Title = "",
                Lines = new[]
                {
                    "Before the clock strikes eleven, smoke every room.",
                    "Keep the mirrors covered.",
                    "Don't let the clock stand still.",
                    "Nobody lies in my bed.",
                    "K+M+B over the door. Chalk doesn't last.",
                }
            });
            list.Add(new Page
            {
                Title = "",
                Lines = new[]
                {
                    "Give the hospodáříček milk. Never kill him.",
                    "When he hisses in the wall, don't open.",
                    "Plug the keyhole, put a knife under the pillow.",
                    "A light that doesn't move with the wind – don't look, don't follow.",
                }
            });
            // Letters follow the fixed pages in the order they were added, each as a single-line
            // page in the foreign hand.
            foreach (var letter in Letters)
                list.Add(new Page { Title = "", Foreign = true, Lines = new[] { letter } });

            // ── folklore, as nights reveal it ─────────────────────

            void Lore(int from, string title, string[] lines)
            {
                // Captures night and list from the enclosing method; a page appears from its
                // unlocking night onward, e.g. Bludičky from night 3.
                if (night >= from) list.Add(new Page { Title = title, Lines = lines });
            }
            Lore(2, "Folklore: Klekánice", new[]
            {
                "A white woman who walks after the evening bell (klekání).",
                "Children not home by then were said to be taken. Indoors, with the door shut, you are safe.",
            });
            Lore(2, "Folklore: Hejkal", new[]
            {
                "A forest spirit of the Bohemian borderlands. It calls \"hej, hej\" from the trees.",
                "Whoever answers, it jumps on his back and rides him till he drops.",
            });
            Lore(2, "Folklore: Hospodáříček", new[]
            {
                "The house snake, the luck of the household, living under the threshold or in the wall.",
                "It was fed milk. Kill it, and the house's luck dies with it.",
            });
            Lore(3, "Folklore: Bludičky", new[]
            {
                "Little lights over bogs and moors – souls that found no rest.",
                "They lead travellers off the path into the marsh. Don't follow a light that doesn't sway.",
            });
            Lore(4, "Folklore: Můra", new[]
            {
                "She sits on the chest of a sleeper and drinks his breath; he wakes unable to move.",
                "Against her: a stopped keyhole, a knife under the pillow, a promise of salt in the morning.",
            });
            Lore(6, "Folklore: Fext", new[]
            {
                "A man who made himself proof against lead and steel – only a glass bullet will do.",
                "Bread and salt mean nothing to him.",
            });
            Lore(7, "Folklore: The uninvited", new[]
            {
                "What crosses a threshold only when asked.",
                "Never say \"come in\". On the eve of Three Kings the house is chalked: K+M+B – Christus mansionem benedicat.",
            });

            // ── what the house has come to know about its people (relationship memory) ────
            var tips = new List<string>();
            if (run != null && run.State != null)
            {
                // Each known fact adds one line; with none known the Vašek page is left out
                // entirely.
                if (run.State.Knows(NightTwo.KnowsDogName)) tips.Add("Brok.");
                if (run.State.Knows(NightTwo.KnowsRoof)) tips.Add("Rudolf – Vašek's roof, summer.");
                if (run.State.Knows(NightTwo.KnowsTourist)) tips.Add("Someone from Prague on the ridge?");
                if (run.State.Knows(Campaign.KnowsDrink)) tips.Add("New Year: slivovice. Vašek's head.");
            }
            if (tips.Count > 0)
                list.Add(new Page { Title = "Vašek", Lines = tips.ToArray() });

            // Added last, so once found it is the page OpenAtLast lands on.
            if (StrangerPageFound)
                list.Add(new Page
                {
                    Title = "",
                    Foreign = true,
                    Lines = new[]
                    {
                        "On the last night, open the door.",
                        "Otherwise it will come back every winter.",
                    },
                });
            return list;
        }

        private void Update()
        {
            // Outside the game the notebook closes; while input is blocked it stays as it is.
            if (GameFlow.Instance == null || !GameFlow.Instance.InGame || FirstPersonController.InputBlocked)
            {
                // While input is blocked the open state is kept, so a cutscene or prompt does not
                // close the book; outside the game it is forced shut.
                if (FirstPersonController.InputBlocked) return;
                IsOpen = false;
                return;
            }
            if (Controls.NotebookPressed || (IsOpen && Controls.BackPressed))
            {
                // Back only closes: while the book is shut, Back alone never reaches this toggle.
                IsOpen = !IsOpen;
                AudioDirector.BookOpen(IsOpen);
                if (!IsOpen) GameFlow.ConsumeBack(); // close only — back must not also pause
            }
            if (!IsOpen) return;
            // The list is built here only to bound the page index; turning stops at the first and
            // last page instead of wrapping.
            int count = Pages().Count;
            if (Controls.PageNext) { page = Mathf.Min(count - 1, page + 1); AudioDirector.Page(); }
            if (Controls.PagePrev) { page = Mathf.Max(0, page - 1); AudioDirector.Page(); }
        }

        /// <summary>Opens the notebook to its last page — for the end-of-book ceremony.</summary>
        public void OpenAtLast()
        {
            IsOpen = true;
            // Jumps to whatever page is currently last; the stranger's page when found, otherwise
            // the Vašek, lore or letter page that ends the list.
            page = Pages().Count - 1;
            AudioDirector.BookOpen(true);
        }

        private void OnGUI()
        {
            if (!IsOpen) return;
            // Styles and texture are built lazily on the first open frame, because GUI.skin is
            // only usable inside OnGUI.
            if (body == null)
            {
                body = new GUIStyle(GUI.skin.label) { font = hand, fontSize = 30, wordWrap = true };
                body.normal.textColor = new Color(0.16f, 0.12f, 0.1f);
                title = new GUIStyle(body) { fontSize = 40, alignment = TextAnchor.UpperCenter };
                small = new GUIStyle(GUI.skin.label) { fontSize = 15, alignment = TextAnchor.LowerCenter };
                small.normal.textColor = new Color(0.3f, 0.26f, 0.22f);
                paper = new Texture2D(1, 1);
                paper.SetPixel(0, 0, new Color(0.86f, 0.8f, 0.66f));
                paper.Apply();
            }
            var pages = Pages();
            // Clamping here covers a list that shrank since the last page turn, e.g. a scattered
            // item packed again.
            page = Mathf.Clamp(page, 0, pages.Count - 1);
            var p = pages[page];

            // The page is at most 760 by 560 and keeps a 40-pixel margin on each side on smaller
            // screens, centred below.
            float w = Mathf.Min(760f, Screen.width - 80f);
            float h = Mathf.Min(560f, Screen.height - 80f);
            var r = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
            PaperArt.DrawPage(r);

            var bodyStyle = new GUIStyle(body) { font = p.Foreign ? foreign : hand };
            if (p.Foreign) bodyStyle.normal.textColor = new Color(0.25f, 0.05f, 0.05f);

            // Fit the text: start large, shrink until it fits.
            float avail = h - 30f - (string.IsNullOrEmpty(p.Title) ? 0f : 62f) - 44f;
            // Tries sizes 30, 28 … 18 and keeps the first whose wrapped lines fit; if none fits,
            // the size stays at 18 and the text runs past the space. Available height is page
            // height minus 30 top margin, 62 for a title if any, and 44 for the footer, e.g. 560 −
            // 30 − 62 − 44 = 424.
            for (int size = 30; size >= 18; size -= 2)
            {
                bodyStyle.fontSize = size;
                // Each line's wrapped height plus the same 10-pixel gap used when drawing, so the
                // measurement matches the layout below.
                float totalAt = 0f;
                foreach (var line in p.Lines)
                    totalAt += bodyStyle.CalcHeight(new GUIContent((p.Foreign ? "" : "– ") + Loc.T(line)), w - 90f) + 10f;
                if (totalAt <= avail) break;
            }

            float y = r.y + 30f;
            // The 62-pixel advance matches the title allowance subtracted in the fit calculation
            // above.
            if (!string.IsNullOrEmpty(p.Title)) { GUI.Label(new Rect(r.x, y, w, 50f), Loc.T(p.Title), title); y += 62f; }

            var inkColor = bodyStyle.normal.textColor;
            for (int i = 0; i < p.Lines.Length; i++)
            {
                var content = new GUIContent((p.Foreign ? "" : "– ") + Loc.T(p.Lines[i]));
                float th = bodyStyle.CalcHeight(content, w - 90f);
                // Pages without a Done array, or lines beyond it, are drawn as not done.
                bool done = p.Done != null && i < p.Done.Length && p.Done[i];
                // Finished lines keep their ink colour at 45 % alpha; the original colour is
                // restored afterwards so later lines and the footer are unaffected.
                bodyStyle.normal.textColor = done ? new Color(inkColor.r, inkColor.g, inkColor.b, 0.45f) : inkColor;
                GUI.Label(new Rect(r.x + 45f, y, w - 90f, th), content, bodyStyle);
                if (done)
                {
                    // a pencil line through the item
                    float tw = Mathf.Min(w - 90f, bodyStyle.CalcSize(content).x);
                    var prev = GUI.color;
                    GUI.color = new Color(0.2f, 0.16f, 0.12f, 0.8f);
                    // The strike sits at about 62 % of the font size below the line top and is no
                    // wider than the text or the column.
                    GUI.DrawTexture(new Rect(r.x + 45f, y + bodyStyle.fontSize * 0.62f, tw, 2f), Texture2D.whiteTexture);
                    GUI.color = prev;
                }
                // Advances by the measured wrapped height plus the same 10-pixel gap assumed when
                // fitting.
                y += th + 10f;
            }
            bodyStyle.normal.textColor = inkColor;
            GUI.Label(new Rect(r.x, r.yMax - 34f, w, 26f),
                Loc.F("Page {0}/{1}  ·  A / D – turn  ·  Tab – close", page + 1, pages.Count), small);
        }
    }
}
