using Cottage.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Cottage.Tests.Game
{
    /// <summary>The player's own walking and looking, through the FirstPersonController.</summary>
    public sealed class PlayerTests : GameTest
    {
        /// <summary>
        /// Drives the FirstPersonController through scripted keys and mouse moves and checks
        /// position, yaw and eye height. The blocking flags are static, so any test that sets them
        /// relies on Dispose to clear them for later tests.
        /// </summary>
        static Transform Player => NightRunner.Instance.Player;

        [Fact]
        public void WalksWithWAndTurnsWithTheMouseUnlessBlocked()
        {
            StartNight();
            Vector3 start = Player.position;
            float yaw = Player.eulerAngles.y;
            Do("hold w 1");
            // Facing +x at 2.2 m/s.
            Assert.InRange(Player.position.x - start.x, 1.8f, 2.4f);
            Assert.InRange(Player.position.z - start.z, -0.05f, 0.05f);
            // 100 mouse units turn the view 8 degrees, and the check rounds to two places.
            Do("mouse 100 0");
            Assert.Equal(yaw + 8f, Player.eulerAngles.y, 2);

            // With movement blocked, W moves nothing but the mouse still turns the view, so yaw
            // reaches 16 degrees.
            FirstPersonController.MoveBlocked = true;
            start = Player.position;
            Do("hold w 1", "mouse 100 0");
            Assert.Equal(start, Player.position);
            Assert.Equal(yaw + 16f, Player.eulerAngles.y, 2);

            FirstPersonController.MoveBlocked = false;
            // Blocking input stops turning as well, so yaw stays at 16, and the player stays where
            // start was taken.
            FirstPersonController.InputBlocked = true;
            Do("hold w 1", "mouse 100 0", "mouse 0 100");
            Assert.Equal(start, Player.position);
            Assert.Equal(yaw + 16f, Player.eulerAngles.y, 2);
        }

        [Fact]
        public void CrouchingLowersTheEyesAndKeepsTheQuietHour()
        {
            // Night 4's rule is the quiet hour, from 23:00.
            ContinueNight(4);
            var runner = NightRunner.Instance;
            runner.TimeScale = 400f;
            while (runner.State.Clock.Hour < 23.02f) Game.Frame();
            // The speed goes back to 1 so that the one-second waits below are not sped up.
            runner.TimeScale = 1f;
            var rules = NightRules.Instance;
            Assert.Equal(RuleKind.QuietHour, rules.Rule.Kind);

            float standing = FirstPersonController.EyeHeight;
            Do("press c");
            // Walking forward, crouched, then upright, checked while W is still held.
            StandIn.KeyDown(Key.W);
            Game.Wait(1f);
            Assert.True(FirstPersonController.EyeHeight < standing - 0.4f);
            Assert.True(Player.GetComponent<FirstPersonController>().IsMoving);
            // Moving while crouched during the quiet hour leaves the rule unbroken, while standing
            // up with W still held breaks it and BrokenSeconds starts to grow.
            Assert.False(rules.Breaking);
            Assert.Equal(0f, rules.Rule.BrokenSeconds);
            Do("press c", "wait 1");
            Assert.True(rules.Breaking);
            Assert.True(rules.Rule.BrokenSeconds > 0f);
            StandIn.KeyUp(Key.W);
        }

        public override void Dispose()
        {
            FirstPersonController.InputBlocked = FirstPersonController.MoveBlocked = false;
            base.Dispose();
        }
    }
}
