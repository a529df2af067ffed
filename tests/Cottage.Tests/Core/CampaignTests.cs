/*
 * Exercises Campaign and CampaignProgress together: Create turns a night number and a progress
 * record into a NightConfig, Record folds a MorningReport into that progress, and Intro,
 * EchoLines, EchoOf, EndingFor and EndingText turn the progress into text and an ending. The
 * longer tests run these in order, recording one night and then creating later nights from the
 * same progress object, so they catch carry-over as well as single results. Schedule flattens
 * visits and forest calls into one string, with round-trip hour formatting, so two nights can be
 * compared for sameness.
 */
using System.Linq;
using Cottage.Core;
using Cottage.Core.Scenarios;
using Xunit;

namespace Cottage.Tests.Core
{
    /// <summary>The seven-night campaign: building a night, the intro, what a night leaves behind, the endings.</summary>
    public class CampaignTests
    {
        /// <summary>Visits and forest calls of a night as one comparable line.</summary>
        static string Schedule(NightConfig c) =>
            string.Join(";", c.Visits.Select(v => v.Visitor.Id + "@" + v.Hour.ToString("R")))
            + "|" + string.Join(";", c.ForestCalls.Select(f => f.Hour.ToString("R")));

        /// <summary>
        /// Pins night 3 under seed 42 to exact length, cold, sanity, supplies and rule, then checks
        /// that the seed alone decides the schedule: the same seed rebuilds an identical Schedule
        /// string, and seed 43 only has to give a different one here.
        /// </summary>
        [Fact]
        public void Create_BuildsTheNightFromItsNumberAndTheSeed()
        {
            var c = Campaign.Create(3, new CampaignProgress { Seed = 42 });
            Assert.Equal(3, c.Night);
            Assert.Equal(990f, c.RealSeconds);                 // 900 + 30n
            Assert.Equal(-14f, c.OutsideTemp);                 // two degrees colder a night
            Assert.Equal(0.92f, c.StartSanity, 5);
            Assert.Equal(2, c.Supplies.Logs);
            Assert.Equal(5, c.Supplies.Matches);
            Assert.Equal(515f, c.Supplies.KeroseneSeconds);
            Assert.Equal(RuleKind.DarkHour, c.Rule.Kind);
            Assert.Equal(22f, c.Rule.FromHour);
            Assert.Equal(23.5f, c.Rule.ToHour);
            // Visit hours move with the seed, so rudolf is held only to within 0.3 of hour 20, not
            // to an exact value.
            Assert.InRange(Assert.Single(c.Visits, v => v.Visitor.Id == "rudolf").Hour, 19.7f, 20.3f);
            // Exactly one of the two impostors comes, never both and never neither, whichever the
            // seed picks.
            Assert.Single(c.Visits, v => v.Visitor.Id == "false_vasek_2" || v.Visitor.Id == "false_karel");

            Assert.Equal(Schedule(c), Schedule(Campaign.Create(3, new CampaignProgress { Seed = 42 })));
            Assert.NotEqual(Schedule(c), Schedule(Campaign.Create(3, new CampaignProgress { Seed = 43 })));

            // Night 2 is NightTwo's own night with its wood cut down; night 1 needs no progress.
            var two = Campaign.Create(2, new CampaignProgress { Seed = 42 });
            Assert.Equal(2, two.Supplies.Logs);
            Assert.Equal(2, two.Supplies.Woodpile);
            Assert.Null(two.Rule);
            Assert.Equal(26.5f, Assert.Single(two.Visits, v => v.Visitor.Id == "false_vasek").Hour);
            // Night 1 accepts a null progress and gives 720 seconds, not the 930 that 900 plus 30
            // a night would give, so that rule does not cover night 1.
            var one = Campaign.Create(1, null);
            Assert.Equal(720f, one.RealSeconds);
            Assert.Equal(new[] { "vasek", "late_vasek" }, one.Visits.Select(v => v.Visitor.Id));
            Assert.Empty(one.ForestCalls);
        }

        /// <summary>
        /// Forest calls on night 3 start at 21.5 and 27; over seeds 1 to 40, any call that moved
        /// must stay within 0.4 of its start and end at least 0.6 away from every visit of that
        /// night.
        /// </summary>
        [Fact]
        public void Create_MovesAForestCallOnlyWhereNoVisitIsNear()
        {
            float[] first = { 21.5f, 27f };
            bool moved = false;
            for (int seed = 1; seed <= 40; seed++)
            {
                var c = Campaign.Create(3, new CampaignProgress { Seed = seed });
                for (int i = 0; i < first.Length; i++)
                {
                    float h = c.ForestCalls[i].Hour;
                    // A call left in place is not checked against the visits at all; only moved
                    // calls must keep their distance.
                    if (h == first[i]) continue;
                    moved = true;
                    Assert.InRange(h, first[i] - 0.4f, first[i] + 0.4f);
                    Assert.All(c.Visits, v => Assert.True(System.Math.Abs(v.Hour - h) >= 0.6f));
                }
            }
            // Without this, a run in which no seed ever moves a call would pass the loop without
            // testing anything.
            Assert.True(moved);
        }

        /// <summary>
        /// Night 7's five visits come in list order, each within 0.3 of its fixed hour, and exactly
        /// one of them is not a host_ visitor.
        /// </summary>
        [Fact]
        public void Create_LastNightBringsFourHostsAndOneFromTheVillage()
        {
            var c = Campaign.Create(7, new CampaignProgress { Seed = 5 });
            float[] hours = { 19.3f, 21.5f, 23.8f, 26f, 28.5f };
            Assert.Equal(5, c.Visits.Count);
            for (int i = 0; i < hours.Length; i++) Assert.InRange(c.Visits[i].Hour, hours[i] - 0.3f, hours[i] + 0.3f);
            var hosts = c.Visits.Where(v => v.Visitor.Id.StartsWith("host_")).ToList();
            Assert.Equal(4, hosts.Count);
            Assert.All(hosts, v => Assert.False(v.Visitor.IsHuman));
            // Single throws unless exactly one visit lies outside hosts, so this line also proves
            // there is only one villager.
            Assert.Contains(c.Visits.Single(v => !hosts.Contains(v)).Visitor.Id, new[] { "vasek", "pepik", "karel" });
        }

        /// <summary>
        /// Night 0 and night 12 give the same evenings that nights 1 and 7 would get, counting one
        /// day per night from night 3, so numbers outside 1 to 7 act as the nearest end; the
        /// morning is always the next day.
        /// </summary>
        [Theory]
        [InlineData(3, "January 1st, 1988", "January 2nd, 1988")]
        [InlineData(0, "December 30th, 1987", "December 31st, 1987")]
        [InlineData(12, "January 5th, 1988", "January 6th, 1988")]
        public void Dates_NameTheEveningAndTheMorningAfter(int night, string evening, string morning)
        {
            Assert.Equal(evening, Campaign.Date(night));
            Assert.Equal(morning, Campaign.MorningDate(night));
        }

        /// <summary>
        /// Froze is the only echo set, and its line goes in as the second intro line, while every
        /// other line keeps its order one place further down.
        /// </summary>
        [Fact]
        public void Intro_TellsLastNightsEchoesRightAfterTheDate()
        {
            var p = new CampaignProgress { Echo = NightEcho.Froze };
            var plain = Campaign.Intro(4);
            var told = Campaign.Intro(4, p);
            Assert.Equal(plain.Length + 1, told.Length);
            Assert.Equal(Campaign.Date(4) + ".", told[0]);
            Assert.Contains("They found a man by your fence", told[1]);
            Assert.Equal(plain.Skip(1), told.Skip(2));
            Assert.Equal(Campaign.Intro(1), Campaign.Intro(1, p));   // there is no night before the first
        }

        /// <summary>
        /// Three flags set still give only two lines; which two, and in what order, is pinned by
        /// the texts expected.
        /// </summary>
        [Fact]
        public void EchoLines_KeepTheFirstTwoInTheirOrder()
        {
            var lines = Campaign.EchoLines(NightEcho.Kind | NightEcho.Watched | NightEcho.LetIn);
            Assert.Equal(2, lines.Count);
            Assert.Contains("What did you let in?", lines[0]);
            Assert.Contains("trodden flat", lines[1]);
            lines = Campaign.EchoLines(NightEcho.Circled | NightEcho.TurnedAway | NightEcho.Hejkal);
            Assert.Contains("calls from the trees", lines[0]);
            Assert.Contains("standing in the frost", lines[1]);
            Assert.Empty(Campaign.EchoLines(NightEcho.None));
        }

        [Fact]
        public void Record_CarriesTheNightIntoTheNextOnes()
        {
            var r = new MorningReport();
            r.Entries.Add(new MorningEntry { VisitorId = "false_vasek", Imitates = "vasek", Outcome = Outcome.Harmed });
            r.Entries.Add(new MorningEntry { VisitorId = "false_vasek_2", Imitates = "vasek", Outcome = Outcome.Harmed });
            r.Entries.Add(new MorningEntry { VisitorId = "tourist", WasHuman = true, Outcome = Outcome.Froze });
            r.Entries.Add(new MorningEntry { VisitorId = "pepik", WasHuman = true, Outcome = Outcome.WentHome });
            r.Entries.Add(new MorningEntry { VisitorId = "false_karel", Outcome = Outcome.Circled });
            var p = new CampaignProgress { Seed = 7, ChoppedLogs = 3 };
            // Record takes the night number from its first argument and reads each entry: the two
            // Harmed impostors count two let in and name vasek once in MissingNext, the frozen
            // tourist counts one frozen and sets TomasFroze, pepik going home as a human gives
            // TurnedAway, and false_karel's Circled gives Circled.
            p.Record(2, r);
            Assert.Equal(2, p.Night);
            Assert.Equal(NightEcho.LetIn | NightEcho.Froze | NightEcho.TurnedAway | NightEcho.Circled, p.Echo);
            Assert.Equal(1, p.HumansFrozen);
            Assert.Equal(2, p.CreaturesLetIn);
            Assert.Equal(new[] { "vasek" }, p.MissingNext);
            Assert.True(p.TomasFroze);

            // Night 3 built from this progress differs from an untouched one: a lower starting
            // sanity, a gust pace of 1.15, and rudolf bringing 2 logs.
            var three = Campaign.Create(3, p);
            Assert.Equal(0.87f, three.StartSanity, 5);                 // 0.92, less 0.05 for what got in
            Assert.Equal(1.15f, three.GustPace, 5);
            Assert.Equal(5, three.Supplies.Woodpile);                  // 2 and the 3 chopped
            Assert.Equal(2, three.Visits.Single(v => v.Visitor.Id == "rudolf").Visitor.GiftLogs);
            // What a night leaves can reach several nights ahead: tomas_dead comes on night 5, and
            // on night 6 vasek is missing while false_vasek_2 comes.
            Assert.Contains(Campaign.Create(5, p).Visits, v => v.Visitor.Id == "tomas_dead");
            var six = Campaign.Create(6, p);
            Assert.DoesNotContain(six.Visits, v => v.Visitor.Id == "vasek");
            Assert.Contains(six.Visits, v => v.Visitor.Id == "false_vasek_2");

            // The echo and the missing are the last night's alone; the counts keep growing.
            p.Record(3, new MorningReport());
            Assert.Equal(NightEcho.None, p.Echo);
            Assert.Empty(p.MissingNext);
            Assert.Equal(2, p.CreaturesLetIn);
        }

        /// <summary>
        /// A Helped human and nothing else gives Kind; a non-human who went home adds no
        /// TurnedAway, unlike the human pepik in the Record test. Once the Hejkal circles and the
        /// window is watched, Kind drops out and only those two flags remain; a null report gives
        /// None rather than throwing.
        /// </summary>
        [Fact]
        public void EchoOf_GivesKindOnlyToAQuietNight()
        {
            var r = new MorningReport();
            r.Entries.Add(new MorningEntry { WasHuman = true, Outcome = Outcome.Helped });
            r.Entries.Add(new MorningEntry { WasHuman = false, Outcome = Outcome.WentHome });   // not one of ours
            Assert.Equal(NightEcho.Kind, CampaignProgress.EchoOf(r));
            r.HejkalCircles = true;
            r.WindowWatched = true;
            Assert.Equal(NightEcho.Hejkal | NightEcho.Watched, CampaignProgress.EchoOf(r));
            Assert.Equal(NightEcho.None, CampaignProgress.EchoOf(null));
        }

        /// <summary>
        /// The rows read as a priority list: a harm on the last night wins whatever else holds, two
        /// frozen give Alone even with three let in, one frozen gives NextWinter whether the chalk
        /// is fresh or not, and only with none frozen does SixthOfJanuary come.
        /// </summary>
        [Theory]
        [InlineData(true, 2, 0, true, Ending.Opened, "You opened.")]
        [InlineData(false, 2, 3, false, Ending.Alone, "You kept them all out.")]
        [InlineData(false, 1, 0, false, Ending.NextWinter, "waiting for next winter")]
        [InlineData(false, 1, 3, true, Ending.NextWinter, "waiting for next winter")]
        [InlineData(false, 0, 2, true, Ending.SixthOfJanuary, "January 6th.")]
        public void EndingFor_PicksTheEndingByItsPriority(bool harmedLast, int frozen, int letIn, bool chalkFresh,
            Ending expected, string text)
        {
            var p = new CampaignProgress { HumansFrozen = frozen, CreaturesLetIn = letIn };
            var last = new MorningReport();
            // An otherwise blank entry whose outcome is Harmed is enough for Opened; who it was
            // does not matter.
            if (harmedLast) last.Entries.Add(new MorningEntry { Outcome = Outcome.Harmed });
            Ending e = Campaign.EndingFor(p, last, chalkFresh);
            Assert.Equal(expected, e);
            Assert.Contains(text, Campaign.EndingText(e));
        }
    }
}
