/*
 * Plays the game scene through GameTest, using string commands such as goto, press e, hold and
 * wait, and checks messages with Saw and prompts with Shows. Each test starts a night, fresh or
 * from a saved campaign through StartNightOf. It waits in half-second steps with Until for the
 * wind, her chores, the chalk, the fumigation pan or sleep to reach a state. Then it asserts on
 * the scene components and on NightRunner's NightState. Some tests shorten a component's timing in
 * the callback that runs before the night starts, so the event happens within the waiting limits.
 */
using System;
using System.Linq;
using Cottage.Core;
using UnityEngine;
using Xunit;

namespace Cottage.Tests.Game
{
    /// <summary>The wind at the latches and curtains, her chores through the night, and sleep.</summary>
    public sealed class ChoresTests : GameTest
    {
        /// <summary>
        /// GameObject.Find returns null for an unknown name, so a misspelt object ends the test
        /// with a null reference.
        /// </summary>
        static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

        /// <summary>
        /// Read anew on each use, so it always gives the state of the night currently running.
        /// </summary>
        static NightState Night => NightRunner.Instance.State;

        /// <summary>A saved campaign at that night: the menu offers to continue it, then the intro is skipped.</summary>
        void StartNightOf(int night, Action beforeItStarts = null)
        {
            LoadSaved(night);
            // The callback runs after loading and before the night starts, so changes to scene
            // components apply from the first second.
            beforeItStarts?.Invoke();
            StartNight();
            Assert.Equal(night, Night.Config.Night);
        }

        /// <summary>Runs half seconds until the condition holds, failing after that many seconds.</summary>
        void Until(Func<bool> condition, float seconds)
        {
            // The condition is checked before each wait, so one that already holds costs no time.
            for (float t = 0f; !condition(); t += 0.5f)
            {
                // The limit is checked before each wait, so up to the given number of seconds may
                // pass before the test fails.
                Assert.True(t < seconds, "waited in vain");
                Do("wait 0.5");
            }
        }

        // ── the wind ─────────────────────────────────────────────

        [Fact]
        public void TheWindLoosensALatchAndTheCurtainTightensIt()
        {
            StartNight();
            // A checked bolt is left alone for a while, so the wind goes for the casement.
            Do("goto WorkshopDoor", "press e");
            Assert.True(Saw("The bolt holds."));
            var casement = Find<GustTarget>("Casement");
            Until(() => GustManager.Instance.LooseTarget != null, 90f);
            Assert.Same(casement, GustManager.Instance.LooseTarget);

            Do("goto Curtain_Bedroom");
            Assert.True(Shows("Tighten the latch"));
            // The first press at the curtain goes to the loose latch, not to the curtain.
            Do("press e", "wait 0.5");
            Assert.Equal(GustTarget.Status.Fine, casement.State);
            Assert.Null(GustManager.Instance.LooseTarget);
            // The press went to the latch, not to the curtain.
            Assert.False(Find<CurtainInteractable>("Curtain_Bedroom").Drawn);
            // Only a second press draws the curtain.
            Do("press e");
            Assert.True(Find<CurtainInteractable>("Curtain_Bedroom").Drawn);
        }

        [Fact]
        public void ALatchLeftLooseBurstsOpenLetsTheColdInAndKeepsHimFromBedTillShut()
        {
            StartNight();
            Do("goto WorkshopDoor", "press e");
            var casement = Find<GustTarget>("Casement");
            // Left loose long enough, the casement bursts open within 150 s.
            Until(() => casement.State == GustTarget.Status.Open, 150f);
            Assert.Equal(1, GustManager.Instance.Bursts);
            // The burst is counted once, and Heat counts the casement as an open window.
            Assert.Equal(1, Night.Heat.OpenWindows);

            Do("goto Bed", "press e");
            Assert.True(Saw("Somewhere the wind is getting in"));
            // Sleep is refused while a window stands open.
            Assert.False(BedInteractable.Asleep);

            Do("goto Curtain_Bedroom");
            Assert.True(Shows("Close the window"));
            Do("press e", "wait 0.5");
            Assert.Equal(GustTarget.Status.Fine, casement.State);
            Assert.Equal(0, Night.Heat.OpenWindows);
            Assert.Null(GustManager.Instance.LooseTarget);
        }

        [Fact]
        public void TappingOnTheGlassWakesTheSleeper()
        {
            // Night two: the wind knocks on the panes, and tonight it knocks first.
            StartNightOf(2, () => { GustManager.Instance.KnockChance = 1f; GustManager.Instance.FirstEventAfter = 6f; });
            Do("goto Bed", "press e");
            Assert.True(BedInteractable.Asleep);
            Until(() => !BedInteractable.Asleep, 20f);
            Assert.Equal(1, GustManager.Instance.Knocks);
            Assert.True(Saw("You sit up. Something in the house."));
            // He is woken by the knock, not by the dream line from the sleep test.
            Assert.False(Saw("somebody walks round the house"));
        }

        // ── her chores ───────────────────────────────────────────

        [Fact]
        public void HerChoresComeUndoneAndAreDoneAgain()
        {
            StartNightOf(5);
            // From the third night the hall mirror hangs askew.
            Assert.Equal(7f, Vector3.Angle(GameObject.Find("Mirror").transform.up, Vector3.up), 1);

            Do("goto Saucer");
            Assert.True(Shows("Pour milk into the saucer"));
            Do("press e");
            Assert.True(Find<HouseSpirit>("Saucer").Fed);
            // Feeding the saucer uses the only milk in store.
            Assert.Equal(0, Night.Supplies.Milk);

            // A cloth slips, then the clock stops; by then the chalk has paled.
            var cloths = UnityEngine.Object.FindObjectsByType<MirrorCloth>(FindObjectsSortMode.None);
            // Up to 200 s for a cloth to slip and the clock to halt, both at once.
            Until(() => cloths.Any(c => !c.Covered) && Night.Clock.Halted, 200f);
            var slipped = cloths.First(c => !c.Covered);
            Do("goto " + slipped.name);
            Assert.True(Shows("Cover the mirror"));
            Do("press e");
            Assert.True(slipped.Covered);

            Do("goto Clock");
            Assert.True(Shows("The clock has stopped at"));
            // Winding takes a held press, here 2.2 s.
            Do("hold e 2.2");
            Assert.True(Night.Clock.PendulumRunning);
            // A stopped clock wound from the third night on gives up the cellar key.
            Assert.True(Saw("a small iron key"));
            Assert.True(GameFlow.Instance.Progress.CellarKey);

            Do("goto Chalk");
            Assert.True(Shows("Retrace the chalk (3 left)"));
            Do("press e");
            var chalk = Find<ChalkMark>("Chalk");
            // One retrace uses a stick of chalk, 3 to 2, and makes the mark fully fresh again.
            Assert.Equal(2, chalk.Chalk);
            Assert.True(chalk.Fresh > 0.99f);
        }

        [Fact]
        public void SmokingTheHouseLateStillCalmsTheNightAfterTheMiss()
        {
            // Moving the deadline to 17.5 lets the miss happen within a minute.
            StartNightOf(6, () => Find<FumigationPan>("Pan").DeadlineHour = 17.5f);
            var pan = FumigationPan.Instance;
            Assert.True(Saw("She smoked the whole house before eleven"));
            Until(() => pan.Missed, 60f);
            Do("wait 0.5");
            Assert.Equal(0.6f, GustManager.Instance.KnockChance);
            // After the miss, knocks and phantom lights become more likely, and the Unsmoked drain
            // is recorded.
            Assert.Equal(0.7f, PhantomLight.Instance.Chance);
            Assert.True(Night.Sanity.Ledger.Of(SanityCause.Unsmoked) >= 0.08f);

            // The stove burns, so embers can be taken: through every room on the ground floor.
            Do("goto Pan", "press e");
            Assert.True(pan.Carrying);
            // The route carries the pan through each ground-floor room, pausing in each one.
            Do("wait 1.5", "goto Keyhole", "wait 1.5", "goto Knife", "wait 1.5", "goto Bed", "wait 1.5",
               "goto Window_Workshop", "wait 1.5", "hold s 4", "wait 1.5");
            // On failure, the message lists the rooms that were smoked.
            Assert.True(pan.Done, string.Join(",", pan.Smoked));
            Assert.True(Saw("Every room smells of juniper."));
            Do("wait 0.5");
            Assert.Equal(0.2f, GustManager.Instance.KnockChance);
            // Smoking the whole house late still lowers both chances, below what they were after
            // the miss.
            Assert.Equal(0.15f, PhantomLight.Instance.Chance);
        }

        [Fact]
        public void SourMilkIsPouredInVainAndLeavesNone()
        {
            StartNightOf(2);
            // With only sour milk in store, pouring wastes it and leaves the saucer unfed.
            Night.Supplies.SourMilk = 1;
            Do("goto Saucer", "press e");
            Assert.True(Saw("The milk comes out in sour lumps."));
            Assert.False(Find<HouseSpirit>("Saucer").Fed);
            Do("wait 0.2");
            Assert.True(Shows("No milk left"));
        }

        [Fact]
        public void AFadedMarkWithNoChalkLeftRattlesTheDoor()
        {
            // A 5 s fade lets all three retraces and the final fading fit within the waiting
            // limits.
            StartNightOf(5, () => Find<ChalkMark>("Chalk").FadeSeconds = 5f);
            var chalk = Find<ChalkMark>("Chalk");
            Do("goto Chalk");
            for (int i = 3; i > 0; i--)
            {
                // Each retrace waits until freshness falls to 0.6, and the prompt then counts the
                // chalk left.
                Until(() => chalk.Fresh <= 0.6f, 10f);
                Assert.True(Shows($"Retrace the chalk ({i} left)"));
                Do("press e");
            }
            Assert.Equal(0, chalk.Chalk);
            Until(() => chalk.Faded, 10f);
            Do("wait 0.1");
            Assert.True(Shows("No chalk left"));
            Do("press e");
            // With no chalk left, the press changes nothing and the mark stays faded.
            Assert.True(chalk.Faded);
            Until(() => chalk.Rattles > 0, 30f);
            // A faded mark rattles the door and records at least 0.02 under Chalk.
            Assert.True(Night.Sanity.Ledger.Of(SanityCause.Chalk) >= 0.02f);
        }

        // ── sleep ────────────────────────────────────────────────

        [Fact]
        public void TheKnifeUnderThePillowAndTheRagInTheKeyholeThenSleep()
        {
            StartNight();
            Do("goto Knife", "press e");
            Assert.True(KnifeInteractable.Held);
            Do("goto Bed");
            Assert.True(Shows("Put the knife under the pillow"));
            Do("press e");
            // Putting the knife under the pillow does not start sleep.
            Assert.True(BedInteractable.KnifeUnderPillow);
            Assert.False(BedInteractable.Asleep);
            Do("goto Keyhole", "press e");
            Assert.True(KeyholeInteractable.Plugged);
            // With the knife under the pillow and the keyhole plugged, NightmareChance is down to
            // 0.05.
            Assert.Equal(0.05f, BedInteractable.NightmareChance, 3);

            float hour = Night.Clock.Hour;
            Do("goto Bed", "press e");
            Assert.True(Saw("You lie down in your clothes."));
            Until(() => !BedInteractable.Asleep, 20f);
            Assert.True(Saw("Every time you close your eyes, somebody walks round the house."));
            // Asleep, the night ran eight times as fast.
            Assert.True(Night.Clock.Hour - hour > 1f);
        }

        [Fact]
        public void AFalseAwakeningUndoesHerChoresAndHerBedIsSmoothedAgain()
        {
            StartNightOf(5);
            Do("goto Bed", "press e");
            // Awake for a moment before the false awakening, lying down again starts no second sleep.
            Until(() => !BedInteractable.Asleep, 30f);
            // Pressing again at once starts no second sleep, as the single lie-down line shows.
            Do("press e");
            Until(() => Saw("Was that waking up?"), 40f);
            Assert.Single(Seen, s => s.Contains("You lie down in your clothes."));
            Do("wait 1");
            Assert.False(BedInteractable.Asleep);
            // The false awakening uncovers every mirror, halts the clock and rumples her bed.
            Assert.All(UnityEngine.Object.FindObjectsByType<MirrorCloth>(FindObjectsSortMode.None), c => Assert.False(c.Covered));
            Assert.True(Night.Clock.Halted);
            var bed = Find<GrandmaBed>("GrandmaBed");
            Assert.True(bed.Rumpled);

            Do("goto GrandmaBed");
            Assert.True(Shows("Smooth the duvet"));
            Do("press e");
            // Smoothing the duvet clears Rumpled and shows the warm-duvet line.
            Assert.False(bed.Rumpled);
            Assert.True(Saw("The duvet is warm."));
        }
    }
}
