/*
 * Checks the house's own storyline. Her things are carried one at a time to the crate and
 * scattered again by an open cellar hatch; the cellar holds its key, crock and tea tin; there are
 * the diary chest and the photograph, each night's goal and rule, and the events the house starts
 * by itself. Tests seed campaign progress through ContinueNight with a night number and a setup
 * callback, jump the night clock with Until, and assert on progress masks, sanity, the notebook
 * and the shown text. Progress bitmasks carry packed, scattered and burnt state between nights, so
 * the tests check their bit values directly.
 */
using System.Linq;
using Cottage.Core;
using Cottage.Core.Scenarios;
using UnityEngine;
using Xunit;
using Kind = Cottage.HouseEvents.Kind;
using Object = UnityEngine.Object;

namespace Cottage.Tests.Game
{
    /// <summary>Her things and the crate, the cellar, the night's goal and rule, and the house's own events.</summary>
    public sealed class HouseTests : GameTest
    {
        /// <summary>
        /// Properties, so after ContinueNight each access reads the new night, progress and events
        /// instance.
        /// </summary>
        static NightState Night => NightRunner.Instance.State;
        static CampaignProgress Progress => GameFlow.Instance.Progress;
        static HouseEvents Events => HouseEvents.Instance;

        /// <summary>
        /// Single fails the test when the scene holds no item of that name, or more than one.
        /// </summary>
        static CleanupItem Item(string name) => CleanupItem.All.Single(i => i.name == name);

        /// <summary>The night's clock moved on to the hour, as if the hours between had passed quietly.</summary>
        static void Until(float hour) => Night.Clock.Tick(Night.Clock.SecondsUntil(hour));

        [Fact]
        public void HerThingsGoFromHandToTheCrate()
        {
            StartNight();
            // A short wait lets the focused item's prompt appear.
            Do("goto CleanShawl", "wait 0.2");
            Assert.True(Shows("Take her shawl"));
            // Holding E for a second picks the shawl up, shows its memory and copies it into the
            // notebook.
            Do("hold e 1");
            var shawl = Item("CleanShawl");
            Assert.Same(shawl, HeldThing.Current);
            Assert.True(Saw("Her shawl still smells of woodsmoke"));
            Assert.Contains(Notebook.Letters, l => l.StartsWith("Her shawl"));

            // One thing at a time: the cups stay where they are.
            Do("goto CleanCups", "wait 0.2");
            // With the shawl in hand, the cups show a full-hands prompt and the hold leaves them
            // in place.
            Assert.True(Shows("Your hands are full"));
            Do("hold e 1");
            Assert.False(Item("CleanCups").Held);

            Do("goto Crate", "wait 0.2");
            Assert.True(Shows("Put it in the crate"));
            // The crate takes the held thing: it is marked done, the hands empty, and bit 0 of
            // CleanedMask is set for the shawl.
            Do("press e", "wait 0.2");
            Assert.True(shawl.Done);
            Assert.Null(HeldThing.Current);
            Assert.True(Shows("Grandmother's things: 1 of 6 packed"));
            Assert.Equal(1, Progress.CleanedMask);
            var pile = GameObject.Find("BoxPile").transform;
            // After one packed thing, the box pile shows its first box and keeps the second
            // hidden.
            Assert.True(pile.GetChild(0).gameObject.activeSelf);
            Assert.False(pile.GetChild(1).gameObject.activeSelf);
            Do("goto CleanShawl", "wait 0.2");
            // A packed thing no longer offers itself to be taken.
            Assert.False(Shows("Take her shawl"));

            // A thing whose look has no parent in the scene is scattered again whole, off the hand.
            var go = new GameObject("CleanScarf");
            go.SetActive(false);
            go.transform.SetPositionAndRotation(shawl.transform.position, shawl.transform.rotation);
            go.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.25f, 0.4f);
            var scarf = go.AddComponent<CleanupItem>();
            (scarf.Index, scarf.PromptText, scarf.Memory) = (6, "Take her scarf", "Her scarf.");
            scarf.Visual = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Removes the primitive's own collider, so only the item's box is aimed at.
            Object.DestroyImmediate(scarf.Visual.GetComponent<Collider>());
            scarf.Visual.transform.position = go.transform.position;
            go.SetActive(true);
            Do("goto CleanScarf", "hold e 1", "goto Crate", "press e");
            Assert.True(scarf.Done);
            // Scattering with no target leaves the visual with no parent, at unit scale and at the
            // item's position.
            scarf.ScatterTo(null);
            Assert.Null(scarf.Visual.transform.parent);
            Assert.Equal(Vector3.one, scarf.Visual.transform.localScale);
            Assert.Equal(go.transform.position, scarf.Visual.transform.position);
        }

        [Fact]
        public void AnOpenHatchAfterThreeLetsTheColdUpAndThrowsHerThingsAbout()
        {
            // Night 4 with the cellar open to use and bits 0, 1 and 3 packed (shawl, cups and
            // coats), which leaves the slippers.
            ContinueNight(4, p => { p.CellarSacksMoved = p.CellarUnlocked = true; p.CleanedMask = 0b1011; });
            // Packed on earlier nights, they start in the crate.
            Assert.True(Item("CleanCoats").Done);
            Assert.False(Item("CleanSlippers").Done);
            Night.Config.Visits.Clear();   // nobody at the door to hold the steps back
            Do("goto Hatch", "hold e 0.6");
            Assert.True(CellarHatch.Instance.Open);
            // Hours count on past 24, as the rule test's 23 to 24 shows, so 27 is three in the
            // morning. The 31 s that follow with the hatch still open let the cold in.
            Until(27f);
            Do("wait 31");
            Assert.True(Saw("Cold air pours out of the floor. Every flame in the house goes out at once."));
            Assert.False(Night.Heat.Burning);
            // Every packed thing comes out of the crate: scattered, not done, and within 0.3 m of
            // some scatter spot.
            foreach (var name in new[] { "CleanShawl", "CleanCups", "CleanCoats" })
            {
                var item = Item(name);
                Assert.True(item.Scattered && !item.Done);
                Assert.Contains(ScatterSpots.All, s => Vector3.Distance(s.position, item.transform.position) < 0.3f);
            }
            // The packed bits move whole into ScatteredMask as 0b1011, and CleanedMask drops to 0.
            Assert.Equal(0, Progress.CleanedMask);
            Assert.Equal(0b1011, Progress.ScatteredMask);

            // Found again: no memory, and the pockets were emptied the first time.
            int matches = Night.Supplies.Matches;
            Do("goto CleanCoats", "hold e 1");
            Assert.True(Item("CleanCoats").Held);
            Assert.True(Saw("Back into the crate with it."));
            Assert.False(Saw("In the pocket of the grey coat"));
            Assert.Equal(matches, Night.Supplies.Matches);

            // Shut in time, the steps stop and her things stay packed.
            ContinueNight(4, p => { p.CellarSacksMoved = p.CellarUnlocked = true; p.CleanedMask = 0b1011; });
            Night.Config.Visits.Clear();
            Do("goto Hatch", "hold e 0.6");
            Until(27f);
            // The hatch is shut 10 s after three, then 25 s more pass: 35 s in all, beyond the 31
            // s that scattered everything above, and nothing is lost.
            Do("wait 10", "hold e 0.6", "wait 25");
            Assert.False(CellarHatch.Instance.Open);
            Assert.True(Saw("You slam the hatch down and stand on it. The steps stop."));
            Assert.False(Saw("Cold air pours out"));
            Assert.True(Item("CleanCoats").Done);
            Assert.True(Night.Heat.Burning);
        }

        [Fact]
        public void TheCellarOpensWithTheKeyAndHoldsTheCrockAndTheTin()
        {
            // Before night 3 the sacks are only sacks.
            StartNight();
            // On the first night the hatch has no prompt.
            Do("goto Hatch", "wait 0.2");
            Assert.Null(CellarHatch.Instance.Prompt);

            ContinueNight(3);
            // On night 3 a 1.6 s hold moves the sacks and shows the padlocked hatch.
            Do("goto Hatch", "hold e 1.6", "wait 0.2");
            Assert.True(Progress.CellarSacksMoved);
            Assert.True(Shows("A hatch in the floor. Padlocked"));
            // Without the key the hold leaves the padlock locked.
            Do("hold e 1.2");
            Assert.False(Progress.CellarUnlocked);

            Progress.CellarKey = true;   // what the stopped clock gives on this night
            Do("wait 0.2");
            Assert.True(Shows("Unlock the padlock on the hatch"));
            // Unlocks the padlock, then a 0.6 s hold lifts the leaf, and the leaf's collider is
            // disabled.
            Do("hold e 1.1", "wait 0.2", "hold e 0.6");
            Assert.True(Progress.CellarUnlocked);
            Assert.True(CellarHatch.Instance.Open);
            Assert.False(CellarHatch.Instance.LeafCollider.enabled);

            // Down by the crock: the first visit, and knocking on the window above.
            Do("goto Crock", "wait 6");
            Assert.True(Progress.CellarVisited);
            Assert.True(NightGoal.Instance.Done);   // what was under the sacks: tonight's goal
            // The hold reads the crock and adds its contract to the notebook.
            Do("hold e 1.6");
            Assert.True(Saw("A stone crock full of salt"));
            Assert.Contains(CellarCrock.Contract, Notebook.Letters);
            var mitten = GameObject.Find("Mitten");
            // The mitten toggles: one hold takes it and hides it, and the next puts it back.
            Do("hold e 0.9");
            Assert.True(Progress.MittenTaken);
            Assert.False(mitten.activeSelf);
            Do("wait 0.5", "hold e 0.9");
            Assert.False(Progress.MittenTaken);
            Assert.True(mitten.activeSelf);
            // Ten more seconds bring the voice at the window.
            Do("wait 10");
            Assert.True(Saw("Granny? Granny, let me in."));

            int matches = Night.Supplies.Matches, candles = Night.Supplies.Candles, salt = Night.Supplies.Salt;
            // The tin adds six matches, two candles and two salt only once; a second press adds
            // nothing.
            Do("goto TeaTin", "press e", "wait 0.2");
            Assert.Equal((matches + 6, candles + 2, salt + 2), (Night.Supplies.Matches, Night.Supplies.Candles, Night.Supplies.Salt));
            Assert.True(Progress.CellarTinTaken);
            Assert.False(Shows("Open the tea tin"));
            Do("press e");
            Assert.Equal(matches + 6, Night.Supplies.Matches);
        }

        [Fact]
        public void HerChestGivesOnePageANightAndNoneAhead()
        {
            // Night 4 with one page found: the goal names the chest, and the hold gives page 2.
            ContinueNight(4, p => p.DiaryPages = 1);
            Assert.Equal("Tonight: her chest in the attic. Read what she wrote in 1958", NightGoal.Instance.Text);
            Do("goto Chest", "hold e 1.6");
            Assert.Equal(2, Progress.DiaryPages);
            Assert.True(Saw("5. 1. 1958. It said: give me the boy"));
            Do("wait 0.2");
            Assert.True(NightGoal.Instance.Done);
            // Once tonight's page is taken, the chest has no prompt.
            Assert.Null(Object.FindFirstObjectByType<DiaryChest>().Prompt);

            // On night 3 with two pages found, the third waits for the next night.
            ContinueNight(3, p => p.DiaryPages = 2);
            Do("goto Chest", "hold e 1.6");
            Assert.True(Saw("Linen, moth balls, a christening gown. Nothing else."));
            Assert.Equal(2, Progress.DiaryPages);
        }

        [Fact]
        public void HerPhotographTellsItsLinesThenALateOne()
        {
            StartNight();
            // Each press tells one line, with 0.7 s between them; after the first the prompt
            // counts 2/3.
            Do("goto Photo", "press e", "wait 0.7");
            Assert.True(Saw("Her wedding photograph"));
            Assert.True(Shows("Look closer (2/3)"));
            Do("press e", "wait 0.7", "press e", "wait 0.7");
            Assert.True(Saw("you, five years old, on her knee"));
            // A fourth press ends the lines, and the prompt goes away.
            Do("press e", "wait 0.7");
            Assert.True(Saw("Nothing more here."));
            Assert.Null(Object.FindFirstObjectByType<MemoryInteractable>().Prompt);

            // Later in the night it has one more thing to show.
            Until(17f + 0.56f * 14f);
            Do("wait 0.2");
            Assert.True(Shows("Look closer"));
            Do("press e", "wait 0.2");
            Assert.True(Saw("your face is turned to the door"));

            // The back door has a prompt, but pressing it only says it is locked.
            Do("goto BackDoor", "wait 0.2");
            Assert.True(Shows("The door is locked and barred"));
            Do("press e", "wait 0.2");
            Assert.True(Shows("Locked."));
        }

        [Fact]
        public void TheFirstNightsGoalIsAnnouncedRemindedAndRewarded()
        {
            StartNight();
            // The night's goal is announced within nine seconds.
            Do("wait 9");
            Assert.True(Shows("Tonight: start on her things – the shawl, the cups, the slippers"));
            Night.Config.Visits.Clear();   // nobody at the door to hold the reminder back
            // 17 + 0.46 × 14 = 23.44; 26 s after that hour the reminder is said.
            Until(17f + 0.46f * 14f);
            Do("wait 26");
            Assert.True(Saw("Half the night gone, and I still haven't done what I came for."));

            // Two of the three named things are not enough to meet the goal.
            foreach (var name in new[] { "CleanShawl", "CleanCups" })
                Do("goto " + name, "hold e 1", "goto Crate", "press e");
            Assert.False(NightGoal.Instance.Done);
            Do("goto CleanSlippers", "hold e 1", "goto Crate");
            // Sanity is set to 0.5 just before the last thing goes in, so the reward shows as a
            // rise of about 0.1.
            Night.Sanity.Set(0.5f);
            Do("press e", "wait 0.2");
            Assert.True(NightGoal.Instance.Done);
            Assert.True(Shows("That is tonight's done. You breathe a little easier."));
            Assert.InRange(Night.Sanity.Value, 0.6f, 0.62f);
        }

        [Fact]
        public void AGoalMetBeforeDuskGivesWayToWhatIsLeft()
        {
            // The coats (bit 3) were packed before night 2, so its goal falls back to what is
            // left.
            ContinueNight(2, p => p.CleanedMask = 1 << 3);
            Do("wait 9.5");
            Assert.True(Shows("Tonight: pack what is still left of her things"));

            // With everything packed the last night has no goal.
            ContinueNight(7, p => p.CleanedMask = 0b111111);
            Assert.Null(NightGoal.Instance.Text);
            Do("goto Crate", "wait 0.2");
            Assert.True(Shows("Grandmother's things: 6 of 6 packed"));
        }

        [Fact]
        public void TheNightsRuleIsAnnouncedStruckAndKept()
        {
            ContinueNight(4);
            // The rule is announced within 19 s.
            Do("wait 19");
            Assert.True(Saw("Her rule for tonight: from 23:00 till 00:00 tread softly"));
            Until(23f);
            Do("wait 0.2");
            Assert.True(Saw("It is time. Softly now. Crouch, and go slowly."));
            float before = Night.Sanity.Value;
            // Walking upright for 3.5 s forward and back during the hour strikes once and costs
            // more than 0.05 sanity.
            Do("hold w 3.5", "hold s 3.5");
            Assert.Equal(1, NightRules.Instance.Rule.Strikes);
            Assert.True(Saw("The boards answer your step."));
            Assert.True(before - Night.Sanity.Value > 0.05f);
            // At midnight the hour ends; once the rule is broken, the release message never comes.
            Until(24f);
            Do("wait 0.2");
            Assert.True(NightRules.Instance.Ended);
            Assert.False(NightRules.Instance.KeptSoFar);
            Assert.False(Saw("You can walk upright again."));

            // Crouched, the same walk breaks nothing, and the hour kept is rewarded.
            ContinueNight(4);
            Until(23f);
            // C crouches before the same walk, which then strikes nothing.
            Do("wait 0.2", "press c", "hold w 3.5", "hold s 3.5");
            Assert.Equal(0, NightRules.Instance.Rule.Strikes);
            // Starting from 0.5, the kept hour ends with sanity near 0.57.
            Night.Sanity.Set(0.5f);
            Until(24f);
            Do("wait 0.2");
            Assert.True(NightRules.Instance.KeptSoFar);
            Assert.True(Saw("The hour is over. You can walk upright again."));
            Assert.InRange(Night.Sanity.Value, 0.56f, 0.58f);
        }

        [Fact]
        public void TheRadioIsSwitchedOffByHand()
        {
            StartNight();
            // The radio offers nothing until its event runs.
            Do("goto Radio", "wait 0.2");
            Assert.False(Shows("Switch off the radio"));
            // Forcing the event starts it and gives the radio an AudioSource.
            Assert.True(Events.Force(Kind.Radio));
            Assert.NotNull(Events.Radio.GetComponent<AudioSource>());
            Do("wait 0.2");
            Assert.True(Shows("Switch off the radio"));
            Night.Sanity.Set(0.5f);
            // A 1.2 s hold switches the radio off: the event counts as handled, the audio source
            // is removed, and sanity rises from 0.5 to between 0.52 and 0.526.
            Do("hold e 1.2");
            Assert.Equal((Kind.None, 1, 0), (Events.Active, Events.Handled, Events.Ignored));
            Assert.True(Saw("You turn the knob. It was off already."));
            Assert.Null(Events.Radio.GetComponent<AudioSource>());
            Assert.InRange(Night.Sanity.Value, 0.52f, 0.526f);
        }

        [Fact]
        public void ARockingChairLeftAloneBitesAndStops()
        {
            // Night 2, with the chair's resting rotation saved for the final check.
            ContinueNight(2);
            Night.Config.Visits.Clear();   // nobody at the door to stop the event's clock
            var rest = Events.Chair.localRotation;
            Assert.True(Events.Force(Kind.Chair));
            // After 15 s the thought comes and the chair is rocking.
            Do("wait 15");
            Assert.True(Saw("That is inside the house. I should go and see to it."));
            Assert.NotEqual(rest, Events.Chair.localRotation);
            Do("wait 64");
            // The bite is booked to the unseen, apart from what the wind or the night take meanwhile.
            float before = Night.Sanity.Ledger.Of(SanityCause.Unseen);
            // The event runs out unanswered within these last two seconds (between 79 and 81 s),
            // counts as ignored, books 0.055 to 0.07 to unseen sanity, and returns the chair to
            // rest.
            Do("wait 2");
            Assert.Equal((Kind.None, 0, 1), (Events.Active, Events.Handled, Events.Ignored));
            Assert.InRange(Night.Sanity.Ledger.Of(SanityCause.Unseen) - before, 0.055f, 0.07f);
            Assert.Equal(rest, Events.Chair.localRotation);
        }

        [Fact]
        public void StepsOverheadEndInWetPrintsWhereTheyStop()
        {
            StartNight();
            Assert.True(Events.Force(Kind.Steps));
            // Visits each step end while the event still runs. Arriving at the right one ends the
            // event, and only that end's first child, the prints, is shown.
            foreach (var end in Events.StepEnds)
                if (Events.Active == Kind.Steps) Do("goto " + end.name, "wait 0.2");
            Assert.Equal((Kind.None, 1), (Events.Active, Events.Handled));
            Assert.True(Saw("Nobody. Wet prints on the boards"));
            Assert.Single(Events.StepEnds, e => e.GetChild(0).gameObject.activeSelf);
        }

        [Fact]
        public void KnockingUnderTheHatchIsHeldDownOrFliesItOpen()
        {
            // Night 3 with the hatch already free to open.
            ContinueNight(3, p => { p.CellarSacksMoved = p.CellarUnlocked = true; });
            Night.Config.Visits.Clear();
            Assert.True(Events.Force(Kind.Hatch));
            Do("goto Hatch", "wait 0.2");
            Assert.True(Shows("Stand on the hatch and hold it down"));
            // A 2.6 s hold on the hatch handles the knocking and keeps it shut.
            Do("hold e 2.6");
            Assert.Equal((Kind.None, 1), (Events.Active, Events.Handled));
            Assert.True(Saw("You stand on the hatch. One more knock"));
            Assert.False(CellarHatch.Instance.Open);

            Assert.True(Events.Force(Kind.Hatch));
            // Left alone for 66 s, the knocking counts as ignored and throws the hatch open.
            Do("wait 66");
            Assert.Equal(1, Events.Ignored);
            Assert.True(CellarHatch.Instance.Open);
            Assert.True(Saw("The hatch flies open. Cold comes up out of the dark."));
        }

        [Fact]
        public void HouseEventsComeOnlyWhereThePlayerIsNot()
        {
            // Set before the night starts, so the first event may come after three seconds.
            Events.FirstAfter = 3f;
            StartNight();
            // Upstairs by the radio on the first night, nothing fits: no steps above, no radio
            // at hand, no chair or hatch yet.
            Do("goto Radio", "wait 10");
            Assert.Equal(0, Events.Started);
            Do("goto Crate", "wait 45");
            Assert.Equal(1, Events.Started);
            Assert.Contains(Events.Active, new[] { Kind.Steps, Kind.Radio });

            // The ambient cellar sounds come from under the hatch, never right under the player.
            Assert.True(AmbientDirector.Instance.Trigger("cellar_latch"));
            Do("goto Hatch");
            Assert.False(AmbientDirector.Instance.Trigger("cellar_latch"));
        }
    }
}
