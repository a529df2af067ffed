/*
 * Drives the cottage with scripted input and checks the hearth's props: the stove with its logs,
 * matches and hand-warming, the wood store, attic chair and chopping block that feed it, the lamp,
 * the cigarette, the kettle and the frozen bucket. Each test starts a night, moves to a prop, acts
 * on it, and then asserts both the supply counters in the night state and the prompt or message
 * text the player sees. Waits between inputs give the scene frames to update focus, prompts and
 * timers before the asserts read them. Two helpers jump the clock to morning and retry a match
 * strike.
 */
using System.Linq;
using Cottage.Core;
using UnityEngine;
using Xunit;

namespace Cottage.Tests.Game
{
    /// <summary>
    /// Walking up to props and using them; the stove and the wood it needs; the lamp; the
    /// cigarette, the kettle and the frozen bucket.
    /// </summary>
    public sealed class HearthTests : GameTest
    {
        /// <summary>
        /// A property rather than a cached field, so every access reads the state the runner holds
        /// at that moment.
        /// </summary>
        static NightState Night => NightRunner.Instance.State;

        /// <summary>
        /// Returns the first live object of type T in the scene; the tests use it for props that
        /// exist only once.
        /// </summary>
        static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

        /// <summary>Dawn comes at once; the morning's fade runs until the player can move again.</summary>
        void ToMorning()
        {
            // A single tick of a million seconds passes dawn in one call instead of waiting
            // through the night.
            Night.Clock.Tick(1e6f);
            Do("wait 4.5");
            Assert.Equal(FlowState.Morning, GameFlow.Instance.State);
        }

        /// <summary>Presses E on the prop in front until the match catches (a match can fail).</summary>
        void StrikeUntil(System.Func<bool> lit, string key = "e")
        {
            // At most six strikes, each followed by 0.2 s for the result to show. The loop stops
            // as soon as the condition holds, and the assert fails the test if six tries never
            // light it.
            for (int i = 0; i < 6 && !lit(); i++) Do("press " + key, "wait 0.2");
            Assert.True(lit());
        }

        [Fact]
        public void WalkingAndLookingBringsTheStovePromptAndEUsesIt()
        {
            StartNight();
            // Strafe, step forward and turn the view down until the stove is in the line of sight.
            // The prompt shows two logs left because the night starts with two and the stove is
            // already burning.
            Do("hold a 0.55", "hold w 1", "mouse 0 -375", "wait 0.2");
            Assert.True(Shows("Put a log in (2 left)  (E)"));
            Do("press e");
            // One press moves a log from the supply into the stove: the supply goes from 2 to 1,
            // and the stove holds 1.
            Assert.Equal(1, Night.Supplies.Logs);
            Assert.Equal(1, Night.Heat.LogsInStove);
            Assert.True(Saw("The log thuds into the fire."));

            // A prop with no prompt and only a trigger volume, nearer than the stove, takes the aim.
            var eye = Camera.main.transform;
            // A 0.2 m trigger box placed half a metre along the camera's forward axis, so it sits
            // between the eye and the stove.
            var box = new GameObject("Mark").AddComponent<BoxCollider>();
            (box.isTrigger, box.size) = (true, Vector3.one * 0.2f);
            box.transform.position = eye.position + eye.forward * 0.5f;
            var mark = box.gameObject.AddComponent<GrandmaBed>();
            // A short wait lets the interactor pick its focus again before the assert.
            Do("wait 0.1");
            Assert.Same(mark, PlayerInteractor.Focus);
        }

        [Fact]
        public void TheColdStoveTakesALogIsLitWithAMatchAndWarmsTheHands()
        {
            StartNight();
            // The first log burns down and its embers go out.
            Night.Heat.Smother(1000f);
            Night.Heat.Smother(1000f);
            // With the fire out, the first press only loads the stove, and striking a match
            // becomes the next action.
            Do("goto Stove", "press e");
            Assert.True(Saw("You put a log into the cold stove."));
            Assert.True(Shows("Strike a match (6 left)  (E)"));
            StrikeUntil(() => Night.Heat.Burning);
            Assert.True(Saw("The match catches. The wood starts to crackle."));
            // The second log goes in and supplies drop to zero, which leaves warming the hands as
            // the only prompt.
            Do("press e");
            Assert.Equal(0, Night.Supplies.Logs);
            Assert.True(Shows("Warm your hands  (E)"));
            // Chills the body first, so the rise from warming the hands and from standing by the
            // fire can be measured.
            Night.Heat.ChillBody(0.5f);
            Do("press e");
            Assert.True(Night.Heat.BodyWarmth >= 0.54f);
            Assert.True(Saw("You hold your hands to the stove until they sting."));
            // Standing by the burning stove warms the body by itself.
            Do("wait 2");
            Assert.True(Night.Heat.BodyWarmth >= 0.62f);
        }

        [Fact]
        public void WarmingWaitsFourSecondsAndAColdStoveWithoutMatchesStrikesNothing()
        {
            StartNight();
            // Two presses use the two logs. The third warms the hands and adds 0.02, and the
            // fourth falls inside the four-second wait and adds nothing.
            Do("goto Stove", "press e", "press e", "press e", "press e");
            Assert.Equal(0.02f, Night.Sanity.WarmHandsTotal, 3);
            // After four seconds the next warming counts again: 0.02 + 0.02 = 0.04.
            Do("wait 4", "press e");
            Assert.Equal(0.04f, Night.Sanity.WarmHandsTotal, 3);
            // Put out with two logs waiting and no match left.
            Night.Heat.Smother(1000f);
            Night.Heat.Smother(1000f);
            // Both logs sit in the cold stove, so the only action left is striking a match, and
            // none remain.
            Night.Supplies.Matches = 0;
            Do("wait 0.1");
            Assert.True(Shows("No matches left  (E)"));
            // The press changes nothing: the fire stays out and both logs stay in the stove.
            Do("press e");
            Assert.False(Night.Heat.Burning);
            Assert.Equal(2, Night.Heat.LogsInStove);
        }

        [Fact]
        public void AnArmfulFromTheStoreIsDroppedByTheStove()
        {
            StartNight();
            // One press takes an armful of three, leaving three of the store's six. Its visible
            // stack keeps one active log for each log that remains.
            Do("goto WoodStore", "press e");
            Assert.Equal(3, WoodStoreInteractable.Carrying);
            Assert.Equal(3, Night.Supplies.Woodpile);
            Assert.Equal(3, Find<WoodStoreInteractable>().StackLogs.Count(t => t.gameObject.activeSelf));
            // Reaching the stove drops the armful by itself: 2 + 3 = 5 logs.
            Do("goto Stove");
            Assert.Equal(0, WoodStoreInteractable.Carrying);
            Assert.Equal(5, Night.Supplies.Logs);
            Assert.True(Saw("You drop the logs by the stove."));
            // The pile view updates a frame later, and then shows one active child per log.
            Do("wait 0.1");
            Assert.Equal(5, Find<LogPileView>().transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        }

        [Fact]
        public void FullArmsTakeNoMoreWoodAndTheLastLogsOfTheStoreAreTakenWhole()
        {
            StartNight();
            // Only two logs are left in the store, fewer than a full armful of three.
            Night.Supplies.Woodpile = 2;
            // Both are taken rather than none: carrying 2, store 0.
            Do("goto WoodStore", "press e");
            Assert.Equal(2, WoodStoreInteractable.Carrying);
            Assert.Equal(0, Night.Supplies.Woodpile);
            Do("wait 0.1");
            Assert.True(Shows("Your arms are full  (E)"));
            // The chair is refused while the arms are full, and its collider stays enabled so it
            // can still be broken later.
            Do("goto AtticChair");
            Assert.True(Shows("Your arms are full  (hold E)"));
            Do("hold e 2.6");
            Assert.Equal(2, WoodStoreInteractable.Carrying);
            Assert.True(Find<AtticFirewood>().GetComponent<Collider>().enabled);
            // Dropping the logs at the stove empties the arms. The store then shows its empty
            // prompt and gives nothing.
            Do("goto Stove", "goto WoodStore");
            Assert.True(Shows("The woodpile is empty  (E)"));
            Do("press e");
            Assert.Equal(0, WoodStoreInteractable.Carrying);
        }

        [Fact]
        public void TheAtticChairBreaksUpOnlyUnderOneFullHold()
        {
            StartNight();
            var chair = Find<AtticFirewood>();
            Do("goto AtticChair");
            Assert.True(Shows("Break up the old chair for firewood  (hold E)"));
            // Two holds that add up to more than the 2.5 s, with a release between them.
            Do("hold e 1.5", "hold e 1.5");
            Assert.True(chair.Visual.activeSelf);
            // One 2.6 s hold breaks the chair into two carried logs, hides its visual and disables
            // its collider.
            Do("hold e 2.6");
            Assert.Equal(2, WoodStoreInteractable.Carrying);
            Assert.False(chair.Visual.activeSelf);
            Assert.False(chair.GetComponent<Collider>().enabled);
            // Bit 0 of BurntMask records the chair as burnt for the rest of the campaign.
            Assert.Equal(1, GameFlow.Instance.Progress.BurntMask & 1);
            // Breaking the chair costs some sanity.
            Assert.True(Night.Sanity.Value < 1f);
            Assert.True(Saw("The old wood splinters under your heel."));
            Do("goto Stove");
            // The two logs already by the stove plus the chair's two make 4.
            Assert.Equal(4, Night.Supplies.Logs);
        }

        [Fact]
        public void InTheMorningThreeLogsAreSplitAtTheBlock()
        {
            StartNight();
            ToMorning();
            var block = Find<ChoppingBlock>();
            Do("goto ChoppingBlock");
            Assert.True(Shows("Split a log for tonight (0/3)  (hold E)"));
            // Each 1.5 s hold splits one log. Three holds reach 3/3 and show every split log at
            // the block.
            Do("hold e 1.5", "hold e 1.5", "hold e 1.5");
            Assert.Equal(3, GameFlow.Instance.MorningChopped);
            Assert.All(block.SplitLogs, l => Assert.True(l.activeSelf));
            Assert.True(Saw("Three logs. That will have to do."));
            Assert.True(Shows("Enough for tonight. Your hands are numb."));
            // A fourth hold does nothing, and the count stays at three.
            Do("hold e 1.5");
            Assert.Equal(3, block.Chopped);
        }

        [Fact]
        public void MorningLogsReachTheNextWoodpileAndABrokenChairStaysGone()
        {
            StartNight();
            // Breaks the chair and drops its logs at the stove, so the campaign records it before
            // the night ends.
            Do("goto AtticChair", "hold e 2.6", "goto Stove");
            ToMorning();
            // Only two logs are split this morning. The waits, presses and click that follow step
            // through the morning and its screens into the next night.
            Do("goto ChoppingBlock", "hold e 1.5", "hold e 1.5", "wait 7", "press enter", "wait 1", "click Next night", "wait 0.5");
            Do("press enter", "press escape", "wait 1");
            Assert.Equal(2, Night.Config.Night);
            // The next woodpile is expected to hold 2 + 2 logs, two of them the logs split in the
            // morning.
            Assert.Equal(2 + 2, Night.Supplies.Woodpile);
            var chair = Find<AtticFirewood>();
            // On a later night the chair reads the campaign record and shows neither a prompt nor
            // its visual.
            Assert.Null(chair.Prompt);
            Assert.False(chair.Visual.activeSelf);
        }

        [Fact]
        public void OutAtNightEachChopAddsALogUpToAnArmfulUntilTheBlockFreezes()
        {
            StartNight();
            // Stands for stepping out of the door, which NightOutside reports.
            GameFlow.Instance.SetOutsideAtNight(true);
            Do("goto ChoppingBlock");
            Assert.True(Shows("Split a log – it will be heard (0 in your arms)  (hold E)"));
            // A morning's hold is too short at night.
            Do("hold e 1.5");
            Assert.Equal(0, WoodStoreInteractable.Carrying);
            // Four 2.3 s holds, but the arms hold at most three logs. The fourth hold is refused,
            // and the chop counter also stops at three.
            Do("hold e 2.3", "hold e 2.3", "hold e 2.3", "hold e 2.3");
            Assert.Equal(3, WoodStoreInteractable.Carrying);
            Assert.Equal(3, NightOutside.Instance.Chops);
            Assert.True(Saw("An armful. Back inside."));
            Assert.True(Shows("Your arms are full"));
            // Empties the arms and raises the night's limit to four chops, so exactly one more
            // chop is allowed.
            WoodStoreInteractable.DropCarried();
            NightOutside.Instance.MaxChops = 4;
            // Of these two holds only the first yields a log (chop four); the second meets the
            // frozen block.
            Do("hold e 2.3", "hold e 2.3");
            Assert.Equal(1, WoodStoreInteractable.Carrying);
            Assert.True(Shows("The rest is frozen into one block. No more tonight."));
        }

        [Fact]
        public void TheLampIsLitTakenDimmedRelitAndPutBackOnTheTable()
        {
            StartNight();
            var lamp = LampInteractable.Instance;
            Do("goto Lamp");
            // The prompt counts the six matches the night starts with.
            Assert.True(Shows("Light the lamp (6 matches)  (E)"));
            StrikeUntil(() => Night.Light.LampLit);
            // Once the lamp is lit, E takes it into the hands and parents it under the hands' lamp
            // anchor.
            Do("press e");
            Assert.True(lamp.Carried);
            Assert.True(lamp.transform.IsChildOf(PlayerHands.Instance.LampAnchor));
            // F toggles the wick. Dimming drops the light below 0.3 intensity, and a second F
            // turns it back up.
            Do("press f");
            Assert.True(Night.Light.Dimmed);
            Assert.True(lamp.LampLight.intensity < 0.3f);
            Do("press f");
            Assert.False(Night.Light.Dimmed);
            Assert.True(Saw("You turn the wick back up."));
            // Blown out in the hand, F strikes a match for it.
            Night.Light.PutOutLamp();
            StrikeUntil(() => Night.Light.LampLit, "f");
            Do("goto Table");
            Assert.True(Shows("Put the lamp down  (hold E)"));
            // A 0.7 s hold over the table sets the lamp down.
            Do("hold e 0.7");
            Assert.False(lamp.Carried);
            // The lamp's position ends up at 0.75 plus its half height, which puts its base at
            // 0.75.
            Assert.Equal(0.75f + lamp.HalfHeight, lamp.transform.position.y, 3);
            Do("goto Lamp");
            Assert.True(Shows("Take the lamp  (E)"));
        }

        [Fact]
        public void FOnlyWorksInTheHandAndAnEmptyLampOrAWallTakesNothing()
        {
            StartNight();
            var lamp = LampInteractable.Instance;
            // F while the lamp stands on the table lights nothing and spends no match.
            Do("goto Lamp", "press f");
            Assert.False(Night.Light.LampLit);
            Assert.Equal(6, Night.Supplies.Matches);
            // With no kerosene the prompt changes, and pressing E spends no match either.
            Night.Supplies.KeroseneSeconds = 0f;
            Do("wait 0.1");
            Assert.True(Shows("The lamp is out of kerosene  (E)"));
            Do("press e");
            Assert.Equal(6, Night.Supplies.Matches);
            // Refilled, so the lamp can be lit and taken.
            Night.Supplies.KeroseneSeconds = 300f;
            StrikeUntil(() => Night.Light.LampLit);
            // Turning the view far off the table removes the put-down prompt, so holding E leaves
            // the lamp in the hand.
            Do("press e", "goto Table", "mouse 0 600", "wait 0.1");
            Assert.False(Shows("Put the lamp down"));
            Do("hold e 1");
            Assert.True(lamp.Carried);
        }

        [Fact]
        public void ACigaretteAndACupOfTeaSteadyTheNerves()
        {
            StartNight();
            // Lowers sanity first, so the calming effect has room to show.
            Night.Sanity.Set(0.4f);
            Do("goto Cigarette");
            Assert.True(Shows("Light a cigarette  (E)"));
            Do("press e");
            // The stove burns, so no match is struck.
            Assert.Equal(6, Night.Supplies.Matches);
            Assert.True(Night.Sanity.CigaretteUsed);
            Assert.False(Shows("Light a cigarette"));
            // The kettle goes on the hob, and 46 s later the tea is ready to pour.
            Do("goto Kettle", "press e", "wait 46");
            Assert.True(Shows("Pour a cup of hot tea  (E)"));
            Do("press e");
            Assert.True(Night.Sanity.TeaUsed);
            Assert.True(Saw("Hot tea. For a moment your hands stop shaking."));
            // Tea is taken once per night, so afterwards the kettle offers nothing.
            Assert.Null(Find<KettleInteractable>().Prompt);
        }

        [Fact]
        public void ACigaretteInTheDarkNeedsAndSpendsAMatch()
        {
            StartNight();
            // One smother is enough for the cigarette to need a match.
            Night.Heat.Smother(1000f);
            Night.Supplies.Matches = 0;
            Do("goto Cigarette");
            Assert.True(Shows("No matches left  (E)"));
            // With no match the press does nothing. With one match, the cigarette is lit and the
            // match is spent.
            Do("press e");
            Assert.False(Night.Sanity.CigaretteUsed);
            Night.Supplies.Matches = 1;
            Do("press e");
            Assert.True(Night.Sanity.CigaretteUsed);
            Assert.Equal(0, Night.Supplies.Matches);
        }

        [Fact]
        public void TheKettleHeatsOnlyWhileTheStoveBurns()
        {
            StartNight();
            Night.Heat.Smother(1000f);
            Do("goto Kettle");
            Assert.True(Shows("The stove is cold  (E)"));
            Do("press e");
            Assert.False(Saw("You put the kettle on the hob."));
            // A log on the embers catches; the kettle goes on, then the fire dies again for a while.
            Do("goto Stove", "press e", "goto Kettle", "press e", "wait 30");
            Night.Heat.Smother(1000f);
            Do("wait 30");
            Assert.Null(Find<KettleInteractable>().Prompt);
            Do("goto Stove", "press e", "goto Kettle", "wait 16");
            Assert.True(Shows("Pour a cup of hot tea  (E)"));
        }

        [Fact]
        public void TheFrozenBucketMustBeBrokenBeforeTheKettleAndFreezesAgain()
        {
            // Only the sixth night freezes the bucket.
            ContinueNight(6);
            var bucket = WaterBucket.Instance;
            Assert.False(bucket.Frozen);
            // Ticking a fifth of the night's real length in one step freezes the bucket.
            Night.Clock.Tick(0.2f * Night.Clock.RealNightSeconds);
            Do("goto Kettle");
            Assert.True(bucket.Frozen);
            Assert.True(Shows("The water in the bucket is frozen  (E)"));
            // The kettle is refused with a message while the bucket is frozen.
            Do("press e");
            Assert.True(Saw("The bucket in the kitchen has frozen over. Break the ice first."));
            // Shortens the refreeze so it happens within the test.
            bucket.RefreezeSeconds = 5f;
            Do("goto Bucket");
            Assert.True(Shows("Break the ice  (E)"));
            Do("press e");
            Assert.False(bucket.Frozen);
            Do("goto Kettle", "press e");
            Assert.True(Saw("You put the kettle on the hob."));
            // Five seconds after the ice is broken, the bucket is frozen again.
            Do("wait 5");
            Assert.True(bucket.Frozen);
        }
    }
}
