/*
 * Draws and drives the game's menu pages with Unity's immediate-mode GUI. Each page is a flat list
 * of Item rows that Build rebuilds from live settings, both after Open and on every Update, so
 * labels, values and the values captured by each row's callbacks follow the current GameSettings.
 * Update moves the focus index and runs keyboard and gamepad actions against that list. OnGUI lays
 * out the same list, takes hover focus and mouse clicks, and eases the scroll toward the focused
 * row. Outside actions go through the StartNight, NewGame, Resume and QuitToMenu delegates, and
 * setting changes go through GameSettings.Apply, with GameSettings.Save called when leaving the
 * settings page by Back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cottage.Core.Scenarios;
using Object = UnityEngine.Object;

namespace Cottage
{
    /// <summary>Menus of the game, drawn with immediate-mode GUI – there's no UI objects to fuss over, and the
    /// whole keyboard+pad operation is in one place. The pages: the main one (continue / new game / settings /
    /// quit), its sub-pages (settings, controls, credits), the pause menu.</summary>
    public sealed class Menus : MonoBehaviour
    {
        /// <summary>
        /// None means the menu is closed: Update and OnGUI both return at once in that state.
        /// </summary>
        public enum Page { None, Main, Pause, Settings, Controls, Credits }

        /// <summary>
        /// One row of the current page. Buttons set only Activate. Toggles and choices set Value,
        /// Change and Activate. Sliders set Value, Fill, Steps and Change but no Activate, so Enter
        /// does nothing on them. Header rows are skipped by focus movement and by clicks.
        /// </summary>
        private sealed class Item
        {
            public string Label, Value;
            public bool   Header;
            public string Note;
            public Action Activate;          // Enter/A on a button, a click on a row
            public Action<int> Change;       // ◀/▶: a boolean (0/1), a choice of an option, a click into a slider
            public float  Fill = -1f;        // if ≥ 0, it's drawn as a bar (the volume/brightness/sensitivity slider)
            public int    Steps;             // a slider's steps from one end of the bar to the other
        }

        /// <summary>
        /// Only Open and Close assign this. Close leaves focus, scroll and backTo as they were.
        /// </summary>
        public Page Current { get; private set; }
        /// <summary>
        /// Each delegate is invoked with ?., so one left unset makes its button do nothing. The New
        /// game button falls back to StartNight when NewGame is null.
        /// </summary>
        public Action StartNight, NewGame;
        public Action Resume, QuitToMenu;

        /// <summary>
        /// Where the Settings, Controls and Credits pages return to on Back. Open changes it only
        /// when one of those pages is opened.
        /// </summary>
        private Page backTo = Page.Main;
        /// <summary>
        /// Index into items, not a stable key. Build adds the rows of a page in the same order
        /// every time, so after a rebuild the index still points at the same row.
        /// </summary>
        private int  focus;
        /// <summary>
        /// OnGUI moves scrollTarget to keep the focused row visible, and Update eases scroll toward
        /// it.
        /// </summary>
        private float scroll, scrollTarget;
        private readonly List<Item> items = new List<Item>();
        /// <summary>
        /// Screen-space rectangles of every row, headers included, refilled on each OnGUI pass.
        /// </summary>
        private readonly List<Rect> rects = new List<Rect>();
        private bool mouseMode;
        /// <summary>The frame the page was opened; its input waits for the next one.</summary>
        private int openedFrame = -1;

        private Font hand;
        /// <summary>
        /// Created lazily in Styles, because they copy GUI.skin, which can only be read inside
        /// OnGUI. Several font sizes are overwritten every frame to follow the screen scale.
        /// </summary>
        private GUIStyle titleSt, itemSt, itemSel, headerSt, valueSt, noteSt, smallSt, bodySt;
        /// <summary>
        /// white is Unity's shared white texture, tinted through GUI.color. wash is a 256×1
        /// gradient that OnGUI builds once.
        /// </summary>
        private Texture2D white, wash;

        /// <summary>
        /// Czech credits text. Its &lt;b&gt; tags render as bold only because bodySt has richText
        /// on.
        /// </summary>
        private const string CreditsCs = "<b>Chalupa</b> – sedm zimních nocí. Hru vymyslel a vede Quarira (BrateLor). "
 + "Programování, zvuk a grafika: Quarira s Claude.\n\n"
 + "<b>Zvuky</b>: Kenney – Impact Sounds, RPG Audio (CC0) – kroky, klepání, dveře, vrzání, sešit. "
 + "OpenGameArt (CC0) – oheň, srdce, vrány, pes. Wikimedia Commons (volné dílo / CC0) – vítr, hodiny, dech, "
 + "rachejtle. Ostatní vlastní syntéza. Hlasy za dveřmi: Piper TTS, hlas „jirka“ (CC0), základ Hi-Fi TTS – Ada Reader (CC BY 4.0), upraveno.\n\n"
 + "<b>Prostorový zvuk</b>: Steam Audio 4.8.1 (Valve, Apache 2.0).\n\n"
 + "<b>Grafika</b>: Poly Haven (CC0) – textury, modely nábytku a předmětů, obloha. ambientCG (CC0) – textury "
 + "omítky a sněhu. Smrky, schodiště, okapy, rampouchy, záclony – vlastní modely.\n\n"
 + "<b>Sketchfab</b> (CC BY 4.0): „Farmer“ – FieldModels (Vašek). „Man In Coat – Human Rigged Model“ – CoatArtist "
 + "(postava za zády). „Victorian Dress“ – DressMaker3D (šaty klekánice).\n\n"
 + "<b>Unity Asset Store</b>: Black Cherry Firewood – polena. Horror Axe – sekera ve špalku. Beard man – postavy "
 + "návštěv a host u kamen.\n\n"
 + "<b>Písma</b>: Caveat a Kalam (Google Fonts, SIL Open Font License 1.1).\n\n"
 + "Vesnice Zálesí, její lidé i všechno, co se v ní stane, jsou smyšlené.";
        /// <summary>
        /// English credits, shown whenever Loc.Language is anything other than "cs".
        /// </summary>
        private const string CreditsEn = "<b>The Cottage</b> – seven winter nights. Game idea and direction: Quarira "
 + "(BrateLor). Code, sound and art: Quarira with Claude.\n\n"
 + "<b>Sounds</b>: Kenney – Impact Sounds, RPG Audio (CC0) – steps, knocks, doors, creaks, notebook. "
 + "OpenGameArt (CC0) – fire, heartbeat, crows, dog. Wikimedia Commons (public domain / CC0) – wind, clock, "
 + "breath, fireworks. Everything else synthesised. Voices behind the door: Piper TTS, voice \"jirka\" (CC0), "
 + "based on Hi-Fi TTS – Ada Reader (CC BY 4.0), processed.\n\n"
 + "<b>Spatial sound</b>: Steam Audio 4.8.1 (Valve, Apache 2.0).\n\n"
 + "<b>Art</b>: Poly Haven (CC0) – textures, furniture and prop models, skies. ambientCG (CC0) – plaster and snow "
 + "textures. Spruces, stairs, gutters, icicles, curtains – own models.\n\n"
 + "<b>Sketchfab</b> (CC BY 4.0): \"Farmer\" by FieldModels (Vašek). \"Man In Coat - Human Rigged Model\" by CoatArtist "
 + "(the figure behind you). \"Victorian Dress\" by DressMaker3D (the klekánice's dress).\n\n"
 + "<b>Unity Asset Store</b>: Black Cherry Firewood – the logs. Horror Axe – the axe in the chopping block. "
 + "Beard man – the visitors and the guest by the stove.\n\n"
 + "<b>Fonts</b>: Caveat and Kalam (Google Fonts, SIL Open Font License 1.1).\n\n"
 + "The village of Zálesí, its people and everything that happens there are fictional.";

        /// <summary>
        /// The order of steps matters. backTo is computed before Current changes, because it
        /// depends on the page being left. focus is reset before Build so FirstSelectable searches
        /// the new list from row 0.
        /// </summary>
        public void Open(Page p)
        {
            // Example: Settings opened from Pause sets backTo to Pause, and from a closed menu it
            // sets Main. Moving between sub-pages keeps the earlier backTo, so Back still returns
            // past them.
            if (p == Page.Settings || p == Page.Controls || p == Page.Credits)
                backTo = Current == Page.Pause ? Page.Pause : Current == Page.None ? Page.Main
                    : Current == Page.Settings || Current == Page.Controls || Current == Page.Credits ? backTo : Current;
            Current = p;
            // Update skips the frame recorded here, so the key press that opened the page is not
            // also handled by it.
            openedFrame = Time.frameCount;
            focus = 0; scroll = scrollTarget = 0f;
            Build();
            // The Settings page starts with the "Sound" header, so focus lands on row 1, Volume.
            focus = FirstSelectable(0, 1);
        }

        public void Close() => Current = Page.None;

        /// <summary>
        /// On Settings this saves first and then reopens backTo. On Pause it invokes Resume. On
        /// Main it does nothing.
        /// </summary>
        private void Back()
        {
            if (Current == Page.Settings)
                GameSettings.Save();
            if (Current == Page.Settings || Current == Page.Controls || Current == Page.Credits)
                Open(backTo);
            else if (Current == Page.Pause)
                Resume?.Invoke();
        }

        /// <summary>
        /// Rebuilds rows from current state. Each row's callbacks capture the value seen at build
        /// time: Toggle flips that snapshot, and Slider steps from it. A second call to the same
        /// callback without a rebuild would therefore repeat the same step instead of going
        /// further.
        /// </summary>
        private void Build()
        {
            items.Clear();
            switch (Current)
            {
                case Page.Main:
                    // Only with saved progress is there a Continue row above New game. Without it,
                    // New game comes first.
                    if (CampaignSave.HasProgress)
                    {
                        var pr = CampaignSave.Load();
                        // The label shows the saved night and its campaign date, both passed
                        // through Loc.
                        Btn(Loc.F("Continue – night {0} ({1})", pr.Night, Loc.T(Campaign.Date(pr.Night))),
                            () => StartNight?.Invoke());
                        Btn("New game", () => (NewGame ?? StartNight)?.Invoke());
                    }
                    else Btn("New game", () => (NewGame ?? StartNight)?.Invoke());
                    Btn("Settings", () => Open(Page.Settings));
                    Btn("Controls", () => Open(Page.Controls));
                    Btn("Credits",  () => Open(Page.Credits));
                    // Application.Quit has no effect inside the Unity editor.
                    Btn("Quit", Application.Quit);
                    break;

                case Page.Pause:
                    Btn("Continue", () => Resume?.Invoke());
                    Btn("Settings", () => Open(Page.Settings));
                    Btn("Controls", () => Open(Page.Controls));
                    Btn("Back to the main menu", () => QuitToMenu?.Invoke());
                    Btn("Quit the game", Application.Quit);
                    break;

                case Page.Settings:
                    Head("Sound");
                    // 0 to 1 in .05 steps gives Steps = 20 bar steps. Pct shows .35 as "35 %".
                    Slider("Volume", GameSettings.MasterVolume, 0f, 1f, .05f, v => GameSettings.MasterVolume = v, Pct);
                    Toggle("3D sound for headphones (HRTF)", GameSettings.Binaural, v => GameSettings.Binaural = v,
                        "Steam Audio: you hear where the steps are. Switch off for speakers.");

                    Head("Controls");
                    // .2 to 3 in .1 steps gives Steps = 28.
                    Slider("Mouse sensitivity", GameSettings.MouseSensitivity, .2f, 3f, .1f, v => GameSettings.MouseSensitivity = v, X2);
                    Slider("Gamepad sensitivity", GameSettings.GamepadSensitivity, .2f, 3f, .1f, v => GameSettings.GamepadSensitivity = v, X2);
                    Toggle("Invert vertical look", GameSettings.InvertY, v => GameSettings.InvertY = v);

                    Head("Picture");
                    Slider("Brightness", GameSettings.Brightness, -1f, 1f, .1f, v => GameSettings.Brightness = v,
                        v => (v >= 0f ? "+" : "") + v.ToString("0.0"));
                    // 55 to 95 in 1-degree steps gives Steps = 40. The value label is rounded to
                    // whole degrees.
                    Slider("Field of view", GameSettings.Fov, 55f, 95f, 1f, v => GameSettings.Fov = v, v => Mathf.RoundToInt(v) + "°");
                    // This applies at once with Apply(true), the same call the resolution choice
                    // uses.
                    Toggle("Fullscreen", GameSettings.Fullscreen, v => { GameSettings.Fullscreen = v; GameSettings.Apply(true); });
                    Choice("Resolution", GameSettings.CurrentResolutionLabel(), d =>
                    {
                        // With an empty resolution list the change is ignored.
                        var res = Screen.resolutions;
                        if (res.Length == 0) return;
                        // A negative stored index counts as the last entry, and the double modulo
                        // wraps both ways. Example with 5 resolutions: index -1 and d = +1 gives
                        // (4+1) % 5 = 0. Index 0 and d = -1 gives ((-1 % 5) + 5) % 5 = 4.
                        int i = (((GameSettings.ResolutionIndex < 0 ? res.Length - 1 : GameSettings.ResolutionIndex) + d)
                            % res.Length + res.Length) % res.Length;
                        GameSettings.ResolutionIndex = i;
                        GameSettings.Apply(true);
                    });
                    // The label reads the live level from QualitySettings, not the stored
                    // GameSettings.Quality, and shows "-" when no levels exist.
                    Choice("Quality", QualitySettings.names.Length > 0 ? QualitySettings.names[QualitySettings.GetQualityLevel()] : "-", d =>
                    {
                        int n = QualitySettings.names.Length; if (n == 0) return;
                        // Adding n keeps the sum non-negative for d = -1. Example with 6 levels:
                        // level 0 stepped back gives (0 - 1 + 6) % 6 = 5.
                        GameSettings.Quality = (QualitySettings.GetQualityLevel() + d + n) % n;
                        GameSettings.Apply();
                    });
                    Toggle("Vertical sync", GameSettings.VSync, v => { GameSettings.VSync = v; GameSettings.Apply(); });

                    Head("Accessibility");
                    // The direction d is ignored, so every change sets On, or Off when it was
                    // already On. A mode other than On or Off therefore goes to On.
                    Choice("Sound captions", CaptionLabel(GameSettings.Captions), d =>
                        GameSettings.Captions = GameSettings.Captions == CaptionMode.On ? CaptionMode.Off : CaptionMode.On,
                        "For players who can't hear well: “[Footsteps]”. Speech is always shown.");
                    // 16 to 34 px in steps of 2 gives 9 bar steps, and the stored size is rounded
                    // to an int.
                    Slider("Caption size", GameSettings.CaptionSize, 16f, 34f, 2f, v => GameSettings.CaptionSize = Mathf.RoundToInt(v), v => Mathf.RoundToInt(v) + " px");
                    Toggle("Tone down shaking", GameSettings.ReduceShake, v => GameSettings.ReduceShake = v);
                    Toggle("Tone down narrowing vision", GameSettings.ReduceVignette, v => GameSettings.ReduceVignette = v);

                    Head("Game");
                    // Switches between the two languages whatever the direction, then clears the
                    // subtitles.
                    Choice("Language", Loc.Language == "cs" ? "Čeština" : "English",
                        _ => { Loc.SetLanguage(Loc.Language == "cs" ? "en" : "cs"); Subtitles.Clear(); });
                    Toggle("Calm winter", GameSettings.CalmWinter, v => GameSettings.CalmWinter = v,
                        "Longer nights and more wood, matches and salt – for those who mainly want the story.");
                    Btn("Back", Back);
                    break;

                // These pages hold only the Back row. Their content is drawn by DrawControls or
                // DrawCredits above the list.
                case Page.Controls:
                case Page.Credits:
                    Btn("Back", Back);
                    break;
            }
        }

        private static string Pct(float v) => Mathf.RoundToInt(v * 100f) + " %";
        private static string X2(float v) => v.ToString("0.0") + "×";
        /// <summary>
        /// Any mode other than On and Off is labelled "With direction".
        /// </summary>
        private static string CaptionLabel(CaptionMode m) =>
            m == CaptionMode.On ? "On" : m == CaptionMode.Off ? "Off" : "With direction";

        private void Btn(string label, Action a) => items.Add(new Item { Label = label, Activate = a });
        private void Head(string label) => items.Add(new Item { Label = label, Header = true });
        /// <summary>
        /// Both left, right and confirm flip the value captured at build time. The direction
        /// argument is ignored.
        /// </summary>
        private void Toggle(string label, bool value, Action<bool> set, string note = null)
            => items.Add(new Item
            {
                Label = label, Value = value ? "Yes" : "No", Note = note,
                Change = _ => set(!value), Activate = () => set(!value)
            });
        /// <summary>
        /// Confirm on a choice steps it forward by one, the same as pressing right.
        /// </summary>
        private void Choice(string label, string value, Action<int> change, string note = null)
            => items.Add(new Item { Label = label, Value = value, Note = note, Change = change, Activate = () => change(1) });
        /// <summary>
        /// Fill is the captured value mapped to 0..1 with InverseLerp. Change moves one step, snaps
        /// to the step grid and clamps. Example: volume .35 and d = +1 gives round(.40 / .05) × .05
        /// = .40. Brightness 0 on -1..1 has Fill .5.
        /// </summary>
        private void Slider(string label, float v, float min, float max, float step, Action<float> set, Func<float, string> fmt)
            => items.Add(new Item
            {
                Label = label, Value = fmt(v), Fill = Mathf.InverseLerp(min, max, v), Steps = Mathf.RoundToInt((max - min) / step),
                Change = d => set(Mathf.Clamp(Mathf.Round((v + d * step) / step) * step, min, max))
            });

        /// <summary>
        /// Walks from `from` in direction dir with wraparound and returns the first non-header row.
        /// It returns 0 on an empty list or one of only headers. Example on Settings: moving up
        /// from Volume starts at the "Sound" header at 0, skips it and wraps to the last row, Back.
        /// </summary>
        private int FirstSelectable(int from, int dir)
        {
            for (int k = 0; k < items.Count; k++)
            {
                // The double modulo keeps negative indices in range. Example with 18 rows: -1
                // becomes 17.
                int i = ((from + dir * k) % items.Count + items.Count) % items.Count;
                if (!items[i].Header) return i;
            }
            return 0;
        }

        // ---- input ----
        private void Update()
        {
            // The Esc that opened the pause menu this frame must not also close it as Back.
            if (Current == Page.None || openedFrame == Time.frameCount) return;
            // Rebuilt every frame so values shown and captured by the callbacks match settings
            // changed elsewhere, such as by a mouse click in OnGUI.
            Build();
            if (items.Count == 0) return;

            // A positive NavY moves focus to the previous row. The search starts one row in that
            // direction and keeps going the same way past headers.
            if (Controls.NavY != 0)
            {
                mouseMode = false;
                focus = FirstSelectable(focus - Controls.NavY, -Controls.NavY);
                Click();
            }
            // Keeps focus inside the list if it points past the end of a shorter page.
            focus = Mathf.Clamp(focus, 0, items.Count - 1);
            Item it = items[focus];

            // At most one action runs per frame: a change wins over confirm, and confirm wins over
            // back.
            if (Controls.NavX != 0 && it.Change != null)
            {
                it.Change(Controls.NavX);
                Click();
                GameSettings.Apply();                 // volume/brightness right away
            }
            else if (Controls.MenuConfirm && it.Activate != null)
            {
                Click();
                it.Activate();
                // Current is checked after Activate, so a button that left Settings, such as Back,
                // does not apply again here.
                if (Current == Page.Settings) GameSettings.Apply();
            }
            else if (Controls.MenuBack)
            {
                Click();
                Back();
            }

            if (Controls.PointerMoved) mouseMode = true;
            // Uses unscaled time, so scrolling still eases while Time.timeScale is 0. At 60 fps
            // each frame closes about a sixth of the remaining gap.
            scroll = Mathf.Lerp(scroll, scrollTarget, Time.unscaledDeltaTime * 10f);
        }

        /// <summary>
        /// Plays a page-flip sound at .25 volume with pitch between 1.1 and 1.3. Any picked name
        /// containing "bookFlip0" is replaced by "bookFlip1".
        /// </summary>
        private static void Click() => Sfx.Play2D(Sfx.Variant("bookFlip", 3).Replace("bookFlip0", "bookFlip1"), .25f, UnityEngine.Random.Range(1.1f, 1.3f));

        // ---- drawing ----
        private void Styles()
        {
            // Runs once. Later calls return as soon as titleSt exists.
            if (titleSt != null) return;
            hand = Resources.Load<Font>("Fonts/Caveat");
            white = Texture2D.whiteTexture;
            titleSt = new GUIStyle(GUI.skin.label) { font = hand, fontSize = 120, alignment = TextAnchor.UpperLeft };
            titleSt.normal.textColor = new Color(.97f, .80f, .52f);
            itemSt = new GUIStyle(GUI.skin.label) { font = hand, fontSize = 40, alignment = TextAnchor.MiddleLeft };
            itemSt.normal.textColor = new Color(.86f, .84f, .80f);
            itemSel = new GUIStyle(itemSt); itemSel.normal.textColor = new Color(1f, .86f, .6f);
            headerSt = new GUIStyle(itemSt) { fontSize = 26 };
            headerSt.normal.textColor = new Color(.62f, .70f, .8f);
            headerSt.alignment = TextAnchor.LowerLeft;
            valueSt = new GUIStyle(itemSt) { alignment = TextAnchor.MiddleRight };
            noteSt = new GUIStyle(GUI.skin.label) { fontSize = 15, wordWrap = true };
            noteSt.normal.textColor = new Color(.72f, .74f, .78f);
            smallSt = new GUIStyle(GUI.skin.label) { fontSize = 16, alignment = TextAnchor.LowerLeft, wordWrap = true };
            smallSt.normal.textColor = new Color(.75f, .76f, .80f);
            bodySt = new GUIStyle(GUI.skin.label) { fontSize = 18, wordWrap = true, richText = true };
            bodySt.normal.textColor = new Color(.9f, .89f, .85f);
        }

        private void OnGUI()
        {
            if (Current == Page.None) return;
            Styles();
            GUI.depth = -10;
            float W = Screen.width, H = Screen.height;
            // Scales everything to a 1080 px tall reference, clamped to .6–1.6. Example: 720 px
            // gives .667, and 2160 px gives 2, clamped to 1.6.
            float s = Mathf.Clamp(H / 1080f, .6f, 1.6f);
            titleSt.fontSize = Mathf.RoundToInt(120 * s);
            // Settings uses smaller text, and smaller rows below, to fit its long list.
            itemSt.fontSize = itemSel.fontSize = valueSt.fontSize = Mathf.RoundToInt((Current == Page.Settings ? 30 : 42) * s);
            headerSt.fontSize = Mathf.RoundToInt(26 * s);

            // The sub-pages get a wider column for their tables and text.
            float colW = Current == Page.Settings || Current == Page.Controls || Current == Page.Credits ? W * .62f : W * .42f;
            // The wash: darkens the left side behind the menu
            if (wash == null)
            {
                wash = new Texture2D(256, 1, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
                for (int i = 0; i < 256; i++)
                {
                    // A smoothstep fade: alpha .85 at the left edge falls to 0 at the right.
                    // Example: t = .5 gives .85 × (1 - .5) = .425.
                    float t = i / 255f; float a = 0.85f * (1f - t * t * (3f - 2f * t));
                    wash.SetPixel(i, 0, new Color(.02f, .03f, .06f, a));
                }
                wash.Apply();
            }
            // Stretched to 1.25× the column width, so the fade ends beyond the text.
            GUI.DrawTexture(new Rect(0, 0, colW * 1.25f, H), wash);
            // The pause page also dims the whole screen behind the menu.
            if (Current == Page.Pause)
            {
                GUI.color = new Color(0, 0, 0, .45f);
                GUI.DrawTexture(new Rect(0, 0, W, H), white);
            }
            GUI.color = Color.white;

            float x = 90f * s, y = 70f * s;
            if (Current == Page.Main || Current == Page.Pause)
            {
                GUI.Label(new Rect(x, y, W, 160f * s), Loc.T("The Cottage"), titleSt);
                y += 150f * s;
                // A new style is built every OnGUI call, copied from itemSt at its scaled size.
                var sub = new GUIStyle(itemSt) { fontSize = Mathf.RoundToInt(28 * s) };
                sub.normal.textColor = new Color(.8f, .82f, .86f);
                GUI.Label(new Rect(x + 6f, y, W * .4f, 40f * s), Loc.T(Current == Page.Pause ? "The night is waiting." : "Someone's knocking."), sub);
                y += 110f * s;
            }
            else
            {
                var t2 = new GUIStyle(titleSt) { fontSize = Mathf.RoundToInt(72 * s) };
                GUI.Label(new Rect(x, y, W, 100f * s), Loc.T(Current == Page.Settings ? "Settings" : Current == Page.Controls ? "Controls" : "Credits"), t2);
                y += 110f * s;
            }

            // the long pages (controls, credits) appear above the list
            if (Current == Page.Controls) { DrawControls(x, y, colW - x - 40f * s, s); y = H - 120f * s; }
            // Both long pages push the list down to a fixed spot near the bottom, leaving only the
            // Back row below them.
            if (Current == Page.Credits) { DrawCredits(x, y, colW - x - 40f * s, H - y - 140f * s, s); y = H - 120f * s; }

            // the list of items with a scroll
            rects.Clear();
            float rowH = (Current == Page.Settings ? 44f : 62f) * s;
            float listTop = y;
            float listBot = H - 70f * s;
            // selY becomes the focused row's offset from the list top. Headers count 1.1 rows, as
            // they are drawn.
            float selY = 0f, accTop = 0f;
            for (int i = 0; i < items.Count; i++)
            {
                if (i == focus) selY = accTop;
                accTop += items[i].Header ? rowH * 1.1f : rowH;
            }
            float visible = listBot - listTop;
            // Keeps the focused row at least two rows above the bottom and one row below the top.
            // Example: visible 600, rowH 44, selY 600 gives 600 > 512, so scrollTarget = 600 - 600
            // + 88 = 88.
            if (selY - scrollTarget > visible - rowH * 2f) scrollTarget = selY - visible + rowH * 2f;
            if (selY - scrollTarget < rowH) scrollTarget = Mathf.Max(0f, selY - rowH);
            float top = listTop - scroll;

            // valX is used as the row width. Settings sizes it from the column, and other pages
            // from the scale.
            float valX = Current == Page.Settings ? colW * .82f : 520f * s;
            // The group clips rows outside the list area and makes coordinates inside it relative,
            // which is why rects adds listTop back.
            GUI.BeginGroup(new Rect(0, listTop, W, visible));
            float ry = top - listTop;
            for (int i = 0; i < items.Count; i++)
            {
                Item it = items[i];
                float h = it.Header ? rowH * 1.1f : rowH;
                Rect r = new Rect(x, ry, valX, h);
                rects.Add(new Rect(r.x, r.y + listTop, r.width, r.height));
                if (it.Header)
                {
                    GUI.Label(r, Loc.T(it.Label).ToUpperInvariant(), headerSt);
                    ry += h;
                    continue;
                }
                bool sel = i == focus;
                Event e = Event.current;
                // The hit area reaches 20 px past each side of the row.
                Rect hit = new Rect(r.x - 20, r.y, r.width + 40, r.height);
                if (e.type == EventType.MouseMove && hit.Contains(e.mousePosition) && focus != i)
                {
                    focus = i; mouseMode = true;
                }
                if (sel)
                {
                    GUI.color = new Color(1f, .8f, .5f, .12f);
                    GUI.DrawTexture(new Rect(r.x - 16f, r.y + 4f, r.width + 32f, r.height - 8f), white);
                    GUI.color = new Color(1f, .8f, .5f, .9f);
                    GUI.DrawTexture(new Rect(r.x - 16f, r.y + 8f, 4f, r.height - 16f), white);
                    GUI.color = Color.white;
                }
                // With a value the label takes 60% of the row. Without one it may run 200 scaled
                // px past the row.
                GUI.Label(new Rect(r.x, r.y, it.Value != null ? r.width * .6f : r.width + 200f * s, r.height),
                    Loc.T(it.Label), sel ? itemSel : itemSt);
                if (it.Value != null)
                {
                    // The value, with the slider bar if there is one, fills the right 45% of the
                    // row.
                    Rect vr = new Rect(r.x + r.width * .55f, r.y, r.width * .45f, r.height);
                    if (it.Fill >= 0f)
                    {
                        // the slider
                        Rect bar = new Rect(vr.x, vr.center.y - 3f * s, vr.width * .58f, 6f * s);
                        GUI.color = new Color(1, 1, 1, .18f); GUI.DrawTexture(bar, white);
                        GUI.color = sel ? new Color(1f, .82f, .55f) : new Color(.85f, .85f, .85f);
                        GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * it.Fill, bar.height), white);
                        GUI.color = Color.white;
                        // A press on the bar's span anywhere in the row's height moves the slider
                        // to that point.
                        if (e.type == EventType.MouseDown && new Rect(bar.x, r.y, bar.width, r.height).Contains(e.mousePosition))
                        {
                            float f = (e.mousePosition.x - bar.x) / bar.width;
                            // The gap between the click and the current fill becomes a count of
                            // single steps, at the slider's own steps per bar width. For example,
                            // the volume's 20 steps, fill .5 clicked at .8, give round(.3 × 20) = 6
                            // steps up.
                            int steps = Mathf.RoundToInt((f - it.Fill) * it.Steps);
                            // Each step rebuilds the list, so the next Change starts from the new
                            // value. The row is fetched again by index because the old Item object
                            // is stale.
                            for (int k = 0; k < Math.Abs(steps); k++) { it.Change(Math.Sign(steps)); Build(); it = items[i]; }
                            GameSettings.Apply();
                            // Marking the event used stops later rows in this loop, and the click
                            // test below, from handling the same press.
                            e.Use();
                        }
                    }
                    // The focused value gets ‹ › marks and a style copy in the selected color.
                    GUI.Label(vr, (sel ? "‹  " : "") + Loc.T(it.Value) + (sel ? "  ›" : ""),
                        sel ? new GUIStyle(valueSt) { normal = { textColor = itemSel.normal.textColor } } : valueSt);
                }
                if (sel && it.Note != null)
                {
                    noteSt.fontSize = Mathf.RoundToInt(15 * s);
                    // The note is drawn to the right of the row, two rows tall, only while its row
                    // is focused.
                    GUI.Label(new Rect(r.x + valX + 30f * s, r.y + 6f, W - (r.x + valX + 60f * s), r.height * 2f), Loc.T(it.Note), noteSt);
                }
                // Clicks on sliders are handled by the bar above, so this test covers only
                // non-slider rows.
                if (e.type == EventType.MouseDown && e.button == 0 && hit.Contains(e.mousePosition) && it.Fill < 0f)
                {
                    focus = i; Click();
                    if (it.Change != null && it.Value != null)
                    {
                        // the left part of the value steps back, the rest forward
                        bool left = e.mousePosition.x < r.x + r.width * .78f && e.mousePosition.x > r.x + r.width * .55f;
                        // Example: row at x = 90 with width 500 steps back for clicks between x =
                        // 365 and 480. Clicks on the label or the far right step forward.
                        it.Change(left ? -1 : 1);
                    }
                    else it.Activate?.Invoke();
                    // Applied at once, so fullscreen, quality and the rest take effect on the
                    // click.
                    GameSettings.Apply();
                    e.Use();
                }
                ry += h;
            }
            GUI.EndGroup();

            // the hint on the bottom line
            smallSt.fontSize = Mathf.RoundToInt(16 * s);
            // The hint follows the device last used.
            string hint = Controls.UsingGamepad
                ? Loc.T("D-pad – choose · A – confirm · ◀ ▶ – change · B – back")
                : Loc.T("Arrows / mouse – choose · Enter – confirm · ← → – change · Esc – back");
            GUI.Label(new Rect(x, H - 56f * s, W * .6f, 40f * s), hint, smallSt);
            // The main page also shows a right-aligned footer line next to the hint.
            if (Current == Page.Main)
            {
                var h2 = new GUIStyle(smallSt) { alignment = TextAnchor.LowerRight };
                GUI.Label(new Rect(W * .4f, H - 56f * s, W * .6f - 40f * s, 40f * s), Loc.T("Seven nights · headphones recommended · BrateLor"), h2);
            }
        }

        /// <summary>
        /// Draws a fixed table of actions with their keyboard and gamepad inputs. Every cell, key
        /// names included, goes through Loc.T.
        /// </summary>
        private void DrawControls(float x, float y, float width, float s)
        {
            bodySt.fontSize = Mathf.RoundToInt(19 * s);
            string[,] rows = {
                { "Walk / look", "WASD + mouse", "left stick / right stick" },
                { "Use (tap) / hold", "E", "A" },
                { "Crouch", "C / Ctrl", "R3" },
                { "Lamp: wick down / up", "F", "X" },
                { "Notebook / turn pages", "Tab, A / D", "Y, LB / RB" },
                { "Call out into the dark", "Q", "LB" },
                { "At the door: question cards", "1–9", "D-pad + X" },
                { "At the door: lift the bar and open", "hold E", "hold A" },
                { "Step back from the door", "Esc", "B" },
                { "Pause", "Esc", "Start" },
            };
            // Column widths are 46%, 25% and 32.5% of width, with the third set as c2 × 1.3.
            float c1 = width * .46f, c2 = width * .25f;
            float rowH = 34f * s;
            var head = new GUIStyle(bodySt) { fontStyle = FontStyle.Bold };
            head.normal.textColor = new Color(.62f, .70f, .80f);
            GUI.Label(new Rect(x + c1, y, c2, rowH), Loc.T("Keyboard + mouse"), head);
            GUI.Label(new Rect(x + c1 + c2, y, c2 * 1.3f, rowH), Loc.T("Gamepad"), head);
            y += rowH;
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                GUI.Label(new Rect(x, y, c1, rowH), Loc.T(rows[i, 0]), bodySt);
                GUI.Label(new Rect(x + c1, y, c2, rowH), Loc.T(rows[i, 1]), bodySt);
                GUI.Label(new Rect(x + c1 + c2, y, c2 * 1.3f, rowH), Loc.T(rows[i, 2]), bodySt);
                y += rowH;
            }
        }

        /// <summary>
        /// The text is word-wrapped into the given box, with no scrolling of its own.
        /// </summary>
        private void DrawCredits(float x, float y, float width, float height, float s)
        {
            bodySt.fontSize = Mathf.RoundToInt(18 * s);
            GUI.Label(new Rect(x, y, width, height), Loc.Language == "cs" ? CreditsCs : CreditsEn, bodySt);
        }
    }
}
