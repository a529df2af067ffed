using System;
using System.Collections.Generic;

namespace Cottage.Core {
    /// <summary>
    /// One night of the haunting, simulated without a screen: the clock, the fires, the
    /// lamps, the visitors at the door, and the things they cost. Nothing in here knows
    /// about rendering; the game only asks and answers.
    /// </summary>
    public sealed class NightState {
        public NightConfig Config { get; }
        public NightClock Clock { get; }
        public HeatModel Heat { get; }
        public LightModel Light { get; }
        public Supplies Supplies { get; }

        /// <summary>What was left on the threshold before sunrise.</summary>
        public int DoorstepLogs;
        public int DoorstepBread;
        public int DoorstepMilk;
        public int DoorstepMatches;
        public int DoorstepSalt;
        /// <summary>
        /// SourMilk, DampMatches and FalseSalt count how many of the milk, matches and salt above
        /// are spoiled. They are part of those totals, never extra to them.
        /// </summary>
        public int DoorstepSourMilk;
        public int DoorstepDampMatches;
        public int DoorstepFalseSalt;

        /// <summary>Takes the logs on the threshold and leaves the rest lying there.</summary>
        public int TakeDoorstepLogs() {
            // The logs go to the caller, not into Supplies. The event is read into a local first
            // so that a handler removed in between cannot leave a null to be invoked.
            int logs = DoorstepLogs;
            DoorstepLogs = 0;
            var changed = DoorstepChanged;
            if (changed != null) changed();
            return logs;
        }

        public string DoorstepLetter;

        /// <summary>
        /// Takes everything the threshold is holding at once — logs, bread, milk, a match or two.
        /// Returns the letter left there, if any.
        /// </summary>
        public string TakeDoorstep() {
            // Each spoiled count moves with its total, so in Supplies the damp, sour and false
            // ones stay a part of Matches, Milk and Salt.
            Supplies.Logs += DoorstepLogs; DoorstepLogs = 0;
            Supplies.Bread += DoorstepBread;
            Supplies.Milk += DoorstepMilk;
            Supplies.SourMilk += DoorstepSourMilk;
            Supplies.Matches += DoorstepMatches;
            Supplies.DampMatches += DoorstepDampMatches;
            Supplies.Salt += DoorstepSalt;
            Supplies.FalseSalt += DoorstepFalseSalt;
            // The letter is read before the threshold is emptied, since emptying sets it to null.
            string letter = DoorstepLetter;
            DoorstepLogs = DoorstepBread = DoorstepMilk = DoorstepMatches = DoorstepSalt = 0;
            DoorstepSourMilk = DoorstepDampMatches = DoorstepFalseSalt = 0;
            DoorstepLetter = null;
            var changed = DoorstepChanged;
            if (changed != null) changed();
            return letter;
        }
        public bool CurtainsDrawn;

        /// <summary>
        /// Copied into the waiting encounter on every tick, so letting go takes effect on the next
        /// frame.
        /// </summary>
        private bool barHeld;

        public SanityModel Sanity { get; } = new SanityModel();
        public MorningReport Report { get; } = new MorningReport();

        /// <summary>The visit now waiting, or null while the forest is quiet and the door is shut.</summary>
        public DoorEncounter Current { get; private set; }

        public bool Failed { get; private set; }
        public string FailReason { get; private set; }
        public bool HejkalBound { get; private set; }

        public event Action DoorstepChanged;

        public bool HasDoorstep {
            get { return DoorstepLogs > 0 || DoorstepBread > 0 || DoorstepMilk > 0 || DoorstepMatches > 0 || DoorstepSalt > 0 || DoorstepLetter != null; }
        }

        public event Action<DoorEncounter> VisitStarted;
        public event Action<DoorEncounter> VisitResolved;
        public event Action<ForestCall> ForestCallStarted;
        public event Action<bool> KlekanicePassed;

        /// <summary>Runs when salt was on the step and the door has opened — the salt is spent.</summary>
        public event Action SaltScattered;

        /// <summary>Runs once, the first time the clock reads dawn with no visit waiting.</summary>
        public event Action Dawn;
        /// <summary>
        /// Keeps Dawn to a single firing even though the dawn check runs on every later tick.
        /// </summary>
        private bool dawnRaised;

        /// <summary>Cold a visit costs by being opened.</summary>
        public float DoorOpenChill = 2.5f;

        /// <summary>The visitor taken in for the night, and the cold that letting them in cost.</summary>
        public VisitorDef Guest { get; private set; }
        public float GuestChill = 1.5f;

        /// <summary>
        /// A copy, so Learn never adds to the config's own list.
        /// </summary>
        private readonly List<string> knowledge;
        /// <summary>
        /// Cursors into the hour-sorted visit and call lists. Each only moves forward.
        /// </summary>
        private int nextVisit;
        private int nextCall;
        private float callLeft;
        private bool klekaniceDone;

        public NightState(NightConfig config) {
            Config = config ?? throw new ArgumentNullException("config");
            // The night spends its own copy. All Supplies fields are value types, so the config's
            // stock is left as it was.
            Supplies = config.Supplies.Clone();
            Clock = new NightClock(config.RealSeconds, config.StartSpringHours);
            Heat = new HeatModel(config.OutsideTemp, config.StartRoomTemp);
            Light = new LightModel(Supplies);
            knowledge = new List<string>(config.Knowledge);
            Sanity.Set(config.StartSanity);
            // Sorts the config's lists in place, because both cursors need ascending hours.
            // List.Sort is not stable, so visits that share an hour may come in either order.
            config.Visits.Sort(delegate (ScheduledVisit a, ScheduledVisit b) { return a.Hour.CompareTo(b.Hour); });
            config.ForestCalls.Sort(delegate (ForestCall a, ForestCall b) { return a.Hour.CompareTo(b.Hour); });
        }

        // --- questions and knowledge ---

        public bool Knows(string flag) { return flag == null || knowledge.Contains(flag); }

        public void Learn(string flag) {
            if (!knowledge.Contains(flag)) knowledge.Add(flag);
        }

        /// <summary>The questions the book can answer tonight.</summary>
        public List<Question> AvailableQuestions() {
            var result = new List<Question>();
            foreach (var q in Config.Questions) if (Knows(q.RequiresKnowledge)) result.Add(q);
            return result;
        }

        /// <summary>True once salt has been poured on the step, until the door opens over it.</summary>
        public bool SaltOnThreshold { get; private set; }

        /// <summary>True if what was poured on the step was false salt.</summary>
        public bool SaltIsSand { get; private set; }

        /// <summary>
        /// True when any light is going and the curtains are open — the lit window is what the
        /// Klekání watches for.
        /// </summary>
        public bool LightVisibleOutside {
            // && binds tighter than ||. A dimmed lamp does not show, a candle or the burning stove
            // always does, and drawn curtains hide everything.
            get { return !CurtainsDrawn && (Light.LampLit && !Light.Dimmed || Light.CandleLit || Heat.Burning); }
        }

        /// <summary>Seconds of this night with a lit window standing open.</summary>
        public float LitWindowSeconds { get; private set; }

        /// <summary>Called by whatever holds the door barred or lets it go.</summary>
        public void HoldBar(bool held) { barHeld = held; }

        /// <summary>Sprinkles salt on the step. No effect at all if there is none to give.</summary>
        public bool PourSalt() {
            // False salt is counted inside Salt. Every pour takes one from Salt, and it is taken
            // as false whenever any false salt is held. Only one pour can lie on the step until
            // the door opens over it.
            if (SaltOnThreshold || Supplies.Salt <= 0) return false;
            SaltIsSand = Supplies.FalseSalt > 0;
            if (SaltIsSand) Supplies.FalseSalt--;
            Supplies.Salt--;
            SaltOnThreshold = true;
            return true;
        }

        // --- advancing time ---

        public bool Over {
            // A visit still waiting keeps the night going past dawn.
            get { return Failed || Clock.IsDawn && Current == null; }
        }

        public void Tick(float dt, bool nearStove) {
            if (Over || dt <= 0f) return;

            // Clock, heat and light move first, so freezing and breakdown are judged on this
            // frame's state.
            Clock.Tick(dt);
            Heat.Tick(dt, nearStove);
            Light.Tick(dt);

            // A frozen night stops here, before sanity, the forest or the door are touched.
            if (Heat.Frozen) { Fail("froze"); return; }

            Sanity.Company = Guest != null;
            // Darkness is blamed on the missing matches first, then on the empty lamp, and
            // otherwise on the dark itself.
            Sanity.DarkCause = Supplies.Matches <= 0 ? SanityCause.DarkNoMatches
                             : Supplies.KeroseneSeconds <= 0f ? SanityCause.DarkNoKerosene
                             : SanityCause.Dark;
            Sanity.Tick(dt,
                anyLight: Light.AnyLight || Heat.Burning,
                somethingOpen: Heat.DoorOpen || Heat.OpenWindows > 0,
                byTheFire: nearStove && Heat.Burning);
            if (Sanity.Broken) { Fail("breakdown"); return; }

            TickForest(dt);

            if (LightVisibleOutside) {
                LitWindowSeconds += dt;
                // The share is of the whole night's real seconds. With a share of 0.25 and
                // RealSeconds of 600, more than 150 lit seconds mark the window watched, and it
                // stays marked.
                if (LitWindowSeconds > Config.WatchedWindowShare * Config.RealSeconds)
                    Report.WindowWatched = true;
            }
            // A negative hour turns the Klekání off. It is checked once, on the first tick at or
            // past the hour, and only the window at that moment counts.
            if (!klekaniceDone && Config.KlekaniceHour >= 0f && Clock.Hour >= Config.KlekaniceHour) {
                klekaniceDone = true;
                Report.KlekaniceAtWindow = LightVisibleOutside;
                var passed = KlekanicePassed; if (passed != null) passed(Report.KlekaniceAtWindow);
            }

            // At most one visit starts per tick. A visit whose hour has passed waits until the
            // current one is finished, so it arrives late rather than never.
            if (Current == null && nextVisit < Config.Visits.Count
                && Clock.Hour >= Config.Visits[nextVisit].Hour) {
                Current = new DoorEncounter(Config.Visits[nextVisit].Visitor);
                nextVisit++;
                var started = VisitStarted; if (started != null) started(Current);
            }

            if (Current != null) {
                // Only real salt holds the line. It is refreshed every tick, so salt poured during
                // a visit still counts.
                Current.SaltLine = SaltOnThreshold && !SaltIsSand;
                Current.BarHeld = barHeld;
                Current.Tick(dt);
                if (Current.Resolved) Finish(Current);
            }

            if (Clock.IsDawn && Current == null && !dawnRaised) {
                dawnRaised = true;
                var dawn = Dawn; if (dawn != null) dawn();
            }
        }

        // --- inside the house ---

        public bool AddLog() {
            // Short-circuit order matters: a log leaves Supplies only once the stove has accepted
            // it.
            return Supplies.Logs > 0 && Heat.AddLog() && Supplies.TakeLog();
        }

        public bool LightStove(double roll) {
            if (Heat.Burning || Heat.LogsInStove == 0) return false;
            // The match is struck before Ignite is tried, so it is spent even if the stove then
            // does not catch.
            return Light.StrikeMatch(Heat.Shiver, roll) && Heat.Ignite();
        }

        public bool LightLamp(double roll) {
            // Kerosene is checked before striking, so no match is spent on an empty lamp.
            return !Light.LampLit && Supplies.KeroseneSeconds > 0f && Light.StrikeMatch(Heat.Shiver, roll) && Light.LightLamp();
        }

        // --- the door ---

        /// <summary>Asks about a subject. Returns the visitor's line, or null if nothing is waiting.</summary>
        public string Ask(Question q) {
            var e = Current;
            if (e == null) return null;
            string line = e.Ask(q);
            if (e.Resolved) Finish(e);
            return line;
        }

        public bool Decide(Decision d) {
            if (Current == null) return false;
            // A gift needs bread and salt now. It is only taken from Supplies when the visit
            // resolves.
            if (d == Decision.Gift && !Supplies.HasGift) return false;
            // Refreshed here because a decision may resolve the visit with no tick in between.
            Current.SaltLine = SaltOnThreshold && !SaltIsSand;
            if (!Current.Decide(d)) return false;
            if (Current.Resolved) Finish(Current);
            return true;
        }

        public bool AnswerForest() {
            if (ActiveCall == null) return false;
            Report.ForestCallsAnswered++;
            // Once set, HejkalBound stays set for the rest of the night. It reaches the report
            // only when a later visit finishes.
            HejkalBound = true;
            ActiveCall = null;
            return true;
        }

        public ForestCall ActiveCall { get; private set; }

        private void TickForest(float dt) {
            if (ActiveCall != null) {
                // A call lasts its Duration in ticked seconds. Unanswered, it simply lapses.
                callLeft -= dt;
                if (callLeft <= 0f) ActiveCall = null;
            }
            // One call at a time. A call whose hour has passed waits for the active one to end.
            if (ActiveCall == null && nextCall < Config.ForestCalls.Count
                && Clock.Hour >= Config.ForestCalls[nextCall].Hour) {
                ActiveCall = Config.ForestCalls[nextCall];
                callLeft = ActiveCall.Duration;
                nextCall++;
                var started = ForestCallStarted; if (started != null) started(ActiveCall);
            }
        }

        private void Finish(DoorEncounter e) {
            // Guards against finishing twice. Current is cleared before Apply and the events, so
            // handlers already see the door free.
            if (Current != e) return;
            Current = null;

            Apply(e);
            Report.Entries.Add(new MorningEntry {
                VisitorId = e.Visitor.Id,
                WasHuman = e.Visitor.IsHuman,
                Decision = e.Decision,
                Outcome = e.Outcome,
                Tracks = e.Visitor.Tracks,
                Imitates = e.Visitor.Imitates
            });
            if (HejkalBound) Report.HejkalCircles = true;

            var resolved = VisitResolved;
            if (resolved != null) resolved(e);
            // A visit settled by Decide or Ask after dawn ends the night with no tick to follow,
            // so the dawn it held back is raised here.
            if (Clock.IsDawn && !dawnRaised) {
                dawnRaised = true;
                var dawn = Dawn; if (dawn != null) dawn();
            }
        }

        private void Apply(DoorEncounter e) {
            if (e.Decision == Decision.Gift) Supplies.TakeGift();
            // Opening always costs DoorOpenChill and spends any salt on the step, real or false.
            if (e.DoorWasOpened) {
                Heat.ChillRoom(DoorOpenChill);
                if (SaltOnThreshold) { SaltOnThreshold = false; var scattered = SaltScattered; if (scattered != null) scattered(); }
            }

            switch (e.Outcome) {
                case Outcome.BroughtWood:
                    DoorstepLogs += e.Visitor.GiftLogs;
                    DoorstepBread += e.Visitor.GiftBread;
                    DoorstepMilk += e.Visitor.GiftMilk;
                    // Matches go onto the step only from a carrier. Any letter already there is
                    // replaced.
                    DoorstepMatches += e.Visitor.Carrier ? e.Visitor.GiftMatches : 0;
                    DoorstepSalt += e.Visitor.GiftSalt;
                    if (e.Visitor.GiftLetter != null) DoorstepLetter = e.Visitor.GiftLetter;
                    if (DoorstepChanged != null) DoorstepChanged(); break;
                case Outcome.Helped:
                    // Helping puts the goods straight into Supplies, not onto the step. Setting
                    // Guest turns on Company for sanity from the next tick.
                    Supplies.Matches += e.Visitor.GiftMatches;
                    Supplies.Logs += e.Visitor.GiftLogs;
                    Heat.ChillRoom(GuestChill);
                    Guest = e.Visitor;                     // the fire was made to keep them warm
                    break;
                case Outcome.Circled:
                case Outcome.Appeased:
                case Outcome.Left:
                case Outcome.Repelled:
                    // Bait adds to each total and its spoiled count alike. With GiftMilk 2,
                    // DoorstepMilk and DoorstepSourMilk both rise by 2. Bread has no spoiled
                    // count.
                    if (e.Visitor.BaitGift && !e.Visitor.IsHuman) {
                        DoorstepBread += e.Visitor.GiftBread;
                        DoorstepMilk += e.Visitor.GiftMilk;
                        DoorstepSourMilk += e.Visitor.GiftMilk;        // the forest's milk is already gone off
                        DoorstepMatches += e.Visitor.GiftMatches;
                        DoorstepDampMatches += e.Visitor.GiftMatches;  // wetted already
                        DoorstepSalt += e.Visitor.GiftSalt;
                        DoorstepFalseSalt += e.Visitor.GiftSalt;       // ground rock, not the kitchen's
                        if (e.Visitor.GiftBread + e.Visitor.GiftMilk + e.Visitor.GiftMatches + e.Visitor.GiftSalt > 0)
                            if (DoorstepChanged != null) DoorstepChanged();
                    }
                    break;

                case Outcome.Harmed:
                    // Something got in. The kitchen goes cold and dark.
                    Heat.Smother(float.MaxValue);
                    Heat.Smother(float.MaxValue);
                    Light.Extinguish();
                    Heat.ChillRoom(6f);
                    Heat.ChillBody(0.25f);
                    break;

                // Neither outcome changes anything here. Both are only recorded in the report.
                case Outcome.Froze:
                    break;

                case Outcome.WentHome:
                    break;
            }
        }

        private void Fail(string reason) {
            Failed = true;
            FailReason = reason;
        }
    }
}
