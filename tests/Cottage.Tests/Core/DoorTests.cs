/*
 * Checks the door encounter as NightState runs it. A scheduled visitor approaches, knocks and
 * waits, and the player may ask questions, give a gift, open, refuse or stay silent. Each choice
 * ends the encounter with an outcome written to the night's report. Most tests let AtDoor tick a
 * configured night one second at a time until the encounter can be interacted with, then call Ask,
 * Decide, HoldBar or the doorstep takers. The supplies passed in become the night's store, so
 * counts of Bread, Matches or Salt show what a choice took or left.
 */
using System.Collections.Generic;
using Cottage.Core;
using Cottage.Core.Scenarios;
using Xunit;

namespace Cottage.Tests.Core
{
    /// <summary>A visitor at the door, answered through NightState as DoorInteractable answers it.</summary>
    public class DoorTests
    {
        /// <summary>A night with this visitor due at dusk, ticked until it has knocked.</summary>
        static NightState AtDoor(VisitorDef v, Supplies supplies = null, NightConfig cfg = null)
        {
            // A passed config is changed in place, so a caller's questions or forest calls stay
            // and the supplies and the visit are added to them.
            cfg = cfg ?? new NightConfig();
            if (supplies != null) cfg.Supplies = supplies;
            // A visit at hour 17 is already under way after the first tick, as
            // Decide_IsRefusedOutsideTheDoorPhases shows.
            cfg.Visits.Add(new ScheduledVisit { Hour = 17f, Visitor = v });
            var s = new NightState(cfg);
            // The do-while ticks at least once so the visit can begin, and it stops on the first
            // tick where CanInteract holds, which is while knocking or at the door.
            do s.Tick(1f, false); while (!s.Current.CanInteract);
            return s;
        }

        [Fact]
        public void Visit_ComesAtItsHourAndKnocksAgainWhileUnanswered()
        {
            var cfg = new NightConfig { RealSeconds = 1400f };          // a hundred seconds an hour
            cfg.Visits.Add(new ScheduledVisit { Hour = 18f, Visitor = NightTwo.FalseVasek() });
            var s = new NightState(cfg);
            DoorEncounter e = null;
            var knocks = new List<KnockStyle>();
            // Knocked is subscribed inside VisitStarted, so the very first knock of this encounter
            // is already recorded.
            s.VisitStarted += x => { e = x; x.Knocked += k => knocks.Add(k); };
            while (e == null) s.Tick(1f, false);
            // At a hundred seconds an hour, one tick moves the clock 0.01 hours, so the visit
            // starts on the tick that first reaches 18:00, no more than one tick past it.
            Assert.InRange(s.Clock.Hour, 18f, 18.011f);
            Assert.Equal(EncounterPhase.Approaching, e.Phase);
            for (int i = 0; i < 20; i++) s.Tick(1f, false);             // 14 s coming, 7 s of silence
            Assert.Equal(EncounterPhase.Knocking, e.Phase);
            // By then exactly one knock has sounded, in this visitor's own style.
            Assert.Equal(new[] { KnockStyle.ExactlyThree }, knocks);
            for (int i = 0; i < 3; i++) s.Tick(1f, false);
            // Three more seconds carry the encounter from Knocking to AtDoor.
            Assert.Equal(EncounterPhase.AtDoor, e.Phase);
            for (int i = 0; i < 10; i++) s.Tick(1f, false);
            // Ten unanswered seconds later the visitor knocks a second time.
            Assert.Equal(2, e.KnockCount);
        }

        [Fact]
        public void Ask_GetsThisVisitorsOwnAnswer()
        {
            var cfg = new NightConfig { Questions = { NightTwo.AskName, NightTwo.AskDog } };
            var s = AtDoor(NightTwo.Vasek(), cfg: cfg);
            // AskDog is configured, but it is only offered once the KnowsDogName fact has been
            // learnt.
            Assert.Equal(new[] { NightTwo.AskName }, s.AvailableQuestions());
            s.Learn(NightTwo.KnowsDogName);
            Assert.Equal(2, s.AvailableQuestions().Count);
            // The answer comes from the Vasek definition, not from the question.
            Assert.Equal("It's me, Vašek. Open up, my fingers are falling off.", s.Ask(NightTwo.AskName));
            // A repeated question returns null and costs no time: two answered questions at 5 s
            // each give the 10 s below.
            Assert.Null(s.Ask(NightTwo.AskName));                        // asked already
            // A question this visitor has no answer for still gets a generic reply and still
            // counts as asked.
            Assert.Equal("Jan? You there?", s.Ask(new Question { Id = "weather" }));
            Assert.Equal(10f, s.Current.TimeAtDoor);                      // each question costs 5 s
            Assert.Equal(2, s.Current.QuestionsAsked);
        }

        [Theory]
        [InlineData("vasek", Decision.Open, Outcome.BroughtWood)]
        [InlineData("vasek", Decision.Refuse, Outcome.WentHome)]
        [InlineData("tourist", Decision.Gift, Outcome.Froze)]
        [InlineData("false_vasek", Decision.Gift, Outcome.Appeased)]
        public void Decide_GivesThisVisitorsOutcome(string who, Decision d, Outcome expected)
        {
            // The who string picks the factory and must also equal the visitor Id written to the
            // report.
            var v = who == "vasek" ? NightTwo.Vasek() : who == "tourist" ? NightTwo.Tourist() : NightTwo.FalseVasek();
            // One bread and one salt let Gift pass its supply check, which fails without them, as
            // the refusal test shows.
            var s = AtDoor(v, new Supplies { Bread = 1, Salt = 1 });
            Assert.True(s.Decide(d));
            // Decide resolves the encounter at once, so Current is already null without a further
            // tick.
            Assert.Null(s.Current);
            var entry = Assert.Single(s.Report.Entries);
            Assert.Equal((who, v.IsHuman, d, expected), (entry.VisitorId, entry.WasHuman, entry.Decision, entry.Outcome));
            Assert.Equal(d == Decision.Gift ? 0 : 1, s.Supplies.Bread);    // the gift is taken when it is given
        }

        [Fact]
        public void Open_ChillsTheRoomAndLeavesTheGiftsOnTheStep()
        {
            var v = Campaign.Lojza();
            // Giving Lojza two logs shows that gifted logs are handled apart from the other gifts.
            v.GiftLogs = 2;
            var s = AtDoor(v, new Supplies { Matches = 1 });
            int changed = 0;
            s.DoorstepChanged += () => changed++;
            float room = s.Heat.RoomTemp;
            Assert.True(s.Decide(Decision.Open));
            // Opening takes DoorOpenChill off the room temperature at once, compared to four
            // decimals.
            Assert.Equal(room - s.DoorOpenChill, s.Heat.RoomTemp, 4);
            // The gifts wait on the doorstep, not in Supplies: two logs, four matches and one
            // salt.
            Assert.Equal((2, 4, 1), (s.DoorstepLogs, s.DoorstepMatches, s.DoorstepSalt));

            // Taking the logs returns their count and leaves the log store at zero.
            Assert.Equal(2, s.TakeDoorstepLogs());                    // carried in by hand, not into the store
            Assert.Equal(0, s.Supplies.Logs);
            // TakeDoorstep hands over the letter and moves the matches and salt into the store: 1
            // + 4 = 5 matches, 0 + 1 salt.
            Assert.Equal(v.GiftLetter, s.TakeDoorstep());
            Assert.Equal((5, 1), (s.Supplies.Matches, s.Supplies.Salt));
            Assert.False(s.HasDoorstep);
            // DoorstepChanged fired three times: once when the gifts were left and once for each
            // take.
            Assert.Equal(3, changed);
        }

        [Fact]
        public void Bait_TheCreaturesGiftsAreSpoiled()
        {
            var v = Campaign.FalseLojza();
            v.GiftMilk = 1;
            var s = AtDoor(v, new Supplies { Bread = 1, Salt = 1, Milk = 1 });
            Assert.True(s.Decide(Decision.Gift));
            // Each of the creature's gifts sits beside a spoiled twin: four damp matches with four
            // matches, false salt with salt, sour milk with milk.
            Assert.Equal((4, 4, 1, 1, 1, 1), (s.DoorstepMatches, s.DoorstepDampMatches, s.DoorstepSalt,
                s.DoorstepFalseSalt, s.DoorstepMilk, s.DoorstepSourMilk));
            // There is no letter, so TakeDoorstep returns null, yet it still empties the step into
            // the store.
            Assert.Null(s.TakeDoorstep());
            // Milk is 2, the one in store plus the gift, and every spoiled item now sits in
            // Supplies next to its good twin.
            Assert.Equal((4, 4, 1, 1, 2, 1), (s.Supplies.Matches, s.Supplies.DampMatches, s.Supplies.Salt,
                s.Supplies.FalseSalt, s.Supplies.Milk, s.Supplies.SourMilk));
            Assert.True(s.Supplies.TakeMilk(out bool sour) && sour);     // the sour one comes first
            Assert.False(s.Light.StrikeMatch(0f, 0.5));                  // a damp one whatever the roll
            Assert.True(s.Light.LastMatchDamp);
            // Pouring succeeds, but the salt on the threshold is flagged as sand.
            Assert.True(s.PourSalt());
            Assert.True(s.SaltIsSand);
        }

        [Fact]
        public void Guest_TakenInBringsMatchesAndKeepsCompany()
        {
            var v = NightTwo.Tourist();
            var s = AtDoor(v);
            float room = s.Heat.RoomTemp;
            Assert.True(s.Decide(Decision.Open));
            Assert.Equal(Outcome.Helped, s.Report.Entries[0].Outcome);
            // A human who is let in and helps stays on as Guest, and the matches are put straight
            // into the store: 0 + 5.
            Assert.Same(v, s.Guest);
            Assert.Equal(5, s.Supplies.Matches);
            // A guest cools the room twice: DoorOpenChill for the open door plus GuestChill.
            Assert.Equal(room - s.DoorOpenChill - s.GuestChill, s.Heat.RoomTemp, 4);
            s.Tick(1f, false);
            // Company is set by the next tick, not by Decide.
            Assert.True(s.Sanity.Company);
        }

        [Fact]
        public void LettingACreatureIn_PutsOutTheFireAndTheLights()
        {
            // The store holds exactly enough for one log in the stove, a match each for stove and
            // lamp, and kerosene for the lamp.
            var s = AtDoor(NightTwo.FalseVasek(), new Supplies { Logs = 1, Matches = 2, KeroseneSeconds = 100f });
            Assert.True(s.AddLog() && s.LightStove(0.0) && s.LightLamp(0.0));
            float room = s.Heat.RoomTemp, body = s.Heat.BodyWarmth;
            Assert.True(s.Decide(Decision.Open));
            Assert.Equal(Outcome.Harmed, s.Report.Entries[0].Outcome);
            Assert.False(s.Heat.Burning || s.Heat.HasEmbers || s.Light.AnyLight);
            // Beyond the door chill the room loses a further 6 degrees and the body 0.25 warmth,
            // both compared to four decimals.
            Assert.Equal(room - s.DoorOpenChill - 6f, s.Heat.RoomTemp, 4);
            Assert.Equal(body - 0.25f, s.Heat.BodyWarmth, 4);
        }

        [Theory]
        [InlineData(true, 0, 0, Outcome.Circled)]
        [InlineData(false, 0, 0, Outcome.Harmed)]
        [InlineData(false, 1, 0, Outcome.Repelled)]
        [InlineData(false, 1, 1, Outcome.Harmed)]        // false salt holds nothing back
        public void Refuse_ACreaturePushesAndOnlyTheBarOrRealSaltHoldsIt(bool hold, int salt, int falseSalt, Outcome expected)
        {
            var s = AtDoor(NightTwo.FalseVasek(), new Supplies { Salt = salt, FalseSalt = falseSalt });
            // With salt in store it is poured before refusing; in the last case false salt is in
            // store too, and the door is still forced.
            if (salt > 0) Assert.True(s.PourSalt());
            // The encounter is kept in a local because Current goes null once it resolves.
            var e = s.Current;
            Assert.True(s.Decide(Decision.Refuse));
            Assert.True(e.IsPushing);
            // Holding the bar keeps the door shut and ends in Circled; letting go forces the door
            // unless real salt repels the creature.
            s.HoldBar(hold);
            while (s.Current != null) s.Tick(0.5f, false);
            Assert.Equal(expected, e.Outcome);
            Assert.Equal(Decision.Refuse, e.Decision);
            Assert.Equal(!hold, e.DoorForced);
            Assert.False(s.SaltOnThreshold);                            // a forced door scatters it
        }

        [Fact]
        public void Silence_LastsUntilThePatienceRunsOut()
        {
            var s = AtDoor(NightTwo.Vasek());
            var e = s.Current;
            int ticks = 0;
            while (s.Current != null) { s.Tick(1f, false); ticks++; }
            // AtDoor returns just after the first knock, so the 60 further one-second ticks are
            // Vasek's whole patience.
            Assert.Equal(60, ticks);                                    // Patience, counted from the first knock
            Assert.Equal((Decision.Silent, Outcome.WentHome), (e.Decision, e.Outcome));
        }

        [Fact]
        public void Decide_IsRefusedOutsideTheDoorPhases()
        {
            var cfg = new NightConfig();
            cfg.Visits.Add(new ScheduledVisit { Hour = 17f, Visitor = NightTwo.FalseVasek() });
            var s = new NightState(cfg);
            Assert.False(s.Decide(Decision.Open));                      // nobody there
            s.Tick(1f, false);
            Assert.False(s.Decide(Decision.Open));                      // still coming
            Assert.Null(s.Ask(NightTwo.AskName));
            while (!s.Current.CanInteract) s.Tick(1f, false);
            // None is never accepted as a decision.
            Assert.False(s.Decide(Decision.None));
            Assert.False(s.Decide(Decision.Gift));                      // no bread and salt
            Assert.True(s.Decide(Decision.Refuse));
            Assert.False(s.Decide(Decision.Open));                      // it is pushing now
            Assert.Null(s.Ask(NightTwo.AskName));
            Assert.Equal(EncounterPhase.Pushing, s.Current.Phase);
        }

        [Fact]
        public void Questions_TooManyAngerACreatureButNeverAMan()
        {
            var s = AtDoor(NightTwo.FalseVasek());
            var e = s.Current;
            Assert.NotNull(s.Ask(NightTwo.AskName));
            Assert.NotNull(s.Ask(NightTwo.AskWhere));
            // The third question to the creature is still answered, and on that same answer it
            // turns angry and leaves.
            Assert.Equal("Brok. Brok. You know that.", s.Ask(NightTwo.AskDog));   // the third still answers
            Assert.Null(s.Current);
            Assert.True(e.Angered);
            // An angered creature is recorded as Silent and Circled, with no decision from the
            // player.
            Assert.Equal((Decision.Silent, Outcome.Circled), (e.Decision, e.Outcome));

            s = AtDoor(NightTwo.Vasek());
            foreach (var q in new[] { NightTwo.AskName, NightTwo.AskWhere, NightTwo.AskDog, NightTwo.AskRoof })
                s.Ask(q);
            Assert.False(s.Current.Angered);
            // Four questions to a man leave him calm and the encounter still open.
            Assert.False(s.Current.Resolved);
        }

        [Fact]
        public void Visits_ComeInHourOrderOneAtATime()
        {
            var cfg = new NightConfig();
            cfg.Visits.Add(new ScheduledVisit { Hour = 17.1f, Visitor = NightTwo.Tourist() });
            // Visits are queued by Hour, not by the order they were added.
            cfg.Visits.Add(new ScheduledVisit { Hour = 17f, Visitor = NightTwo.Vasek() });
            var s = new NightState(cfg);
            while (s.Current == null || !s.Current.CanInteract) s.Tick(1f, false);
            Assert.Equal("vasek", s.Current.Visitor.Id);                // past 17.1 by now, but Vašek holds the door
            Assert.True(s.Decide(Decision.Refuse));
            // Once the door is clear, the tourist's visit starts on the very next tick because its
            // hour is already past.
            s.Tick(1f, false);
            Assert.Equal("tourist", s.Current.Visitor.Id);
        }

        [Fact]
        public void Forest_AnAnsweredCallMarksTheNextVisitInTheReport()
        {
            var cfg = new NightConfig { ForestCalls = { new ForestCall { Hour = 17f, Duration = 60f } } };
            var s = AtDoor(NightTwo.Vasek(), cfg: cfg);
            // The 60-second forest call starting at 17:00 is still active when Vasek first knocks.
            Assert.NotNull(s.ActiveCall);
            Assert.True(s.AnswerForest());
            Assert.False(s.AnswerForest());                             // one answer to one call
            Assert.False(s.Report.HejkalCircles);
            Assert.True(s.Decide(Decision.Refuse));
            // HejkalCircles is set only when the next encounter resolves, not when the call is
            // answered.
            Assert.True(s.Report.HejkalCircles);
            Assert.Equal(0, s.Report.Score());                          // went home 1, the circling -1
        }
    }
}
