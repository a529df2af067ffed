/*
 * Runs nights to their end and checks what the player is shown afterwards. The breakdown test puts
 * in three sanity shocks and expects the failed screen to list their causes by size, in either
 * language. The tracks test puts an entry in the morning report, speeds the night to dawn and then
 * finds footprints under the flow object. The last theory calls the static morning line with no
 * night running.
 */
using System.Linq;
using Cottage.Core;
using Cottage.Example;
using UnityEngine;
using Xunit;

namespace Cottage.Tests.Game
{
    /// <summary>How a night ends: the breakdown screen's causes, the morning's tracks and lines.</summary>
    public sealed class NightEndTests : GameTest
    {
        [Theory]
        [InlineData("en", "The Klekanice – 45 % / The wind bursting in – 30 % / Noises in the house – 20 %")]
        [InlineData("cs", "Klekanice – 45 % / Vítr, který se vlámal dovnitř – 30 % / Zvuky v domě – 20 %")]
        public void TheBreakdownScreenNamesTheLargestCausesFirst(string language, string causes)
        {
            StartNight();
            Loc.SetLanguage(language);
            var sanity = NightRunner.Instance.State.Sanity;
            // The shocks go in as 20, 45 and 30 percent, so the expected order of 45, 30, 20 shows
            // the list is sorted by size and not by arrival.
            sanity.Shock(0.2f, SanityCause.HouseNoise);
            sanity.Shock(0.45f, SanityCause.Klekanice);
            sanity.Shock(0.3f, SanityCause.Gust);
            // What is left goes uncounted, so the three stand alone.
            sanity.Set(0f);
            Do("wait 2");
            Assert.Equal(FlowState.Failed, GameFlow.Instance.State);
            Assert.Contains(Host.Visible(), t => t.Contains(causes));
        }

        [Fact]
        public void AMorningAfterAVisitorWhoWalkedHomeHasTracksFromTheDoorToTheRoad()
        {
            StartNight();
            var runner = NightRunner.Instance;
            // The entry is written straight into the report, so no visitor has to reach the door
            // during the night.
            runner.State.Report.Entries.Add(new MorningEntry { VisitorId = "rudolf", WasHuman = true, Outcome = Outcome.WentHome, Tracks = Tracks.FromRoad });
            // The night runs fast to dawn, with the body kept warm so that it doesn't freeze.
            runner.TimeScale = 300f;
            while (GameFlow.Instance.State == FlowState.Night)
            {
                runner.State.Heat.WarmBody(1f);
                Game.Frame();
            }
            // The tracks are laid while the screen is black, after a fade of 1.5 s.
            Do("wait 2");
            Assert.Equal(FlowState.Morning, GameFlow.Instance.State);

            // The trail is looked up by a name built from the visitor id and the road.
            var trail = GameFlow.Instance.transform.Find("Footprints/Tracks rudolf to the road");
            var audio = AudioDirector.Instance;
            Assert.NotNull(trail);
            var prints = trail.Cast<Transform>().Select(p => p.position).ToList();
            // A print within half a metre of each end shows that the trail runs from the outside
            // door to the road point.
            Assert.Contains(prints, p => Vector3.Distance(p, audio.DoorOutside.position) < 0.5f);
            Assert.Contains(prints, p => Vector3.Distance(p, audio.RoadPoint.position) < 0.5f);

            var parent = new GameObject("Elsewhere").transform;
            // With null as its second argument, Spawn is expected to add nothing under a new
            // parent, even with the report that just produced the trail.
            Footprints.Spawn(runner.State.Report, null, parent);
            Assert.Equal(0, parent.childCount);
        }

        [Theory]
        [InlineData("rudolf", Outcome.BroughtWood, "An armful of split logs")]
        [InlineData("vasek", Outcome.BroughtWood, "fresh stack of wood")]
        [InlineData("vasek", Outcome.WentHome, "Familiar boot prints")]
        [InlineData("stranger", Outcome.Helped, "The stranger's tracks")]
        [InlineData("bare", Outcome.Left, "Beyond the threshold")]
        [InlineData("bare", Outcome.Repelled, "scattered salt")]
        public void TheMorningLineFollowsTheOutcomeTheCoreSets(string visitor, Outcome outcome, string line)
        {
            // Only "bare" counts as not human, and every case uses road tracks, so the line
            // depends only on the visitor and the outcome.
            var e = new MorningEntry { VisitorId = visitor, WasHuman = visitor != "bare", Outcome = outcome, Tracks = Tracks.FromRoad };
            Assert.Contains(line, GameFlow.MorningLine(e));
        }
    }
}
