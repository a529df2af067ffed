using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    /// <summary>
    /// Dveře do chalupy se závorou. Hráč u nich mluví s návštěvou, otevírá je zvednutím závory
    /// a drží závoru, když se někdo do dveří opře.
    /// </summary>
    public sealed class DoorInteractable : Interactable
    {
        public Transform Hinge;
        public float OpenAngle = -75f;
        /// <summary>Úhel škvírky, o který se dveře pootevřou při zvedání závory.</summary>
        public float CrackAngle = -14f;
        public Transform Bar;
        /// <summary>Autopilot drží závoru za hráče.</summary>
        public static bool AutopilotHoldsBar;
        const float LiftSeconds = 0.8f;
        const float CrackSeconds = 1.6f;

        /// <summary>Hráč stojí před dveřmi a může do nich mluvit.</summary>
        public static bool AtDoor { get; private set; }

        readonly List<System.Action> cardActions = new List<System.Action>();
        readonly List<string> cardTexts = new List<string>();
        float openUntil;
        float openHold;
        float nextThud;
        bool cracking;
        bool pushAnnounced;
        bool submitTyped;

        GUIStyle cardSt, titleSt, smallSt;
        GUIStyle sayField;
        Font hand;
        Texture2D paper, card;
        Quaternion barClosed;

        /// <summary>
        /// Null whenever the night runner or its state is missing, so every caller below must
        /// handle a null encounter.
        /// </summary>
        DoorEncounter Encounter => Night && Night.State != null ? Night.State.Current : null;

        public static DoorInteractable Instance { get; private set; }
        void Awake() { Instance = this; }
        /// <summary>
        /// AtDoor and the walking it blocks are static and outlive this instance, so both are
        /// cleared here or the next scene would start out "at the door", unable to walk.
        /// </summary>
        void OnDestroy() { if (Instance == this) Instance = null; if (AtDoor) FirstPersonController.MoveBlocked = false; AtDoor = false; }
        /// <summary>
        /// The bar's rotation is always set relative to this captured pose, so the scene must place
        /// the bar closed.
        /// </summary>
        void Start() { if (Bar) barClosed = Bar.localRotation; }

        /// <summary>
        /// Order matters: a push outranks everything, a visitor you can talk to outranks being
        /// outside, and shutting outranks opening.
        /// </summary>
        public override string Prompt
        {
            get
            {
                if (!Night || Night.State == null) return null;
                var e = Encounter;
                if (e != null && e.IsPushing) return Loc.T("Hold the bar");
                if (e != null && e.CanInteract) return Loc.T("Step to the door");
                if (PlayerOut) return null;
                if (heldOpen) return Loc.T("Shut the door");
                return Loc.F("Lift the bar and open (hold {0})", Controls.UseName);
            }
        }

        public bool IsOpen => heldOpen || Time.time < openUntil;
        bool heldOpen;
        float heldOpenSince;

        /// <summary>Jsou dveře ručně otevřené (ne otevřené hostovi)?</summary>
        public bool OpenedByHand { get; private set; }

        /// <summary>Hráč je v noci venku.</summary>
        static bool PlayerOut => GameFlow.Instance != null && GameFlow.Instance.OutAtNight;

        /// <summary>Nech dveře otevřené, dokud je někdo nezavře.</summary>
        public void KeepOpen() { heldOpen = true; heldOpenSince = Time.time; }

        public void OpenByHand()
        {
            heldOpen = true;
            heldOpenSince = Time.time;
            OpenedByHand = true;
        }

        /// <summary>Zavře za hráčem dveře, pokud jsou otevřené.</summary>
        public void ShutBehind()
        {
            // Returns when the door is already shut, so no close sound plays for nothing.
            if (!heldOpen && Time.time >= openUntil) return;
            heldOpen = false;
            openUntil = 0;
            OpenedByHand = false;
            AudioDirector.DoorClose(transform.position);
        }

        public override void Use()
        {
            var enc = Encounter;
            // Venku se dveře neovládají.
            if (PlayerOut) return;
            // Otevřené dveře bez návštěvy, se kterou jde mluvit, se zavřou.
            if (heldOpen)
            {
                // With a visitor you can talk to, a held-open door does not shut; Use falls
                // through and steps to the door instead.
                if (enc == null || !enc.CanInteract) { Shut(false); return; }
            }
            // The AtDoor check keeps a second Use from re-entering while already at the door.
            if (enc == null || !enc.CanInteract || AtDoor) return;
            AtDoor = true;
            FirstPersonController.MoveBlocked = true;
        }

        void Leave()
        {
            StopTyping();
            AtDoor = false;
            FirstPersonController.MoveBlocked = false;
        }

        /// <summary>Vedle karet jde do dveří napsat odpověď vlastními slovy.</summary>
        public bool Typing { get; private set; }
        string typed = "";

        void StartTyping()
        {
            if (Typing) return;
            Typing = true;
            typed = "";
            submitTyped = false;
            FirstPersonController.InputBlocked = true;
        }

        void StopTyping()
        {
            if (!Typing) return;
            Typing = false;
            submitTyped = false;
            // Vrať hráči ovládání, jen když noc běží a hra není pozastavená.
            var g = GameFlow.Instance;
            // Input stays blocked while paused or outside the night, because another screen owns
            // it then.
            if (g == null || (g.State == FlowState.Night && !g.Paused))
                FirstPersonController.InputBlocked = false;
        }

        /// <summary>Odpověď hráče jeho vlastními slovy – jako by sám k dveřím mluvil.
        /// Rozpozná ji mezi otázkami, které návštěva zná; na už položenou otázku nic nového nepřijde.</summary>
        public SpeechKind Say(string text)
        {
            var enc = Encounter;
            if (enc == null || !enc.CanInteract || string.IsNullOrWhiteSpace(text))
                return SpeechKind.Nothing;
            text = text.Trim();
            var s = Night.State;

            // Dostupné otázky, které tahle návštěva zná, podle Id.
            var byId = new Dictionary<string, Question>();
            // The matcher matches against Ids. Questions this visitor has no text for are left out.
            foreach (var q in s.AvailableQuestions())
            {
                var t = q.TextFor(enc.Visitor);
                if (t != null) byId[q.Id] = q;
            }

            var m = SpeechMatcher.Match(text, byId.Keys);
            GameJournal.Note($"U dveří řekl vlastními slovy: „{text}“ → {m.Kind} {m.QuestionId}");

            var echo = Loc.T("You say:") + " „" + text + "“  —  ";
            switch (m.Kind)
            {
                case SpeechKind.Question:
                {
                    // A repeated question changes nothing and reports Nothing. The cards hide it
                    // instead.
                    if (enc.HasAsked(m.QuestionId))
                    {
                        Subtitles.ShowRaw(echo + Loc.T("You asked that already. Nothing new comes back."), 5f);
                        return SpeechKind.Nothing;
                    }
                    Ask(byId[m.QuestionId], text);
                    return SpeechKind.Question;
                }
                case SpeechKind.Refuse:
                    Decide(Decision.Refuse);
                    return SpeechKind.Refuse;
                case SpeechKind.Gift:
                    // The cards drop the gift option when supplies run out. Typed words can still
                    // ask for it, hence this check.
                    if (!s.Supplies.HasGift)
                    {
                        Subtitles.ShowRaw(echo + Loc.T("But there is no bread and salt left to put on the threshold."), 5f);
                        return SpeechKind.Nothing;
                    }
                    Decide(Decision.Gift);
                    return SpeechKind.Gift;
                default:
                {
                    Subtitles.ShowRaw(echo + Loc.T("Silence behind the door."), 5f);
                    return SpeechKind.Nothing;
                }
            }
        }

        /// <summary>Hráč stojí dost blízko dveřím, aby je mohl podepřít.</summary>
        bool PlayerNear()
        {
            var cam = Camera.main;
            if (cam == null) return false;
            // Squared distance avoids a square root: 2.2 m gives 4.84.
            return (cam.transform.position - transform.position).sqrMagnitude < 2.2f * 2.2f;
        }

        void Update()
        {
            var enc = Encounter;

            // A held Use key does not count while input is blocked (typing, pause), so typing E
            // cannot lift the bar.
            bool holding = Controls.UseHeld && !FirstPersonController.InputBlocked;
            // Unlike AtDoor, this also counts looking at the door, so it can be opened without
            // stepping up first.
            bool atDoor = AtDoor
                || PlayerInteractor.Focus == this;  // když prompt svítí, musí jít i otevřít

            // Host zmizel (ticho, odešel, vyřešen jinak) – nestůj u prázdných dveří.
            if (AtDoor && (enc == null || !enc.CanInteract))
                Leave();

            if (Typing)
            {
                // Back is consumed so cancelling the typing does not also leave the door or open
                // the pause menu.
                if (Controls.BackPressed) { StopTyping(); GameFlow.ConsumeBack(); }
                // Enter odešle napsaný text, ne právě zvolenou kartu. Odeslání nastaví OnGUI, provede se tady.
                else if (submitTyped)
                {
                    // The text is copied before StopTyping, so Say runs with input already
                    // restored. If Say leaves the door, its StopTyping is then a no-op.
                    var say = typed;
                    StopTyping();
                    Say(say);
                }
            }
            else
            {
                // Enter na klávesnici otevře psaní vlastních slov.
                if (AtDoor && !FirstPersonController.InputBlocked
                    && !Controls.UsingGamepad
                    && (Keyboard.current?.enterKey.wasPressedThisFrame == true
                        || Keyboard.current?.numpadEnterKey.wasPressedThisFrame == true))
                { StartTyping(); }
                else if (AtDoor && Controls.BackPressed) { Leave(); GameFlow.ConsumeBack();
                    Subtitles.Show("You step back from the door and keep quiet.", 3f); }
            }

            // Skipped while typing, so number keys go into the text field instead of choosing
            // cards.
            if (AtDoor && !FirstPersonController.InputBlocked) PickCard();

            float ourAngle = 0f;
            float doorJitter = 0f;

            if (enc != null && enc.IsPushing)
            {
                // Brute force: the pressure climbs while the bar stays down, then the door yields and the guest comes in.
                if (!pushAnnounced)
                {
                    pushAnnounced = true;
                    Subtitles.Show("Something leans on the door.", 4f);
                    BodyEffects.Spike(0.9f);
                }
                // Závoru drží hráč, když stojí u dveří a drží tlačítko, nebo autopilot.
                bool held = holding && PlayerNear() || AutopilotHoldsBar;
                // Reported every frame of the push. The non-push branch reports false, so a hold
                // never sticks.
                Night.State.HoldBar(held);
                // Hráč se o dveře opře.
                if (held) PlayerHands.Brace();
                // Rány do dveří.
                if (Time.time > nextThud)
                {
                    // Heavy knocks fall 0.55–0.95 s apart.
                    nextThud = Time.time + Random.Range(0.55f, 0.95f);
                    Sfx.PlayAt(Sfx.Variant("knock_heavy_", 5), transform.position - transform.forward * 0.2f,
                        1f, Random.Range(0.55f, 0.70f), 25f, 0f);
                    if (Random.value < 0.5f)
                        Sfx.PlayAt(Sfx.Variant("creak", 3).Replace("creak0", "creak2"),
                            transform.position, 0.5f, Random.Range(0.7f, 0.9f), 12f, 0f);
                }
                // Čím déle závoru nikdo nedrží, tím víc se dveře pootevřou.
                ourAngle = CrackAngle * LiftSeconds * (enc.UnheldPushSeconds / Mathf.Max(0.1f, enc.BarGraceSeconds));
                doorJitter = held ? 0.6f : 1.8f;
            }
            else
            {
                pushAnnounced = false;
                Night?.State?.HoldBar(false);
                // Otevřené dveře se samy zabouchnou, když si jich návštěva nevšimla, nebo po 20 s.
                if (heldOpen && !PlayerOut)
                {
                    bool visitorApproaching = enc != null && enc.Phase == EncounterPhase.Approaching;
                    // The 20 s run from heldOpenSince, which every way of opening resets.
                    if (visitorApproaching || Time.time - heldOpenSince > 20f) Shut(true);
                }
                // With a visitor you can talk to, holding works even on an open door. Without one,
                // it only works on a shut door.
                if (((enc != null && enc.CanInteract) || (enc == null || enc.Resolved) && !heldOpen) && holding && atDoor)
                {
                    float prev = openHold;
                    openHold += Time.deltaTime;
                    // The creak fires once, on crossing 0.25 s, the same moment the bar starts to
                    // rise.
                    if (prev < 0.25f && openHold >= 0.25f)
                        Sfx.PlayAt("creak1", transform.position, 0.6f, 1.25f, 10f);
                    // Timeline of one hold: 0–0.25 s nothing, 0.25–0.8 s bar lifts, 0.8 s door
                    // cracks, 2.4 s door opens.
                    if (openHold >= LiftSeconds && !cracking)   // the crack is open – the latch is up, but the door fights back
                    {
                        cracking = true;
                        AudioDirector.DoorOpen(transform.position);
                        Subtitles.Show("The door opens a crack. The cold pours in.", 3f);
                    }
                    if (openHold >= LiftSeconds + CrackSeconds)
                    {
                        // Reset before deciding, so the next hold starts again from zero.
                        openHold = 0f;
                        cracking = false;
                        if (enc != null && enc.CanInteract) Decide(Decision.Open);
                        else { OpenByHand(); GameJournal.Note("Otevřel dveře (bez návštěvy)."); }
                    }
                    PlayerHands.Reach(0.2f);
                }
                else if (openHold > 0)
                {
                    // Letting go before the crack resets silently. Only a crack that was already
                    // open plays the close.
                    if (cracking)   // the bar went down halfway – the door was not opened
                    {
                        AudioDirector.DoorClose(transform.position);
                        Subtitles.Show("You push the door shut and drop the bar back.", 3f);
                    }
                    openHold = 0f;
                    cracking = false;
                }

                if (cracking)   // the door gives way slowly while the bar is being lifted
                    ourAngle = CrackAngle * Mathf.Clamp01((openHold - LiftSeconds) / CrackSeconds);
            }

            // A fully open door overrides any push or crack angle.
            if (Time.time < openUntil || heldOpen) ourAngle = OpenAngle;   // otevřené dveře jsou dokořán

            if (Hinge)
            {
                // Perlin output is shifted to centre on zero, so the jitter spans ±doorJitter
                // degrees.
                float jit = doorJitter > 0 ? (Mathf.PerlinNoise(Time.time * 14f, 0.2f) - 0.5f) * doorJitter * 2f : 0f;
                var target = Quaternion.Euler(0f, ourAngle + jit, 0f);
                // Do plného otevření se dveře houpou pomaleji.
                float speed = ourAngle == OpenAngle ? 3f : 6f;
                // Lerping by deltaTime × speed eases in. It never quite reaches the target and
                // depends on frame rate.
                Hinge.localRotation = Quaternion.Slerp(Hinge.localRotation, target, Time.deltaTime * speed);
            }
            if (Bar)
            {
                // when it is being used, the bar follows the hold completely; left alone, it comes down on its own
                float lift = openHold >= 0.25f || Time.time < openUntil || heldOpen ? Mathf.Clamp01((openHold - 0.25f) / 0.55f) : 0f;
                if (Time.time < openUntil || heldOpen) lift = 1f;   // the bar stays up for as long as the door stays open
                Bar.localRotation = barClosed * Quaternion.Euler(0f, 0f, 70f * lift);
            }

            if (Night != null && Night.State != null)
                Night.State.Heat.DoorOpen = Time.time < openUntil || cracking || heldOpen;
        }

        /// <summary>Zavře dveře, co byly otevřené hostovi nebo ručně.</summary>
        void Shut(bool draught)
        {
            heldOpen = false;
            openUntil = 0f;
            OpenedByHand = false;
            AudioDirector.DoorClose(transform.position);
            if (draught)
            {
                Sfx.PlayAt(Sfx.Variant("knock_heavy_", 5), transform.position, 0.8f, 0.7f, 20f);
                Subtitles.Show("The draught slams the door shut.", 3f);
            }
            else Subtitles.Show("You push the door shut and drop the bar back.", 3f);
        }

        /// <summary>The door swings open for a few seconds on its own.</summary>
        public void SwingOpen(float seconds = 4f) { openUntil = Time.time + seconds; }

        void Decide(Decision d)
        {
            // When the night state rejects the decision, nothing changes, and the player stays at
            // the door.
            if (!Night.State.Decide(d)) return;
            // Opening for a guest is not "by hand".
            if (d == Decision.Open) { heldOpen = true; heldOpenSince = Time.time; OpenedByHand = false; }
            if (d == Decision.Refuse) Subtitles.Show("You shout: \"Go away! I'm not opening.\"", 3f);
            if (d == Decision.Gift) Subtitles.Show("You put bread and salt on the threshold.", 3f);
            Leave();
        }

        /// <summary>
        /// Rebuilt on every call in a fixed order: unasked questions, refuse, then the gift. Refuse
        /// is always present, so a live encounter never gives an empty list.
        /// </summary>
        void BuildCards()
        {
            cardActions.Clear();
            cardTexts.Clear();
            var enc = Encounter;
            if (enc == null) return;
            var s = Night.State;

            foreach (var q in s.AvailableQuestions())
            {
                if (enc.HasAsked(q.Id)) continue;
                var t = q.TextFor(enc.Visitor);
                if (t == null) continue;
                // Each lambda captures its own question.
                var question = q;
                cardTexts.Add("„" + Loc.T(t) + "“");
                cardActions.Add(() => Ask(question));
            }

            cardTexts.Add(Loc.T("Refuse – \"Go away!\""));
            cardActions.Add(() => Decide(Decision.Refuse));

            if (s.Supplies.HasGift)
            {
                cardTexts.Add(Loc.F("Leave bread and salt on the threshold ({0}/{1})", s.Supplies.Bread, s.Supplies.Salt));
                cardActions.Add(() => Decide(Decision.Gift));
            }
        }

        /// <summary>Karty se zvolí klávesami 1–9, gamepadem D-padem a X.</summary>
        int selected;
        void PickCard()
        {
            BuildCards();
            if (cardActions.Count == 0) return;
            if (Controls.NavY != 0)   // D-pad walks the cards
            { selected = ((selected - Controls.NavY) + cardActions.Count) % cardActions.Count; AudioDirector.Page(); }
            // Asking a question removes its card, so the index is clamped to the shorter list.
            selected = Mathf.Clamp(selected, 0, cardActions.Count - 1);
            int idx = Controls.CardNumberPressed();
            // A number key wins over the confirm button.
            if (idx < 0 && Controls.CardConfirm) idx = selected;   // X on the highlighted card
            if (idx >= 0 && idx < cardActions.Count)
            {
                AudioDirector.Page();
                cardActions[idx]();
            }
        }

        void Ask(Question q, string ownWords = null)
        {
            var s = Night.State;
            var enc = Encounter;
            // Falls back to the general text when the visitor has none, or when no encounter is
            // current.
            var fallback = enc == null ? q.Text : (q.TextFor(enc.Visitor) ?? q.Text);
            var echo = ownWords ?? Loc.T(fallback);
            string answer = s.Ask(q);
            // A null answer means no reply: no voice and no subtitle.
            if (answer != null && enc != null)
                AudioDirector.Voice(enc.Visitor.VoiceId, q.Id, 0.95f);
            if (answer != null)
                Subtitles.ShowRaw(Loc.T("You ask:") + " „" + echo + "“  —  " + Loc.T("Voice behind the door:") + " „" + Loc.T(answer) + "“", 7f);
            // Asking can end or replace the encounter, so the reference is compared before and
            // after.
            if (Encounter != enc)
            {
                Subtitles.Show("The voice falls silent.", 4f);
                Leave(); // host hotový / odešel – nestůj dál u prázdných dveří
            }
        }

        void OnGUI()
        {
            if (!AtDoor || Encounter == null) return;

            // Styles are built lazily here because GUI.skin is only usable inside OnGUI.
            if (cardSt == null)   // karty jsou psané rukou
            {
                hand = Resources.Load<Font>("Fonts/Caveat");
                cardSt = new GUIStyle(GUI.skin.label) { font = hand, fontSize = 25, wordWrap = true, alignment = TextAnchor.MiddleLeft };
                cardSt.normal.textColor = new Color(0.16f, 0.12f, 0.10f);
                titleSt = new GUIStyle(cardSt) { fontSize = 30, alignment = TextAnchor.UpperLeft };
                smallSt = new GUIStyle(GUI.skin.label) { fontSize = 14, wordWrap = true };
                smallSt.normal.textColor = new Color(0.32f, 0.27f, 0.22f);
                paper = Solid(new Color(0.84f, 0.78f, 0.64f));
                card = Solid(new Color(0.93f, 0.89f, 0.8f));
            }

            // OnGUI runs several times a frame, so the list is rebuilt each time. The selection
            // itself only moves in Update.
            BuildCards();
            float w = Mathf.Min(470f, Screen.width * 0.36f);
            float x = Screen.width - w - 28f;
            float cardH = 40f;
            // 120 px of frame plus 46 px per card: 4 cards → 304 px.
            float h = 120f + cardTexts.Count * (cardH + 6f);
            float top = Screen.height - h - 22f;

            var r = new Rect(x, top, w, h);
            PaperArt.DrawPage(r);

            GUI.Label(new Rect(r.x + 18, r.y + 10, w - 36, 40), Loc.T("At the door"), titleSt);

            float y = r.y + 54f;
            for (int i = 0; i < cardTexts.Count; i++)
            {
                var cr = new Rect(r.x + 14f + (i % 2) * 6f, y, w - 34f, cardH);
                // natočené karty – nepůsobí jako seznam, ale jako lístky nahozené na stůl
                var prev = GUI.matrix;
                // Cards tilt -0.8°, 0°, 0.8° in a repeating cycle.
                GUIUtility.RotateAroundPivot((i % 3 - 1) * 0.8f, cr.center);
                bool sel = i == selected;
                if (sel)   // zvýrazněná karta je vytažená dopředu
                {
                    GUI.color = new Color(1f, 0.93f, 0.75f);
                    cr.x -= 8f;
                }
                GUI.color = new Color(0, 0, 0, 0.25f);
                GUI.DrawTexture(new Rect(cr.x + 3, cr.y + 3, cr.width, cr.height), Texture2D.whiteTexture); // vržený stín
                GUI.color = sel ? new Color(1f, 0.93f, 0.75f) : Color.white;
                GUI.DrawTexture(cr, PaperArt.Card);
                GUI.color = Color.white;
                GUI.Label(new Rect(cr.x + 10, cr.y, cr.width - 16, cr.height),
                    (sel ? "▸ " : "") + (i + 1) + "   " + cardTexts[i], cardSt);
                // Restoring the matrix keeps the rotations from adding up across cards.
                GUI.matrix = prev;
                y += cardH + 6f;
            }

            GUI.Label(new Rect(r.x + 18, r.yMax - 58f, w - 36, 54f),
                Controls.UsingGamepad
                    ? Loc.T("D-pad + X · hold A – open · B – step back")
                    : Loc.T("1–9 · Enter – your own words · hold E – open · Esc – step back"), smallSt);

            if (Typing)
            {
                var e = Event.current;
                // Submit on key-down only.
                if (e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter))
                {
                    // The actual Say() runs in Update(), not inside OnGUI.
                    if (typed.Trim().Length > 0) submitTyped = true;
                    e.Use();
                }

                if (sayField == null)
                {
                    sayField = new GUIStyle(GUI.skin.textField) { font = hand, fontSize = 25,
                        alignment = TextAnchor.MiddleLeft };
                    // Tmavá barva inkoustu na papírovém podkladu i v okamžiku, kdy má pole focus.
                    const int n = 3;
                    var states = new GUIStyleState[n];
                    states[0] = sayField.normal; states[1] = sayField.focused; states[2] = sayField.hover;
                    var ink = new Color(0.16f, 0.12f, 0.10f);
                    // GUIStyleState is a reference type, so setting it through the array changes
                    // the style itself.
                    foreach (var s in states) { s.textColor = ink; s.background = card; }
                }
                var b = new Rect(r.x, r.y - 96f, w, 86f);
                PaperArt.DrawPage(b);
                GUI.Label(new Rect(b.x + 18, b.y + 4, w - 36, 22f),
                    Loc.T("You say (Enter – say it, Esc – never mind):"), smallSt);
                GUI.SetNextControlName("DoorSay");
                // At most 70 characters.
                typed = GUI.TextField(new Rect(b.x + 14, b.y + 30, w - 28, 44f), typed, 70, sayField);
                // Focus is forced every pass so keystrokes always land in the field.
                GUI.FocusControl("DoorSay");
            }
        }

        static Texture2D Solid(Color c)
        {
            var t = new Texture2D(1, 1); t.SetPixel(0, 0, c); t.Apply(); return t;
        }
    }
}
