/*
 * Drives the night scene through scripted input (Do, Shows, Saw) to check everything that happens
 * at the front door: knocks, questions by card and in typed words, opening, the bar, the salt, the
 * doorstep, a guest let in, and stepping outside. Most tests start a night with StartNight or
 * ContinueNight and then call UntilKnock, which speeds up the runner's clock until the named
 * visitor can be dealt with; StepToTheDoor then walks up and raises the cards. The assertions read
 * the runner's State, whose Current encounter and Report entries record each choice and outcome.
 * TimeScale is shared state on the runner, so every loop that raises it sets it back to 1, and the
 * scripted waits after it run in plain seconds.
 */
using Cottage.Core;
using Cottage.Core.Scenarios;
using UnityEngine;
using Xunit;

namespace Cottage.Tests.Game
{
    /// <summary>The front door: visitors, the bar, the salt, the doorstep, the guest, and going out at night.</summary>
    public sealed class DoorTests : GameTest
    {
        /// <summary>
        /// Read anew on every use, because the runner can begin the night again on a new state, as
        /// the salt case does, and a kept reference would point at the old one.
        /// </summary>
        static NightState State => NightRunner.Instance.State;

        /// <summary>Runs the night's clock fast until the named visitor knocks, then at its own pace.</summary>
        void UntilKnock(string id)
        {
            NightRunner.Instance.TimeScale = 12f;
            // Stops on the first frame the named visitor is current and can be interacted with.
            // The null-conditional keeps the test false while no encounter is running. The
            // 30000-frame cap turns a visitor who never comes into a failed assert instead of an
            // endless loop.
            for (int i = 0; i < 30000 && !(State.Current?.Visitor.Id == id && State.Current.CanInteract); i++) Game.Frame();
            NightRunner.Instance.TimeScale = 1f;
            // The message carries the hour and the night's fail reason, so a failure shows how far
            // the clock got and whether the night ended early.
            Assert.True(id == State.Current?.Visitor.Id, $"no {id} by {State.Clock.Hour}: {State.FailReason}");
        }

        /// <summary>Stands at the door with the visitor, the cards out.</summary>
        void StepToTheDoor(string id)
        {
            UntilKnock(id);
            // Pressing e at the door is what brings up the cards; AtDoor is a static flag that
            // holds for as long as they are up.
            Do("goto Door", "press e");
            Assert.True(DoorInteractable.AtDoor);
            Assert.True(Shows("At the door"));
        }

        public override void Dispose()
        {
            // The armful is the game's one static count; a scene without a woodpile never clears it.
            WoodStoreInteractable.DropCarried();
            base.Dispose();
        }

        [Fact]
        public void GoingOutAtNightGetsYouNoticedAndCaught()
        {
            StartNight();
            // Holding e for 2.6 s opens the door fully; 1.5 s only cracks it and it falls back
            // shut, as the hand-door test shows. The wait lets the door swing, and holding w walks
            // the player through.
            Do("goto Door", "hold e 2.6", "wait 1.5", "hold w 1");
            var outside = NightOutside.Instance;
            Assert.True(outside.Out);
            Assert.True(GameFlow.Instance.OutAtNight);
            Assert.True(Saw("The chopping block is just right of the door"));
            // Fifty seconds outside is long enough for the danger to climb all the way to Caught;
            // the two warning lines checked next appear on the way up.
            Do("wait 50");
            Assert.Equal(NightOutside.Stage.Caught, outside.Danger);
            Assert.True(Saw("Back inside, now!"));
            Assert.True(Saw("Breath on your neck. Run."));
            // Walking back to the door brings the player in and shuts the door behind them; the
            // creature then shows itself at the gap.
            Do("goto Door", "wait 1");
            Assert.False(outside.Out);
            Assert.False(DoorInteractable.Instance.IsOpen);
            Assert.True(Saw("It breathes at the gap under the door"));
        }

        [Fact]
        public void TheVoiceFromTheForestIsAnsweredWithQ()
        {
            // Night two with a fixed seed, so the same forest call comes on every run.
            ContinueNight(2, p => p.Seed = 3);
            NightRunner.Instance.TimeScale = 12f;
            // Runs fast until a call is active, capped at 20000 frames.
            for (int i = 0; i < 20000 && State.ActiveCall == null; i++) Game.Frame();
            NightRunner.Instance.TimeScale = 1f;
            Assert.True(Shows("Voice from the forest: „Hey! Hey!“"));
            // Q answers the call. This clears ActiveCall, sets HejkalBound, and counts one
            // answered call in the report.
            Do("press q");
            Assert.True(Saw("You call out: \"Hello? Who's there?\""));
            Assert.Null(State.ActiveCall);
            Assert.True(State.HejkalBound);
            Assert.Equal(1, State.Report.ForestCallsAnswered);
        }

        [Fact]
        public void VisitorIsSeenThroughTheWindowAndQuestionedByNumberAndInWords()
        {
            StartNight();
            UntilKnock("vasek");
            // The presence shows the figure that matches the visitor now at the door.
            Assert.Equal("Figure_Vasek", Object.FindFirstObjectByType<VisitorPresence>().Active.name);
            // Holding e at the window for 3.2 s is a look long enough to see the breath. The
            // encounter records it as ObservedBreath.
            Do("goto WindowByDoor", "hold e 3.2");
            Assert.True(Saw("Someone at the door. Mist forms on the glass."));
            Assert.True(State.Current.ObservedBreath);
            // Digit 1 plays the first card. Once that question has been asked, card 1 changes to
            // the next question.
            Do("goto Door", "press e", "press digit1");
            Assert.True(Saw("You ask: „Who's there?“  —  Voice behind the door: „It's me, Vašek."));
            Assert.True(Shows("1   „Where did you come from?“"));
            // Enter opens the text field, and a typed question is answered like a card. So
            // QuestionsAsked counts one card plus one typed question: 2.
            Do("press enter", "type Where are you from?", "press enter", "wait 0.5");
            Assert.True(Saw("You ask: „Where are you from?“  —  Voice behind the door: „From home, where else."));
            Assert.Equal(2, State.Current.QuestionsAsked);
        }

        [Fact]
        public void OpeningLetsTheWoodOntoTheStepAndItIsTakenThroughTheOpenDoor()
        {
            StartNight();
            StepToTheDoor("vasek");
            // Opening for Vašek settles his entry as BroughtWood at once, before the step is
            // touched.
            Do("hold e 2.6");
            Assert.Equal(Outcome.BroughtWood, State.Report.Entries[0].Outcome);
            Assert.True(DoorInteractable.Instance.IsOpen);
            Do("wait 1", "goto DoorstepItem");
            Assert.True(Shows("Carry in the wood (4)"));
            // The first press carries the four logs in. The count goes to WoodStoreInteractable's
            // static armful, which Dispose has to clear.
            Do("press e");
            Assert.Equal(4, WoodStoreInteractable.Carrying);
            Assert.True(Shows("Take what was left on the step"));
            // The second press takes the rest of the step: one milk goes to the supplies and the
            // doorstep empties.
            Do("press e");
            Assert.Equal(1, State.Supplies.Milk);
            Assert.False(State.HasDoorstep);
        }

        [Fact]
        public void UnderTheLitDoorTheVisitorsFeetShiftTheirWeight()
        {
            StartNight();
            // The lamp is another group's prop: one is lit here and carried.
            var lamp = new GameObject("TestLamp").AddComponent<LampInteractable>();
            lamp.LampLight = new GameObject("Flame").AddComponent<Light>();
            lamp.LampLight.transform.SetParent(lamp.transform, false);
            // Lights the lamp in the night state as well as on the prop; the assert shows the
            // state accepted it.
            Assert.True(State.LightLamp(0.0));
            // The lamp is carried, so its light goes wherever the player goes, down to the gap.
            lamp.PickUp();
            UntilKnock("vasek");
            // Crouched low by the gap, with the lamp.
            Do("press c", "wait 0.5", "goto DoorGapShadow", "wait 1");
            // The shadow falls once the knocking is over.
            Assert.False(State.Current.ObservedShadow);
            // After three more seconds the knocking is over and the shifting shadow is seen and
            // recorded.
            Do("wait 3");
            Assert.True(Saw("Under the door: the shadow of two feet, shifting from one to the other."));
            Assert.True(State.Current.ObservedShadow);
            // Late Vašek, still on the road, casts nothing; at the door his feet stand still.
            NightRunner.Instance.TimeScale = 12f;
            // Still at 12 times the speed, runs until late Vašek is current at all, without
            // waiting until he can be dealt with.
            for (int i = 0; i < 30000 && State.Current?.Visitor.Id != "late_vasek"; i++) Game.Frame();
            // Clears the captions seen so far, so the later Saw checks count only what comes after
            // this point. Without this, Vašek's earlier "shifting" line would make the last assert
            // fail.
            Seen.Clear();
            // On every frame of his approach, nothing may show under the door.
            while (State.Current.Phase == EncounterPhase.Approaching)
            {
                Assert.False(Shows("Under the door"));
                Game.Frame();
            }
            UntilKnock("late_vasek");
            Do("wait 4");
            Assert.True(Saw("Under the door: the shadow of two feet. They do not move at all."));
            Assert.False(Saw("shifting"));
        }

        [Theory]
        [InlineData(true, false, Outcome.Circled)]
        [InlineData(false, false, Outcome.Harmed)]
        [InlineData(false, true, Outcome.Repelled)]
        public void RefusedCreatureLeansOnTheDoorAndOnlyTheBarOrSaltKeepsItOut(bool hold, bool salt, Outcome expected)
        {
            // Night four with a fixed seed, the night on which false_lojza comes.
            ContinueNight(4, p => p.Seed = 3);
            if (salt)
            {
                // The runner begins the night again on a new state, which the salt must follow.
                NightRunner.Instance.StartNight(State.Config);
                // Holding e at the salt for 1.6 s pours the line onto the new state.
                Do("goto Salt", "hold e 1.6");
                Assert.True(Saw("You pour a thin line of salt across the threshold."));
            }
            StepToTheDoor("false_lojza");
            // Digit 5 refuses, and the creature starts to lean on the door.
            Do("press digit5");
            Assert.True(Saw("You shout: \"Go away! I'm not opening.\""));
            Assert.True(Saw("Something leans on the door."));
            // Holding e for 8.3 s keeps the bar down through the lean; just waiting leaves it. The
            // cases work out like this: held gives Circled with the door shut; neither bar nor
            // salt gives Harmed with the door forced; salt alone gives Repelled, but the door
            // still opens.
            Do(hold ? "hold e 8.3" : "wait 3");
            Assert.Equal(expected, State.Report.Entries[^1].Outcome);
            // A forced door swings open; a held one stays shut.
            Assert.Equal(!hold, DoorInteractable.Instance.IsOpen);
            // The wind line appears exactly when salt was poured.
            Assert.Equal(salt, Saw("The wind blows the salt off the threshold."));
        }

        [Fact]
        public void BreadAndSaltOnTheThresholdSendVasekHome()
        {
            StartNight();
            StepToTheDoor("vasek");
            // Digit 4 leaves bread and salt. This settles the visit as a Gift that sends him home,
            // takes the last bread, and puts the cards away.
            Do("press digit4");
            Assert.True(Saw("You put bread and salt on the threshold."));
            Assert.Equal(Decision.Gift, State.Report.Entries[0].Decision);
            Assert.Equal(Outcome.WentHome, State.Report.Entries[0].Outcome);
            Assert.Equal(0, State.Supplies.Bread);
            Assert.False(DoorInteractable.AtDoor);

            // He walks home; another visit played by his figure comes up the road meanwhile and keeps it.
            State.Config.Visits.Insert(1, new ScheduledVisit { Hour = State.Clock.Hour, Visitor = NightTwo.Vasek() });
            Do("wait 12");
            var figure = Object.FindFirstObjectByType<VisitorPresence>().Active;
            Assert.Equal("Figure_Vasek", figure.name);
            Assert.True(figure.gameObject.activeSelf);
        }

        [Fact]
        public void KeepingSilentOutlastsTheVisitorsPatience()
        {
            StartNight();
            StepToTheDoor("vasek");
            // Escape at the cards steps back from the door; it does not open the pause.
            Do("press escape");
            Assert.True(Saw("You step back from the door and keep quiet."));
            Assert.False(DoorInteractable.AtDoor);
            Assert.False(GameFlow.Instance.Paused);
            // Sixty-two seconds of silence outlast his patience, and the visit ends Silent, with
            // him going home.
            Do("wait 62");
            Assert.Equal(Decision.Silent, State.Report.Entries[0].Decision);
            Assert.Equal(Outcome.WentHome, State.Report.Entries[0].Outcome);
        }

        [Fact]
        public void TheTouristLetInWalksToTheStoveAndTalks()
        {
            ContinueNight(2, p => p.Seed = 3);
            StepToTheDoor("tourist");
            // Opening for the tourist lets him in as the GuestNpc.
            Do("hold e 2.6");
            Assert.True(Saw("The stranger warms his hands by the stove."));
            var guest = GuestNpc.Instance;
            Assert.Equal("tourist", guest.Visitor.Id);
            // Fifteen seconds let him walk to the stove and settle there.
            Do("wait 15");
            Assert.True(guest.Arrived);
            Assert.True(Saw("He hangs his coat by the stove"));
            Do("goto Guest", "press e");
            Assert.True(Saw("„Thank you. I really thought that was it, up on the ridge.“"));
        }

        [Fact]
        public void TypedWordsAskRefuseOrMeetSilence()
        {
            StartNight();
            StepToTheDoor("vasek");
            // Who are you and Who? count as the same question, so the second one only gets the
            // repeat line.
            Do("press enter", "type who are you", "press enter", "press enter", "type Who?", "press enter");
            Assert.True(Saw("You asked that already. Nothing new comes back."));
            // Words that match nothing get silence and leave the visit running.
            Do("press enter", "type hmm", "press enter");
            Assert.True(Saw("Silence behind the door."));
            // Escape leaves the text field, not the door, and does not pause.
            Do("press enter", "press escape");
            Assert.False(DoorInteractable.Instance.Typing);
            Assert.True(DoorInteractable.AtDoor);
            Assert.False(GameFlow.Instance.Paused);
            // With the bread gone, a typed gift is turned down with a line, and the encounter
            // stays current.
            State.Supplies.Bread = 0;
            Do("press enter", "type take the bread", "press enter");
            Assert.True(Saw("But there is no bread and salt left to put on the threshold."));
            Assert.NotNull(State.Current);
            Do("press enter", "type go away", "press enter");
            // Exactly one entry shows that none of the earlier typed lines ended the visit; only
            // go away did, as a Refuse.
            Assert.Equal(Decision.Refuse, Assert.Single(State.Report.Entries).Decision);
        }

        [Fact]
        public void TooManyQuestionsSilenceTheCreatureAndSendYouFromTheDoor()
        {
            ContinueNight(4, p => p.Seed = 3);
            StepToTheDoor("false_lojza");
            // The third question is one too many for false_lojza. The visit ends Circled, the
            // cards close, and movement is freed again.
            Do("press digit1", "press digit1", "press digit1");
            Assert.True(Saw("The voice falls silent."));
            Assert.Equal(Outcome.Circled, State.Report.Entries[^1].Outcome);
            Assert.False(DoorInteractable.AtDoor);
            Assert.False(FirstPersonController.MoveBlocked);
        }

        [Fact]
        public void TheDoorOpenedByHandFallsBackShutOrSlamsInTheDraught()
        {
            StartNight();
            // A short 1.5 s hold only cracks the door. Letting go pushes it shut and drops the
            // bar.
            Do("goto Door", "hold e 1.5");
            Assert.True(Saw("The door opens a crack. The cold pours in."));
            Assert.True(Saw("You push the door shut and drop the bar back."));
            Assert.False(DoorInteractable.Instance.IsOpen);
            // A full 2.6 s hold opens it by hand, and the heat model sees the open door.
            Do("hold e 2.6");
            Assert.True(DoorInteractable.Instance.OpenedByHand);
            Assert.True(State.Heat.DoorOpen);
            // Left open for 21 s, the draught slams it.
            Do("wait 21");
            Assert.True(Saw("The draught slams the door shut."));
            Assert.False(DoorInteractable.Instance.IsOpen);
        }

        [Fact]
        public void ADoorOpenedForAVisitorIsNoWayOut()
        {
            StartNight();
            StepToTheDoor("vasek");
            // Opening for a visitor, then trying to walk out for 1.5 s.
            Do("hold e 2.6", "wait 1", "hold w 1.5");
            Assert.True(Saw("Out there? Not a good idea."));
            Assert.False(NightOutside.Instance.Out);
            // The player stays on the room side: z above 0.4, where the spot back inside is at
            // 1.4.
            Assert.True(NightRunner.Instance.Player.position.z > 0.4f);
        }

        [Fact]
        public void AVisitorFindsYouOutsideOnlyOnceAtTheStep()
        {
            StartNight();
            // Steps out before any visitor has come.
            Do("goto Door", "hold e 2.6", "wait 1.5", "hold w 1");
            Assert.True(NightOutside.Instance.Out);
            NightRunner.Instance.TimeScale = 30f;
            // At 30 times the speed, runs until a visit begins, capped at 3000 frames.
            for (int i = 0; i < 3000 && State.Current == null; i++) Game.Frame();
            NightRunner.Instance.TimeScale = 1f;
            Do("wait 1");
            Assert.True(Saw("Footsteps on the road. Someone is coming. Get inside."));
            Assert.True(NightOutside.Instance.Out);
            // Fourteen seconds after the warning, the player is put back inside at z 1.4, to two
            // decimals, and the door is shut.
            Do("wait 14");
            Assert.True(Saw("You are inside before you know how."));
            Assert.False(NightOutside.Instance.Out);
            Assert.Equal(1.4f, NightRunner.Instance.Player.position.z, 2);
            Assert.False(DoorInteractable.Instance.IsOpen);
        }

        [Fact]
        public void ANightLostAtTheDoorLeavesTheNextOneFreeToWalk()
        {
            StartNight();
            StepToTheDoor("vasek");
            // Zero sanity loses the night while the cards are still up.
            State.Sanity.Set(0f);
            Do("wait 1");
            Assert.Equal(FlowState.Failed, GameFlow.Instance.State);
            // Try the night again: the scene is built anew.
            Do("press enter", "wait 0.1");
            StartNight();
            var player = NightRunner.Instance.Player;
            var start = player.position;
            Do("hold w 0.5");
            // Half a second of walking covers more than half a unit, so no hold on movement left
            // over from the lost night carries into the new one.
            Assert.True(Vector3.Distance(start, player.position) > 0.5f);
        }
    }
}
