/*
 * Checks the parts of a night that lie outside the door: the stove's logs and burn-down, the
 * lamp's kerosene and the candles, sanity drain split by cause into a DrainLedger, dawn with its
 * morning report, failure by cold or by a broken mind, the lit window seen from outside, and
 * NightRule strikes. Each test builds a NightConfig with chosen supplies and calls the same
 * actions the game uses. It then advances with Tick(seconds, nearStove) and reads Heat, Light,
 * Sanity, Clock and Report.
 */
using System.Linq;
using Cottage.Core;
using Cottage.Core.Scenarios;
using Xunit;

namespace Cottage.Tests.Core
{
    /// <summary>A night as NightRunner ticks it: the stove, the lights, the nerves, dawn and failure, the rule.</summary>
    public class NightTests
    {
        [Fact]
        public void Stove_TakesLogsBurnsDownAndWarmsTheRoomAndTheBody()
        {
            // Four logs and two matches: three logs go in and the fourth stays in the store.
            var s = new NightState(new NightConfig { Supplies = new Supplies { Logs = 4, Matches = 2 } });
            Assert.True(s.AddLog() && s.AddLog() && s.AddLog());
            Assert.False(s.AddLog());                       // a cold stove holds three
            Assert.True(s.LightStove(0.0));
            Assert.Equal(1, s.Supplies.Matches);
            // Lighting the stove uses one match and sets one of the three logs burning, so two are
            // left waiting.
            Assert.Equal(2, s.Heat.LogsInStove);
            Assert.False(s.AddLog());                       // two wait beside the burning one
            Assert.Equal(1, s.Supplies.Logs);               // and a refused log stays in the store

            // Chilling the body to 0.5 first lets the gain show: 0.5 + 5 × 0.06 = 0.8.
            s.Heat.ChillBody(0.5f);
            for (int i = 0; i < 5; i++) s.Tick(1f, nearStove: true);
            Assert.Equal(0.8f, s.Heat.BodyWarmth, 4);       // 0.06 a second by the fire
            Assert.InRange(s.Heat.RoomTemp, 12.07f, 12.08f);  // 0.08 in against 0.065 out at first

            // Three logs of 240 s, one after another, then the embers.
            for (int i = 5; i < 720; i++) s.Tick(1f, nearStove: false);
            Assert.False(s.Heat.Burning);
            Assert.True(s.Heat.HasEmbers);
            // Even after three logs burn out, the room stays above 16.
            Assert.True(s.Heat.RoomTemp > 16f);
            Assert.True(s.AddLog());                        // a log on embers catches by itself
            Assert.True(s.Heat.Burning);
            // No match is struck for a log that catches on embers, so one match is still in store.
            Assert.Equal(1, s.Supplies.Matches);
        }

        [Fact]
        public void Lights_TheLampBurnsItsKeroseneAndACandleBurnsOut()
        {
            var s = new NightState(new NightConfig { Supplies = new Supplies { Matches = 2, Candles = 1, KeroseneSeconds = 10f } });
            Assert.True(s.LightLamp(0.0));
            // A lamp that is already lit cannot be lit again, and the refused call strikes no
            // match.
            Assert.False(s.LightLamp(0.0));
            Assert.Equal(1, s.Supplies.Matches);
            s.Light.SetDimmed(true);
            s.Tick(10f, false);
            // Ten seconds dimmed at 0.3 a second use 3 of the 10 s of kerosene.
            Assert.Equal(7f, s.Supplies.KeroseneSeconds, 3);   // a dimmed lamp burns 0.3
            s.Light.SetDimmed(false);
            s.Tick(8f, false);
            // The remaining 7 s run out within 8 undimmed seconds, and the lamp goes out.
            Assert.False(s.Light.LampLit);
            Assert.False(s.LightLamp(0.0));
            Assert.Equal(1, s.Supplies.Matches);              // no match is struck for an empty lamp

            // Shortening the candle to 5 s lets one 5-second tick burn it out.
            s.Light.CandleSeconds = 5f;
            Assert.True(s.Light.LightCandle());
            // A second LightCandle fails once the store's only candle has been taken.
            Assert.False(s.Light.LightCandle());
            Assert.Equal(0, s.Supplies.Candles);
            s.Tick(5f, false);
            Assert.False(s.Light.AnyLight);
        }

        [Theory]
        [InlineData(0, 100f, SanityCause.DarkNoMatches)]
        [InlineData(3, 0f, SanityCause.DarkNoKerosene)]
        [InlineData(3, 100f, SanityCause.Dark)]
        public void Sanity_DrainsByCauseIntoTheLedger(int matches, float kerosene, SanityCause dark)
        {
            // No lit light and an open door for 10 s drain three causes at once: darkness at
            // 0.0007 a second, the open door at 0.0005 and the night itself at 0.00036.
            var s = new NightState(new NightConfig { Supplies = new Supplies { Matches = matches, KeroseneSeconds = kerosene } });
            s.Heat.DoorOpen = true;
            s.Tick(10f, false);
            var ledger = s.Sanity.Ledger;
            // The dark cause records what was lacking: no matches, no kerosene, or neither.
            Assert.Equal(0.007f, ledger.Of(dark), 5);
            Assert.Equal(0.005f, ledger.Of(SanityCause.Open), 5);
            Assert.Equal(0.0036f, ledger.Of(SanityCause.Night), 5);
            // The total matches everything lost from full sanity, so every drain passes through
            // the ledger.
            Assert.Equal(1f - s.Sanity.Value, ledger.Total, 5);
            Assert.Equal(new[] { dark, SanityCause.Open, SanityCause.Night }, ledger.Sorted().Select(e => e.Cause));
        }

        [Fact]
        public void Sanity_NeglectIsCappedAndSharedAndAShockStopsShortOfTheEnd()
        {
            var m = new SanityModel();
            m.AddNeglect(SanityCause.Clock, 0.0006f);
            m.AddNeglect(SanityCause.Bed, 0.0004f);
            m.AddNeglect(SanityCause.Chalk, -1f);
            m.Tick(1f, anyLight: true, somethingOpen: false, byTheFire: false);
            // Clock and Bed ask for 0.001 together, above the 0.0007 cap, so each is scaled by
            // 0.7: 0.00042 and 0.00028.
            Assert.Equal(0.00042f, m.Ledger.Of(SanityCause.Clock), 6);   // the 0.0007 cap split 6:4
            Assert.Equal(0.00028f, m.Ledger.Of(SanityCause.Bed), 6);
            // Negative neglect is dropped and records nothing.
            Assert.Equal(0f, m.Ledger.Of(SanityCause.Chalk));

            m.Set(0.3f);
            m.Shock(0.5f, SanityCause.Mirror);
            // A 0.5 shock from 0.3 stops at ShockFloor, and only the 0.25 actually taken is
            // recorded, so the floor is 0.05.
            Assert.Equal(SanityModel.ShockFloor, m.Value);
            Assert.Equal(0.25f, m.Ledger.Of(SanityCause.Mirror), 5);
            m.Set(0.03f);
            m.Shock(0.5f, SanityCause.Gust);                                 // below the floor it takes nothing
            Assert.Equal(0.03f, m.Value);
            Assert.Equal(0f, m.Ledger.Of(SanityCause.Gust));
            m.Set(0f);                                                       // broken, nothing calms it back
            // At zero sanity, tea and smoking both fail.
            Assert.False(m.DrinkTea());
            Assert.False(m.Smoke());
            Assert.True(m.Broken);
        }

        [Fact]
        public void Ledger_SortsLargestFirstAndTiesByCauseOrder()
        {
            var l = new DrainLedger();
            l.Add(SanityCause.Gust, 0.02f);
            l.Add(SanityCause.Mirror, 0.02f);
            l.Add(SanityCause.Night, 0.05f);
            l.Add(SanityCause.Dark, 0.001f);
            l.Add(SanityCause.Clock, -1f);
            // Negative and NaN amounts are ignored, so Clock never appears.
            l.Add(SanityCause.Clock, float.NaN);
            // Mirror and Gust tie at 0.02, and the order of the causes puts Mirror first.
            Assert.Equal(new[] { SanityCause.Night, SanityCause.Mirror, SanityCause.Gust, SanityCause.Dark },
                l.Sorted().Select(e => e.Cause));
            // 0.05 + 0.02 + 0.02 + 0.001 = 0.091, with nothing from the ignored entries.
            Assert.Equal(0.091f, l.Total, 5);
            Assert.Equal(new[] { SanityCause.Mirror, SanityCause.Gust },
                l.Top(2, 0.01f, SanityCause.Night).Select(e => e.Cause));
            // A negative count gives an empty result instead of an error.
            Assert.Empty(l.Top(-1, 0f));
        }

        [Fact]
        public void Night_ReachesDawnWithTheMorningReport()
        {
            var cfg = new NightConfig { RealSeconds = 140f };          // ten seconds an hour
            cfg.Visits.Add(new ScheduledVisit { Hour = 18f, Visitor = NightTwo.Vasek() });
            var s = new NightState(cfg);
            int dawns = 0;
            s.Dawn += () => dawns++;
            while (!s.Over) s.Tick(0.5f, false);
            Assert.False(s.Failed);
            // The clock stops exactly at DawnHour instead of running past it.
            Assert.Equal(NightClock.DawnHour, s.Clock.Hour);
            Assert.Equal("07:00", NightClock.Format(s.Clock.Hour));
            var e = Assert.Single(s.Report.Entries);
            Assert.Equal("vasek", e.VisitorId);
            Assert.Equal(Decision.Silent, e.Decision);
            Assert.Equal(Outcome.WentHome, e.Outcome);
            Assert.Equal(1, s.Report.Score());
            s.Tick(1f, false);
            // Dawn fires once, and ticks after Over do not raise it again.
            Assert.Equal(1, dawns);
        }

        [Fact]
        public void Night_AVisitAtTheDoorKeepsItGoingPastDawn()
        {
            var cfg = new NightConfig { RealSeconds = 14f };           // a second an hour
            cfg.Visits.Add(new ScheduledVisit { Hour = 30.5f, Visitor = NightTwo.Vasek() });
            var s = new NightState(cfg);
            int dawns = 0;
            s.Dawn += () => dawns++;
            // 28 half-second ticks are 14 s, which is fourteen hours at a second an hour, so the
            // clock is at dawn.
            for (int i = 0; i < 28; i++) s.Tick(0.5f, false);
            Assert.True(s.Clock.IsDawn);
            Assert.NotNull(s.Current);
            Assert.False(s.Over);
            // With Vasek still at the door, neither Over nor Dawn comes yet.
            Assert.Equal(0, dawns);
            while (!s.Over) s.Tick(0.5f, false);
            Assert.Single(s.Report.Entries);
            Assert.Equal(1, dawns);

            // Sent away at the door after dawn, with no tick to follow, the visit still gives way to dawn.
            s = new NightState(cfg);
            s.Dawn += () => dawns++;
            while (s.Current == null || !s.Current.CanInteract) s.Tick(0.5f, false);
            Assert.True(s.Clock.IsDawn);
            Assert.True(s.Decide(Decision.Refuse));
            // Decide itself ends the night when dawn has already come, with no further tick.
            Assert.True(s.Over);
            Assert.Equal(2, dawns);
        }

        [Theory]
        [InlineData("froze")]
        [InlineData("breakdown")]
        public void Night_FailsWhenTheBodyFreezesOrTheMindBreaks(string reason)
        {
            var cfg = reason == "froze"
                ? new NightConfig { OutsideTemp = -30f, StartRoomTemp = -30f }   // -0.0195 warmth a second
                : new NightConfig { StartSanity = 0.01f };
            var s = new NightState(cfg);
            // The loop stops on Over, so failure must come within 120 seconds.
            for (int i = 0; i < 120 && !s.Over; i++) s.Tick(1f, false);
            Assert.True(s.Failed);
            Assert.Equal(reason, s.FailReason);
            float hour = s.Clock.Hour;
            s.Tick(1f, false);
            // Once the night has failed, ticks no longer move the clock.
            Assert.Equal(hour, s.Clock.Hour);
        }

        [Fact]
        public void LitWindow_ShowsOutsideAndIsWatched()
        {
            var cfg = new NightConfig
            {
                RealSeconds = 100f, WatchedWindowShare = 0.05f, KlekaniceHour = 17.5f,
                Supplies = new Supplies { Matches = 1, Candles = 1, KeroseneSeconds = 100f },
            };
            var s = new NightState(cfg);
            bool? seen = null;
            s.KlekanicePassed += b => seen = b;
            Assert.True(s.LightLamp(0.0));
            s.Light.SetDimmed(true);
            // A lamp that is only dimmed is not visible from outside.
            Assert.False(s.LightVisibleOutside);                 // a dimmed lamp does not show
            // The candle alone makes the window show once the curtains are open.
            s.Light.LightCandle();
            s.CurtainsDrawn = true;
            Assert.False(s.LightVisibleOutside);
            s.CurtainsDrawn = false;
            Assert.True(s.LightVisibleOutside);
            for (int i = 0; i < 5; i++) s.Tick(1f, false);
            // At 100 real seconds a night, hour 17.5 comes within about 3.6 s, so she has passed
            // the lit window by the fifth tick.
            Assert.True(seen);
            Assert.False(s.Report.WindowWatched);                // 5 s is not more than 5 % of 100
            s.Tick(1f, false);
            // WatchedWindowShare 0.05 of 100 s is 5 s, and the sixth visible second crosses it.
            Assert.True(s.Report.WindowWatched);
        }

        [Fact]
        public void Rule_StrikesWhenBrokenAndIsKeptWhenNot()
        {
            var dark = Campaign.RuleFor(3);
            Assert.False(dark.Tick(11f, 22.5f, true));
            // 11 + 1 = 12 s of breaking the rule uses up the allowance and brings the first
            // strike.
            Assert.True(dark.Tick(1f, 22.5f, true));             // 12 s of allowance used up
            Assert.True(dark.Tick(12f, 22.5f, true));
            // After that, each further 12 s brings another strike.
            Assert.True(dark.Tick(12f, 22.5f, true));
            Assert.False(dark.Tick(100f, 22.5f, true));          // three strikes at most
            Assert.Equal(3, dark.Strikes);
            // A rule with strikes is not kept.
            Assert.False(dark.Kept(23.5f));

            var light = Campaign.RuleFor(5);
            Assert.False(light.Tick(100f, 23.9f, true));          // before its hours
            // Inside its hours but not broken, it gives no strike.
            Assert.False(light.Tick(100f, 25f, false));
            Assert.False(light.Tick(100f, 26f, true));            // the end hour no longer counts
            Assert.False(light.Kept(25.9f));
            // Kept becomes true only from the end hour 26, when no strikes were given.
            Assert.True(light.Kept(26f));
            // A default NightRule is never reported kept.
            Assert.False(new NightRule().Kept(30f));
        }
    }
}
