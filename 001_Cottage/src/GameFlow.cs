using System.Collections;
using Cottage.Core;
using Cottage.Core.Scenarios;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Cottage
{
    public sealed class GameFlow : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. It is cleared on destroy only if it still points here.
        /// </summary>
        public static GameFlow Instance { get; private set; }

        public FlowState State { get; private set; }
        /// <summary>Whether the player is currently standing on the yard rather than in the house.</summary>
        public bool PlayerOutside { get; private set; }

        public void SetOutsideAtNight(bool outside)
        {
            // Only a running night changes this. The morning sets it directly.
            if (State == FlowState.Night) PlayerOutside = outside;
        }

        public bool OutAtNight => State == FlowState.Night && PlayerOutside;

        /// <summary>True in any state where this night exists — its interface is showing and the
        /// night around it is live or has been.</summary>
        public bool InGame => State == FlowState.Night || State == FlowState.Morning;

        /// <summary>Whether play is stopped and the pause menu is up.</summary>
        public bool Paused { get; private set; }

        /// <summary>How dark the world is right now, where 0 is full day and 1 is full night.
        /// Outside a running day, the morning and the summary count as day and everything
        /// else as night.</summary>
        public float NightAmount => day != null && day.Active
            ? day.NightAmount
            : (State == FlowState.Morning || State == FlowState.Summary) ? 0f : 1f;
        public NightRunner Night;
        public Transform Player;
        public Transform MorningSpot;
        public Light Moon;
        public AudioDirector Audio;
        // Inside lights, shut off when morning comes.
        public Light[] InteriorLights;
        // The skybox set when morning comes.
        public Material MorningSky;
        public Renderer[] NightGlow;
        public CampaignProgress Progress { get; private set; }
        /// <summary>
        /// Falls back to night 2 when there is no progress.
        /// </summary>
        public int NightNumber => Progress == null ? 2 : Progress.Night;
        public int MorningChopped;
        /// <summary>When set, the night to play with a fresh progress instead of the saved campaign.</summary>
        public static int TestNight;
        /// <summary>
        /// With no test night and PlaytestLog.Suppress set, the night-two setup runs and nothing is
        /// recorded or saved.
        /// </summary>
        private bool Sandbox => TestNight == 0 && PlaytestLog.Suppress;

        /// <summary>
        /// A 40-character line holds for 2.4 + 0.055·40 = 4.6 seconds.
        /// </summary>
        private static float LineSeconds(string line) => 2.4f + 0.055f * line.Length;

        /// <summary>
        /// Replaced in Awake once the saved night is known.
        /// </summary>
        private string[] Intro = Campaign.Intro(2);
        private int introLine;
        private float fade;
        private float morningShownAt;
        private int morningCaption;
        private string failWhy;
        private int endFocus;

        GUIStyle titleSt;
        GUIStyle menuBtn;
        GUIStyle textSt;
        GUIStyle nameSt;
        GUIStyle hintSt;
        Font hand;
        Texture2D black;

        // The intro is paced in seconds, not line indices: a line holds for the time its
        // own length bought it.
        private float introTime;
        private float[] introStarts;
        private float IntroTotal => introStarts[introStarts.Length - 1];
        private void BuildIntroTiming()
        {
            // There is one more start than there are lines: entry i is when line i begins, and the
            // last entry is the total. Lines of 4.6 s and 3.0 s give {0, 4.6, 7.6}. Lengths are
            // taken from the translated text, so pacing follows the shown language.
            introStarts = new float[Intro.Length + 1];
            for (int i = 0; i < Intro.Length; i++) introStarts[i + 1] = introStarts[i] + LineSeconds(Loc.T(Intro[i]));
        }

        DayScene day;
        Menus menus;
        Ending ending;
        /// <summary>The last frame a pause press was already spent closing something else.</summary>
        static int backConsumedFrame = -1;

        /// <summary>
        /// Other handlers call this when they spend the back press. Update compares the frame, so
        /// the mark only suppresses pausing within the same frame.
        /// </summary>
        public static void ConsumeBack()
        {
            backConsumedFrame = Time.frameCount;
        }

        void Awake()
        {
            Instance = this;
            Progress = CampaignSave.Load();
            // A test night replaces the loaded save with a fresh progress.
            if (TestNight > 0) Progress = new CampaignProgress { Night = TestNight };
            Intro = Sandbox ? Campaign.Intro(2) : Campaign.Intro(NightNumber, Progress);
        }

        public void NewGame()
        {
            CampaignSave.Reset();
            Progress = CampaignSave.Load();
            Intro = Campaign.Intro(NightNumber);
            BeginIntro();
        }

        void Start()
        {
            GameSettings.Load();
            hand = Resources.Load<Font>("Fonts/Caveat");
            black = new Texture2D(1, 1);
            black.SetPixel(0, 0, Color.black);
            black.Apply();
            // The flow starts on the menu with a free cursor and no movement.
            FirstPersonController.InputBlocked = true;
            FirstPersonController.LockCursor(false);
            day = GetComponent<DayScene>();
            menus = GetComponent<Menus>();
            if (menus != null)
            {
                menus.StartNight = BeginIntro;
                menus.NewGame = NewGame;
                menus.Resume = Unpause;
                // Unpause first so the time scale and listener are restored before the reload.
                // OnDestroy does the same again.
                menus.QuitToMenu = () =>
                {
                    Unpause();
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                };
            }
            var args = System.Environment.GetCommandLineArgs();
            // The autopilot argument skips the menu and the intro and goes straight into a night.
            if (args != null && System.Array.IndexOf(args, "-cottageAutopilot") >= 0) BeginNight();
            else if (State == FlowState.Menu)
            {
                if (day != null) day.Begin();
                if (menus != null) menus.Open(Menus.Page.Main);
            }
        }
        public void BeginIntro()
        {
            State = FlowState.Intro;
            introLine = 0;
            introTime = 0f;
            BuildIntroTiming();
            if (menus != null) menus.Close();
            if (day != null) day.Intro(0f);
        }

        public void BeginNight()
        {
            if (menus != null) menus.Close();
            if (day != null) day.End();
            State = FlowState.Night;
            var config = Sandbox ? NightTwo.Create() : Campaign.Create(NightNumber, Progress);
            if (Notebook.Instance != null)
                Notebook.Instance.StrangerPageFound = !Sandbox && NightNumber > 2;
            GameJournal.Note($"Noc {config.Night} ({Campaign.Date(config.Night)}){(Sandbox ? " – testovací" : "")}");
            if (GameSettings.CalmWinter)
            {
                // More fuel and more forgiving rooms, not a different game.
                config.RealSeconds *= 1.25f;
                config.Supplies.Logs += 3; config.Supplies.Matches += 4;
                config.Supplies.KeroseneSeconds *= 1.5f; config.Supplies.Salt += 1; config.Supplies.Bread += 1;
                config.StartRoomTemp += 2f;
            }
            Night.StartNight(config);
            // The night begins with a log in and the stove already lit.
            Night.State.AddLog();
            Night.State.Heat.Ignite();
            FirstPersonController.InputBlocked = false;
            FirstPersonController.LockCursor(true);
        }

        void Pause()
        {
            if (Paused || menus == null) return;
            Paused = true;
            // A zero time scale stops deltaTime, Time.time and WaitForSeconds. The morning fade,
            // its captions and the intro freeze with it.
            Time.timeScale = 0f;
            // Pausing the game silences it too.
            AudioListener.pause = true;
            FirstPersonController.InputBlocked = true;
            FirstPersonController.LockCursor(false);
            menus.Open(Menus.Page.Pause);
        }

        void Unpause()
        {
            if (!Paused) return;
            Paused = false;
            Time.timeScale = 1f;
            AudioListener.pause = false;
            if (menus != null) menus.Close();
            GameSettings.Apply(false);
            // Input and cursor lock come back only in the states where the player walks. A pause
            // never happens elsewhere, so this is a guard.
            bool playing = State == FlowState.Night || State == FlowState.Morning;
            FirstPersonController.InputBlocked = !playing;
            FirstPersonController.LockCursor(playing);
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
            // The pause state lives in engine time scale and the listener pause, which outlive
            // the scene: restarting from the pause menu would otherwise freeze the new night
            // with no menu left to press Resume.
            Time.timeScale = 1f;
            AudioListener.pause = false;
        }

        void Update()
        {
            bool advance = Controls.AdvancePressed;
            // Pause belongs to the night: on the intro there is nothing to stop, and the
            // death/summary screens freeze on purpose. A press already spent closing
            // something else this frame does not pause.
            if ((State == FlowState.Night || State == FlowState.Morning))
            {
                // A press while DoorInteractable.AtDoor is set does not pause.
                if (!Paused && Controls.PausePressed &&
                    backConsumedFrame != Time.frameCount && !DoorInteractable.AtDoor)
                {
                    // With the notebook open the press belongs to the notebook.
                    if (Notebook.Instance == null || !Notebook.Instance.IsOpen)
                    { Pause(); return; }
                }
            }
            if (Paused) return;
            switch (State)
            {
                case FlowState.Intro:
                    // Back skips the intro and starts the night.
                    if (Controls.MenuBack) { BeginNight(); return; }
                    // The intro timing is rebuilt if it is missing, since the lines below index
                    // it.
                    if (introStarts == null) BuildIntroTiming();
                    // A press jumps to the start of the next line.
                    if (advance) introTime = Mathf.Max(introTime, introStarts[Mathf.Min(introLine + 1, Intro.Length)]);
                    introTime += Time.deltaTime;
                    // Measured in seconds of the intro, not line indices.
                    if (introTime >= IntroTotal) { BeginNight(); return; }
                    // Never move past the final line.
                    while (introLine < Intro.Length - 1 && introTime >= introStarts[introLine + 1]) introLine++;
                    if (day != null) day.Intro(Mathf.Clamp01(introTime / IntroTotal));
                    break;

                case FlowState.Night:
                    var night = Night.State;
                    if (night != null && night.Over)
                    {
                        if (night.Failed)
                        {
                            State = FlowState.Failed;
                            // Restarting the clock arms the 0.6 s guard in UpdateEndScreen.
                            endFocus = 0; endShownAt = Time.unscaledTime;
                            failWhy = night.FailReason == "breakdown"
                                ? Loc.T("What wore you down tonight:") + "\n" + string.Join("\n", DrainReport.FailureLines(night.Sanity))
                                : FrozeWhy(night);
                            FirstPersonController.InputBlocked = true;
                            FirstPersonController.LockCursor(false);
                        }
                        else StartCoroutine(Morning());
                    }
                    break;

                case FlowState.Morning:
                    // Captions follow the morning report's lines, one every four and a half seconds.
                    if (Time.time - morningShownAt > 4f && morningCaption < Night.State.Report.Entries.Count + ExtraMorningLines(Night.State.Report).Count
                        && Time.time - morningShownAt > 4f + morningCaption * 4.5f)
                        ShowMorningCaption(morningCaption++);
                    // The same 6 s delay gates the hint drawn in OnGUI.
                    if (advance && Time.time - morningShownAt > 6f)
                    {
                        State = FlowState.Summary;
                        endFocus = 0; endShownAt = Time.unscaledTime;
                        FirstPersonController.InputBlocked = true;
                        FirstPersonController.LockCursor(false);
                    }
                    break;

                case FlowState.Summary:
                case FlowState.Failed:
                    UpdateEndScreen();
                    break;
            }
        }

        /// <summary>What to tell a player who froze. "Stoke the fire," said to someone whose fire had
        /// gone out and who had logs on the floor — that is the moment to say which step is missing.</summary>
        static string FrozeWhy(NightState s)
        {
            var lines = new System.Collections.Generic.List<string>();
            bool burning = s.Heat.Burning;
            if (!burning && s.Supplies.Logs > 0) lines.Add(Loc.T("The stove was cold and there was still wood beside it. Put a log in and strike a match."));
            else if (!burning) lines.Add(Loc.T("The fire was out and no wood was left by the stove. Carry it from the store room, break up the old furniture in the attic, or split some at the block outside."));
            else lines.Add(Loc.T("The fire was burning, but you were too far from it. When your hands go numb, go back and warm them at the stove."));
            if (s.Heat.OpenWindows > 0 || s.Heat.DoorOpen) lines.Add(Loc.T("A window or a door stood open and let the frost in. Find it and shut it at once."));
            return string.Join("\n", lines);
        }

        /// <summary>Whether this is the campaign's last night.</summary>
        bool LastNight => !Sandbox && Night.State.Config.Night >= Campaign.Nights;

        /// <summary>When the end screen came up; presses right after it are still from the night.</summary>
        float endShownAt = -1f;

        /// <summary>Keyboard and gamepad control of the summary and the failure screen: the
        /// navigation moves the focus, and confirm does what the focused button does.</summary>
        void UpdateEndScreen()
        {
            // Measured in unscaled time so a zero time scale cannot hold it. The first 0.6 s
            // ignores presses that were still meant for the night.
            if (Time.unscaledTime - endShownAt < 0.6f) return;
            bool summary = State == FlowState.Summary;
            // The last night's summary waits until its ending has been decided.
            bool epilogue = summary && LastNight;
            // The ending is decided in DrawSummary, from OnGUI. Until that has run and replaced
            // None, confirm must not act on a summary that has no ending yet.
            if (epilogue && ending == Ending.None) return;
            if (summary)
            {
                // Up and down move on the stacked sheets; left and right still do on the rows.
                int nav = Controls.NavY != 0 ? -Controls.NavY : Controls.NavX;
                if (nav != 0) endFocus = Mathf.Clamp(endFocus + nav, 0, 1);
            }
            else endFocus = 0;
            if (!Controls.MenuConfirm) return;
            // Each branch matches a button drawn in DrawSummary or the failure screen, by focus
            // index. Failed retries the night. On the last night, 0 goes back to the menu and 1
            // quits. Otherwise 0 saves and goes on, and 1 reloads without saving, so the same
            // night loads again.
            if (!summary) SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            else if (LastNight && endFocus == 1) Application.Quit();
            else if (LastNight) SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            else if (endFocus == 1) { RecordWantsNextNight(false); SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex); }
            else NextNight();
        }

        /// <summary>A button with a focus ring; true when it is clicked.</summary>
        bool EndButton(Rect r, string label, int index)
        {
            // Hover takes focus only on Repaint, and only when the pointer actually moved. A still
            // cursor over a button therefore cannot fight keyboard or gamepad navigation.
            if (Event.current.type == EventType.Repaint && Controls.PointerMoved && r.Contains(Event.current.mousePosition))
                endFocus = index;
            if (index == endFocus)
            {
                GUI.color = new Color(1f, 0.8f, 0.5f, 0.9f);
                var t = Texture2D.whiteTexture;
                // Four 3-pixel bars form a ring around the button, with a 1-pixel gap from its
                // edge.
                GUI.DrawTexture(new Rect(r.x - 4, r.y - 4, r.width + 8, 3), t);
                GUI.DrawTexture(new Rect(r.x - 4, r.yMax + 1, r.width + 8, 3), t);
                GUI.DrawTexture(new Rect(r.x - 4, r.y - 1, 3, r.height + 2), t);
                GUI.DrawTexture(new Rect(r.xMax + 1, r.y - 1, 3, r.height + 2), t);
                GUI.color = Color.white;
            }
            return GUI.Button(r, Loc.T(label), menuBtn);
        }

        void EndHint(float w, float y)
        {
            // DrawIntro changes this shared style's size, so it is set back each time.
            hintSt.fontSize = 16;
            GUI.Label(new Rect(0, y, w, 26), Loc.T("Enter / A – continue"), hintSt);
        }

        void ShowMorningCaption(int i)
        {
            var r = Night.State.Report;
            // Indices run through the report's entries first, then the named tracks. Past both,
            // nothing shows.
            if (i < r.Entries.Count) { Subtitles.ShowRaw(MorningLine(r.Entries[i]), 6f); return; }
            // After the entries come the named tracks, in the same order as the summary.
            var extra = ExtraMorningLines(r);
            int x = i - r.Entries.Count;
            if (x < extra.Count) Subtitles.ShowRaw(extra[x], 6f);
        }

        /// <summary>Named tracks left around the house this morning, in the order the captions
        /// and the summary show them.</summary>
        public static System.Collections.Generic.List<string> ExtraMorningLines(MorningReport r)
        {
            var lines = new System.Collections.Generic.List<string>();
            if (r.HejkalCircles) lines.Add(Loc.T("Huge bare footprints circle the house many times."));
            if (r.WindowWatched) lines.Add(Loc.T("Under the living-room window the snow is trampled flat."));
            if (r.KlekaniceAtWindow) lines.Add(Loc.T("At the edge of the yard the snow is swept into long arcs. No footprints."));
            return lines;
        }

        IEnumerator Morning()
        {
            State = FlowState.Morning;
            // The caption clock waits for the fade-in below; until then no caption, hint or Enter counts.
            morningShownAt = float.MaxValue;
            FirstPersonController.InputBlocked = true;
            fade = 0f;
            // Fade to black over 1.5 s. The daylight switch below happens while the screen is
            // black, then it fades back in over 2 s.
            while (fade < 1f) { yield return null; fade += Time.deltaTime / 1.5f; }
            fade = 1f;
            // The world itself goes back to daylight: ambience, fog and sun.
            RenderSettings.ambientLight = new Color(0.55f, 0.57f, 0.62f);
            RenderSettings.ambientEquatorColor = new Color(0.46f, 0.47f, 0.5f);
            RenderSettings.ambientGroundColor = new Color(0.36f, 0.36f, 0.37f);
            RenderSettings.fogColor = new Color(0.72f, 0.76f, 0.82f);
            RenderSettings.fogDensity = 0.012f;
            if (Moon != null) { Moon.color = new Color(1f, 0.92f, 0.8f); Moon.intensity = 1.5f;
                Moon.transform.rotation = Quaternion.Euler(14f, 150f, 0f); }
            var cam = Camera.main;
            if (cam != null) cam.backgroundColor = new Color(0.72f, 0.76f, 0.82f);
            // The daytime sky.
            if (MorningSky != null)
            {
                RenderSettings.skybox = MorningSky;
                if (cam != null) cam.clearFlags = CameraClearFlags.Skybox;
            }
            // The cottage lamps and the night glow go out with the morning.
            if (InteriorLights != null)
                foreach (var l in InteriorLights) if (l != null) l.enabled = false;
            if (NightGlow != null)
                foreach (var r in NightGlow) if (r != null) r.enabled = false;
            // The night stops running here.
            Night.Running = false;
            AudioDirector.Wind(0.5f);
            Footprints.Spawn(Night.State.Report, Audio, transform);
            // Back outside.
            var cc = Player.GetComponent<CharacterController>();
            if (cc != null) cc.enabled = false;
            Player.SetPositionAndRotation(MorningSpot.position, MorningSpot.rotation);
            if (cc != null) cc.enabled = true;
            PlayerOutside = true;
            if (Notebook.Instance != null && (Sandbox || NightNumber >= 2))
                Notebook.Instance.StrangerPageFound = true;
            Subtitles.Clear();
            Subtitles.Show("Morning. You step out in front of the house.", 5f);
            Subtitles.Show("The axe is still stuck in the stump by the woodpile.", 6f);
            yield return new WaitForSeconds(0.5f);
            // Input returns after 0.5 s, while the fade-in is still running.
            FirstPersonController.InputBlocked = false;
            FirstPersonController.LockCursor(true);
            while (fade > 0f) { yield return null; fade -= Time.deltaTime / 2f; }
            fade = 0f;
            // The caption clock starts only after the fade-in, so the 4 s and 6 s waits count from
            // a visible morning.
            morningShownAt = Time.time;
            morningCaption = 0;
        }

        // --- GUI ---

        void Styles()
        {
            // Built lazily because GUI.skin can only be read inside OnGUI.
            if (titleSt != null) return;
            titleSt = new GUIStyle(GUI.skin.label) { font = hand, fontSize = 96, alignment = TextAnchor.MiddleCenter };
            titleSt.normal.textColor = new Color(0.95f, 0.75f, 0.45f);
            menuBtn = new GUIStyle(GUI.skin.button) { font = hand, fontSize = 34 };
            textSt = new GUIStyle(GUI.skin.label) { fontSize = 24, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            textSt.normal.textColor = new Color(0.9f, 0.88f, 0.82f);
            nameSt = new GUIStyle(textSt) { fontSize = 20 };
            hintSt = new GUIStyle(textSt) { fontSize = 16 };
            hintSt.normal.textColor = new Color(0.6f, 0.6f, 0.6f);
        }

        void OnGUI()
        {
            Styles();
            float w = Screen.width, h = Screen.height;
            if (State == FlowState.Summary || State == FlowState.Failed)
            {
                // GUI.color leaks into everything drawn afterward, so it is reset right after the dim.
                GUI.color = new Color(0, 0, 0, 0.8f);
                GUI.DrawTexture(new Rect(0, 0, w, h), black);
                GUI.color = Color.white;
            }
            switch (State)
            {
                case FlowState.Menu:
                    // The menus draw their own main menu; this is only the fallback.
                    if (menus == null)
                    {
                        GUI.Label(new Rect(0, h * 0.14f, w, 140), Loc.T("The Cottage"), titleSt);
                        if (GUI.Button(new Rect(w / 2 - 170, h * 0.48f, 340, 64), Loc.T("New night"), menuBtn)) BeginIntro();
                    }
                    break;

                case FlowState.Intro:
                    DrawIntro(w, h);
                    break;

                case FlowState.Summary:
                    DrawSummary(w, h);
                    break;

                case FlowState.Failed:
                    GUI.Label(new Rect(w / 2 - 400, h * 0.32f, 800, 80),
                        Night.State != null && Night.State.FailReason == "breakdown"
                        ? Loc.T("You curl up in the corner and stop answering. The night starts again at dusk.")
                        : Loc.T("You froze. The night starts again at dusk."), textSt);
                    // Grow downward and push the buttons rather than spilling into them.
                    float endY = h * 0.5f;
                    if (!string.IsNullOrEmpty(failWhy))
                    {
                        float wy = h * 0.32f + 92f;
                        float wh = nameSt.CalcHeight(new GUIContent(failWhy), 900f);
                        GUI.Label(new Rect(w / 2 - 450, wy, 900, wh), failWhy, nameSt);
                        // Buttons stay at half the screen height unless the reason text reaches
                        // lower. At h = 1080, the text starts at 437.6; if it is 100 px tall, the
                        // buttons move from 540 to 561.6.
                        endY = Mathf.Max(endY, wy + wh + 24f);
                    }
                    if (EndButton(new Rect(w / 2 - 170, endY, 340, 64), "Try the night again", 0))
                        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                    EndHint(w, endY + 72f);
                    break;
            }
            if (fade > 0f) { GUI.color = new Color(0, 0, 0, fade); GUI.DrawTexture(new Rect(0, 0, w, h), black); GUI.color = Color.white; }
            if (State == FlowState.Morning && Time.time - morningShownAt > 6f && fade <= 0f)
                GUI.Label(new Rect(0, h - 110, w, 30), Loc.T("Enter – the morning summary"), hintSt);
        }

        void DrawIntro(float w, float h)
        {
            // A black band across the top, a darker band at the bottom holding the line and the
            // skip hint, all scaled to the screen height.
            float scale = Mathf.Clamp(h / 1080f, 0.6f, 1.6f);
            float band = h * 0.11f;
            GUI.color = Color.black; GUI.DrawTexture(new Rect(0, 0, w, band), black);
            GUI.color = new Color(0, 0, 0, 0.92f); GUI.DrawTexture(new Rect(0, h - band * 2.1f, w, band * 2.1f), black);
            GUI.color = Color.white;
            // A spoken line shows its speaker's name above it.
            string line = Intro[Mathf.Clamp(introLine, 0, Intro.Length - 1)];
            string who = null;
            string text = Loc.T(line);
            // The speaker prefix is tested on the untranslated key. The shown text is the
            // translated line after its first colon.
            if (line.StartsWith("VAŠEK: ")) { who = "Vašek"; text = Loc.T(line).Substring(Loc.T(line).IndexOf(':') + 1).Trim(); }
            var big = new GUIStyle(titleSt) { fontSize = Mathf.RoundToInt(44 * scale), alignment = TextAnchor.LowerCenter };
            var lineSt = new GUIStyle(textSt) { fontSize = Mathf.RoundToInt(27 * scale), alignment = TextAnchor.UpperCenter, fontStyle = who == null ? FontStyle.Italic : FontStyle.Normal };
            float textY = h - band * 2.1f + 14 * scale;
            // Every line fades in and out rather than cutting.
            float alpha = 1f;
            if (introStarts != null)
            {
                int i = Mathf.Clamp(introLine, 0, Intro.Length - 1);
                float open = introStarts[i], close = introStarts[i + 1];
                // A 0.35 s ramp at each end. A 4.6 s line is fully visible from 0.35 s to 4.25 s
                // after it opens.
                alpha = Mathf.Clamp01(Mathf.Min((introTime - open) / 0.35f, (close - introTime) / 0.35f));
            }
            GUI.color = new Color(1, 1, 1, alpha);
            if (who != null) GUI.Label(new Rect(0, textY, w, 52 * scale), who, big);
            GUI.Label(new Rect(w / 2 - 520 * scale, textY + 58 * scale, 1040 * scale, band * 1.3f), text, lineSt);
            GUI.color = new Color(1, 1, 1, 0.45f);
            hintSt.fontSize = Mathf.RoundToInt(15 * scale);
            GUI.Label(new Rect(0, h - 34 * scale, w, 26 * scale), Controls.UsingGamepad ? Loc.T("B – skip") : Loc.T("Esc – skip"), hintSt);
            GUI.color = Color.white;
        }

        void DrawSummary(float w, float h)
        {
            var r = Night.State.Report;
            int night = Night.State.Config.Night;
            string text = Loc.F("Morning, {0}.", Loc.T(Campaign.MorningDate(night))) + "\n\n";
            foreach (var e in r.Entries)
                text += MorningLine(e) + "\n\n";
            // Named tracks carry their own line.
            foreach (var line in ExtraMorningLines(r)) text += line + "\n\n";
            if (MorningChopped > 0) text += Loc.F("You split {0} logs for tonight.", MorningChopped) + "\n\n";
            // Night two ends on the diary.
            if (night == 2)
            {
                text += Loc.T("In grandmother's notebook you find a page you have never seen. Different handwriting:") + "\n";
                text += "„" + Loc.T("On the last night, open the door.") + " " + Loc.T("Otherwise it will come back every winter.") + "“";
            }
            // The last night decides the ending once and adds its text.
            bool lastNight = LastNight;
            if (lastNight)
            {
                // This runs only once, while ending is still None. It records the last night,
                // picks the ending and resets the save, so the next launch starts a new campaign.
                if (ending == Ending.None)
                {
                    Progress.Record(night, r);
                    var chalk = Object.FindFirstObjectByType<ChalkMark>();
                    // A missing chalk mark counts the same as one that has not faded.
                    ending = Campaign.EndingFor(Progress, r, chalk == null || !chalk.Faded);
                    GameJournal.Note($"Konec: {ending}");
                    CampaignSave.Reset();
                }
                text += "\n" + Loc.T(Campaign.EndingText(ending));
            }
            GUI.Label(new Rect(w / 2 - 460, h * 0.05f, 920, h * 0.74f), text, textSt);
            // Two buttons in a row under the text: go on or replay, and on the last night
            // back to the menu or quit.
            if (lastNight)
            {
                if (EndButton(new Rect(w / 2 - 350, h * 0.84f, 330, 60), "Back to the main menu", 0))
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
            else if (EndButton(new Rect(w / 2 - 350, h * 0.84f, 330, 60), "Next night", 0)) NextNight();
            // Indices 0 and 1 must match endFocus in UpdateEndScreen.
            if (!lastNight && EndButton(new Rect(w / 2 + 20, h * 0.84f, 330, 60), "Play the night again", 1))
            {
                RecordWantsNextNight(false);
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
            if (lastNight && EndButton(new Rect(w / 2 + 20, h * 0.84f, 330, 60), "Quit", 1)) Application.Quit();
            EndHint(w, h * 0.84f + 68f);
        }

        public void NextNight()
        {
            RecordWantsNextNight(true);
            // Sandbox runs never touch the save.
            if (!Sandbox && Progress != null)
            {
                Progress.Record(Night.State.Config.Night, Night.State.Report);
                // Capped at 7, the night LastNight treats as the campaign's end.
                Progress.Night = Mathf.Min(Campaign.Nights, Night.State.Config.Night + 1);
                Progress.ChoppedLogs = MorningChopped;
                CampaignSave.Save(Progress);
            }
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        /// <summary>Hands the summary's choice to the playtest log beside this, where the scene has one.</summary>
        void RecordWantsNextNight(bool yes)
        {
            var log = GetComponent<PlaytestLog>();
            if (log != null) log.RecordWantsNextNight(yes);
        }

        /// <summary>The morning's summary line for one event.</summary>
        public static string MorningLine(MorningEntry e)
        {
            // Named visitors get their own lines first. Outcomes not listed for them fall through
            // to the generic lines below.
            switch (e.VisitorId)
            {
                case "rudolf" when e.Outcome == Outcome.BroughtWood:
                    return Loc.T("Rudolf's prints lead back to the village. An armful of split logs lies by the door.");
                case "rudolf" when e.Outcome == Outcome.WentHome:
                    return Loc.T("Heavy boot prints lead back down to the village.");
                case "tomas" when e.Outcome == Outcome.Helped:
                    return Loc.T("Tomáš's tracks lead down to the valley. He left a box of matches and a note: \"Thank you.\"");
                case "tomas" when e.Outcome == Outcome.WentHome:
                    return Loc.T("The tourist's tracks lead back down to the valley.");
                case "pepik" when e.Outcome == Outcome.BroughtWood:
                    return Loc.T("Small boot prints lead back down to the village. A crust of bread lies dropped in the snow.");
                case "pepik" when e.Outcome == Outcome.WentHome:
                    return Loc.T("Small boot prints come up to the door, stand there a long time, and go back.");
                case "lojza" when e.Outcome == Outcome.WentHome:
                    return Loc.T("The postman's prints go back down. In the snow by the gate, an envelope with grandmother's handwriting, soaked through.");
                case "lojza" when e.Outcome == Outcome.BroughtWood:
                    return Loc.T("The postman's prints lead back to the road.");
                case "karel" when e.Outcome == Outcome.Helped:
                    return Loc.T("Karel leaves at first light. His tracks lead up the ridge, to the bog.");
                case "karel" when e.Outcome == Outcome.WentHome:
                    return Loc.T("Heavy boots and a ski pole mark lead back down to the road.");
                case "vasek_brok" when e.Outcome == Outcome.Helped:
                    return Loc.T("Vašek's tracks lead home. Halfway down they meet a dog's.");
                case "vasek_brok" when e.Outcome == Outcome.WentHome:
                    return Loc.T("Vašek's tracks wander along the edge of the forest, calling for a dog that isn't there.");
            }
            // Checked before the generic outcomes, so it replaces them for every outcome except
            // Harmed.
            if (e.Tracks == Tracks.Barefoot && !e.WasHuman && e.Outcome != Outcome.Harmed)
                return Loc.T("Small bare footprints come up to the threshold. They don't lead anywhere else.");
            switch (e.Outcome)
            {
                case Outcome.Froze:
                    return Loc.T("By the fence lies a man curled up in the snow. He is not moving.");
                case Outcome.Harmed:
                    return Loc.T("Footprints lead to the threshold. None lead away.");
                case Outcome.Circled:
                    return Loc.T("Footprints circle the house. They start and end in the middle of the field.");
                case Outcome.Left:
                    return Loc.T("Footprints come to the door and stop. Beyond the threshold, the snow is untouched.");
                case Outcome.Repelled:
                    return Loc.T("Footprints lead to the threshold and stop at the scattered salt. Then they back away into the field.");
                case Outcome.Appeased:
                    return Loc.T("The bread on the threshold is gone. The footprints end in the middle of the field.");
                case Outcome.WentHome:
                    return Loc.T("Familiar boot prints lead back down to Vašek's house.");
                case Outcome.BroughtWood:
                    return Loc.T("Vašek's boot prints lead home. There is a fresh stack of wood by the door.");
                case Outcome.Helped:
                    return Loc.T("The stranger's tracks come out of the forest. In the morning he walks down to the valley.");
                default:
                    // An unlisted outcome yields an empty line.
                    return "";
            }
        }
    }
}
