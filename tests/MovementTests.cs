/*
 * Movement in a local round: keyboard 8-direction aim (KeyboardAim), air jumps (AirJumps),
 * jump height (JumpHeight) and player scale at spawn (PlayerScale). The keyboard player is
 * player 1 (arrows, space, mouse buttons); player 2 is on a pad.
 */
using System.Linq;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class MovementTests
    {

        static PlayerBody body(int id) => Host.slime(id).GetComponent<PlayerBody>();

        // The stick angle byte the player's last input read stored (0 right, 64 up, 128 left).
        static int angle(int id) => Traverse.Create(PlayerHandler.Get().GetPlayer(id)).Field("input").Field("joystickAngle").GetValue<byte>();

        static double rise(int id) => (double)body(id).selfImposedVelocity.y;

        static void point(float x, float y)
        {
            Mouse.current.position.Set(new Vector2(960f + x, 540f + y));
        }

        [Fact]
        public void ADirectionPressedWhileAnAbilityIsHeldAimsUntilTheMouseMoves()
        {
            Host.start();
            GameWorld.LocalRound(2);
            Keyboard keys = Keyboard.current;
            point(100f, 0f);
            Host.step();
            Assert.Equal(0, angle(1));
            Mouse.current.leftButton.Press();
            keys.upArrowKey.Press();
            Host.step();
            Assert.Equal(64, angle(1));
            keys.rightArrowKey.Press();
            Host.step();
            Assert.Equal(32, angle(1));
            Mouse.current.leftButton.Release();
            keys.upArrowKey.Release();
            keys.rightArrowKey.Release();
            Host.step();
            Assert.Equal(32, angle(1));
            point(-100f, 0f);
            Host.step();
            Assert.Equal(128, angle(1));
        }

        [Fact]
        public void HeldMovementPadsAndTheSwitchOffKeepTheirOwnAim()
        {
            Host.start();
            GameWorld.LocalRound(2);
            Keyboard keys = Keyboard.current;
            Mouse mouse = Mouse.current;
            point(0f, 100f);
            // A direction already held for moving does not aim when the ability is pressed.
            keys.rightArrowKey.Press();
            Host.step();
            mouse.rightButton.Press();
            Host.step();
            Assert.Equal(64, angle(1));
            keys.downArrowKey.Press();
            Host.step();
            Assert.Equal(192, angle(1));
            // Released keys keep the aim, and left with right cancels to the last aim.
            keys.downArrowKey.Release();
            keys.rightArrowKey.Release();
            Host.step();
            keys.leftArrowKey.Press();
            keys.rightArrowKey.Press();
            Host.step();
            Assert.Equal(192, angle(1));
            // A new ability press with no aiming key down hands the aim back to the mouse.
            keys.leftArrowKey.Release();
            keys.rightArrowKey.Release();
            mouse.rightButton.Release();
            Host.step();
            mouse.rightButton.Press();
            Host.step();
            Assert.Equal(64, angle(1));
            // A pad player's d-pad moves; its stick aims.
            Gamepad pad = Gamepad.all.Single();
            pad.leftStick.Set(new Vector2(-1f, 0f));
            pad.buttonWest.Press();
            pad.dpad.Set(new Vector2(0f, 1f));
            Host.step();
            Assert.Equal(128, angle(2));

            Host.start("[Features]\nKeyboardEightDirectionAim = false\n");
            GameWorld.LocalRound(2);
            point(100f, 0f);
            Mouse.current.leftButton.Press();
            Keyboard.current.upArrowKey.Press();
            Host.step();
            Assert.Equal(0, angle(1));
        }

        [Fact]
        public void JumpsAmountTwoGivesOneJumpInTheAir()
        {
            Host.start("[Match]\nJumpsAmount = 2\n");
            GameWorld.LocalRound(2);
            Keyboard keys = Keyboard.current;
            Host.press(keys.spaceKey);
            Host.step(15);
            double falling = rise(1);
            Host.press(keys.spaceKey);
            Assert.True(rise(1) > falling + 5, "the air jump launches again");
            Host.step(15);
            falling = rise(1);
            Host.press(keys.spaceKey);
            Assert.True(rise(1) < falling, "only one jump in the air");
            Assert.Single(AudioManager.Get().Played, "slimeJump1");
        }

        [Fact]
        public void AirJumpsComeBackOnLandingAndWaitOutAbilitiesRopesAndTheJumpFactor()
        {
            Host.start("[Randomizer]\nJumpsAmountOn = true\nJumpsAmountMin = 3\nJumpsAmountMax = 3\n");
            GameWorld.LocalRound(2);
            Keyboard keys = Keyboard.current;
            // Rolled to three: two jumps in the air, then none until landing.
            for (int jump = 0; jump < 4; jump++)
            {
                Host.press(keys.spaceKey);
                Host.step(5);
            }
            Assert.Equal(2, AudioManager.Get().Played.Count(s => s == "slimeJump1"));
            Host.step(180);
            Assert.Equal(0, rise(1));
            Host.press(keys.spaceKey);
            Host.step(5);
            // On a rope no jump fires in the air.
            PlayerBody held = body(1);
            Traverse.Create(held).Field("ropeBody").SetValue(held.gameObject.AddComponent<RopeBody>());
            double falling = rise(1);
            Host.press(keys.spaceKey);
            Assert.True(rise(1) < falling);
            Traverse.Create(held).Field("ropeBody").SetValue(null);
            // A jump factor of 4 eases the air jump to half the strength.
            Host.slime(1).GetComponent<PlayerPhysics>().jumpNormalScaleFactor = (Fix)4L;
            keys.spaceKey.Press();
            Host.step();
            keys.spaceKey.Release();
            Assert.Equal(10, rise(1), 3);
            // Inside a lasting ability the input is the ability's.
            Host.step(5);
            Mouse.current.rightButton.Press();
            Host.step();
            Mouse.current.rightButton.Release();
            falling = rise(1);
            Host.press(keys.spaceKey);
            Assert.True(rise(1) < falling);
        }

        [Fact]
        public void JumpHeightFourTimesDoublesTheLaunchSpeedAndRestoresTheStrength()
        {
            Host.start("[Match]\nJumpHeightTenths = 40\nJumpsAmount = 2\n");
            GameWorld.LocalRound(2);
            Keyboard keys = Keyboard.current;
            keys.spaceKey.Press();
            Host.step();
            keys.spaceKey.Release();
            Assert.Equal(40, rise(1), 3);
            Assert.Equal(20, (double)Host.slime(1).GetComponent<PlayerPhysics>().jumpStrength, 6);
            Host.step(10);
            // The air jump is scaled too.
            keys.spaceKey.Press();
            Host.step();
            keys.spaceKey.Release();
            Assert.Equal(40, rise(1), 3);
        }

        [Fact]
        public void JumpHeightRollsAndLeavesAnUnmoddedRoundAlone()
        {
            Host.start("[Randomizer]\nJumpHeightOn = true\nJumpHeightMinTenths = 40\nJumpHeightMaxTenths = 40\n");
            GameWorld.LocalRound(2);
            Keyboard.current.spaceKey.Press();
            Host.step();
            Assert.Equal(40, rise(1), 3);

            Host.start("[Match]\nJumpHeightTenths = 40\n");
            GameWorld.LocalRound(2);
            // Online without the host's settings the round is the game's own.
            GameLobby.isOnlineGame = true;
            Keyboard.current.spaceKey.Press();
            Host.step();
            Assert.Equal(20, rise(1), 3);
        }

        // One growth ray hit at spawn: its curve holds 0.02 for 0.5 s, summed over 31 steps.
        const double hit = 0.62;

        [Fact]
        public void PlayerScaleTenthsOfARayHitResizeEveryPlayerAtSpawn()
        {
            Host.start("[Match]\nPlayerScaleTenths = 10\n");
            GameWorld.LocalRound(2);
            foreach (Player player in PlayerHandler.Get().PlayerList())
                Assert.Equal(1 + hit, (double)player.Scale, 3);
        }

        [Fact]
        public void PlayerScaleShrinksClampsAndRollsPerPlayer()
        {
            Host.start("[Match]\nPlayerScaleTenths = -5\n");
            GameWorld.LocalRound(2);
            Assert.Equal(1 - hit / 2, (double)PlayerHandler.Get().GetPlayer(1).Scale, 3);

            Host.start("[Match]\nPlayerScaleTenths = -20\n");
            GameWorld.LocalRound(2);
            Assert.Equal(0.1, (double)PlayerHandler.Get().GetPlayer(2).Scale, 3);

            Host.start("[Randomizer]\nPlayerScaleOn = true\nPlayerScaleUnique = true\n");
            GameWorld.LocalRound(4);
            foreach (Player player in PlayerHandler.Get().PlayerList())
                Assert.Equal(System.Math.Max(0.1, 1 + hit * Round.playerScale(player.Id) / 10), (double)player.Scale, 3);
        }
    }
}
