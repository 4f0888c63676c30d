/*
 * Pad navigation on the open panel: the d-pad moves the focus ring within a column and then
 * into the next, skipping disabled rows; A presses switches, options and stepper arrows; held A
 * with left or right adjusts bars, tracks and ranges (right first picks a range's high knob, and
 * the moved knob stays active when it passes the other); X bans the focused ability tile; a popup
 * keeps the focus inside it.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class PadNavTests
    {
        static readonly Vector2 up = new(0, 1), down = new(0, -1), left = new(-1, 0), right = new(1, 0);

        /// <summary>
        /// Holds the direction for one frame and centres the d-pad for another, so back-to-back
        /// calls in one direction count as separate presses.
        /// </summary>
        static void push(Gamepad pad, Vector2 direction)
        {
            pad.dpad.Set(direction);
            Host.step();
            pad.dpad.Set(Vector2.zero);
            Host.step();
        }

        /// <summary>
        /// Holds A, pushes once, and lets both go.
        /// </summary>
        static void adjust(Gamepad pad, Vector2 direction)
        {
            // A goes down a frame before the direction and is let go only after push has centred
            // the d-pad, so both frames of the push see A held.
            pad.buttonSouth.Press();
            Host.step();
            push(pad, direction);
            pad.buttonSouth.Release();
            Host.step();
        }

        /// <summary>
        /// Passes when the ring is shown and its centre is within one unit of the target's centre,
        /// since the squared gap must stay under 1.
        /// </summary>
        static void ringOn(params string[] path)
        {
            Transform ring = PanelTree.find("Panel", "Focus");
            Assert.True(ring.gameObject.activeSelf);
            Vector2 gap = PanelTree.centre(ring) - PanelTree.centre(PanelTree.find(path));
            Assert.True(gap.sqrMagnitude < 1f, string.Join("/", path) + " is not focused");
        }

        [Fact]
        public void PadMovesTheRingPressesAdjustsBansAndStaysInsidePopups()
        {
            PanelTree.open();
            Gamepad pad = Gamepad.Add();
            push(pad, down);
            ringOn("Vanilla", "SFX volume");
            adjust(pad, right);
            Assert.Equal(8, Settings.Get().SfxVolume);
            for (int n = 0; n < 3; n++) push(pad, down);
            push(pad, right);
            push(pad, right);
            ringOn("Rumble", "STRONG");
            Host.press(pad.buttonSouth);
            Assert.Equal(2, Settings.Get().Rumble);
            push(pad, down);
            push(pad, down);
            ringOn("Resolution", "Next");
            Host.press(pad.buttonSouth);
            Assert.Equal(1280, Settings.Get().ResolutionWidth);

            // After the online character select scene loads, one right push crosses into the Mod
            // column.
            Engine.LoadScene("ChSelect_online");
            Host.step();
            push(pad, right);
            ringOn("Mod", "Fix held leave button");
            Host.press(pad.buttonSouth);
            Assert.False(Features.fixHeldLeave.Value);
            for (int n = 0; n < 3; n++) push(pad, up);
            ringOn("Mod", "Overwrite settings menu");

            Host.press(pad.rightShoulder);
            ringOn("Match options", "Natural ability spawning");
            // Four downs reach the Fixed cooldown multiplier slot, and held A with right leaves
            // its tenths value at 11.
            for (int n = 0; n < 4; n++) push(pad, down);
            ringOn("Cooldown multiplier", "Fixed", "Slot");
            adjust(pad, right);
            Assert.Equal(11d, Features.cooldownTenths.Value);

            Host.press(pad.rightShoulder);
            push(pad, down);
            push(pad, left);
            push(pad, left);
            ringOn("Grid", "Gust");
            Host.press(pad.buttonWest);
            Assert.True(BannedAbilities.contains("Gust"));

            PanelTree.click("Panel", "Presets");
            RectTransform popup = (RectTransform)PanelTree.find("Presets popup");
            // Eleven pushes in all four directions try to leave the popup; after each, the ring's
            // centre must still lie in the popup's screen rectangle, with a null camera as for an
            // overlay canvas.
            foreach (Vector2 direction in new[] { up, up, left, left, down, down, down, down, right, right, right })
            {
                push(pad, direction);
                Assert.True(RectTransformUtility.RectangleContainsScreenPoint(popup, PanelTree.centre(PanelTree.find("Panel", "Focus")), null));
            }
        }

        [Fact]
        public void HeldAMovesTheActiveRangeKnobWhichStaysActiveWhenItPassesTheOther()
        {
            PanelTree.open();
            // With randomized cooldown switched on, five downs reach its range slot, one more than
            // reached the Fixed slot.
            Rando.cooldownOn.Value = true;
            Gamepad pad = Gamepad.Add();
            Host.press(pad.rightShoulder);
            for (int n = 0; n < 5; n++) push(pad, down);
            ringOn("Cooldown multiplier", "Randomized", "Slot");
            // The first held right picks the high knob, so only the maximum moves, leaving the
            // pair at 6 and 15.
            adjust(pad, right);
            Assert.Equal((6d, 15d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
            push(pad, right);
            ringOn("Cooldown multiplier", "Randomized", "Slot");
            adjust(pad, left);
            Assert.Equal((6d, 14d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
            // Eight held lefts take the high knob from 14 to 6, level with the low knob, and the
            // ninth takes it to 5, so the pair reads 5 and 6 with the moved knob now the low one.
            for (int n = 0; n < 9; n++) adjust(pad, left);
            Assert.Equal((5d, 6d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
            // One more held left lowers the minimum to 4, so the knob that passed the other is
            // still the one that moves.
            adjust(pad, left);
            Assert.Equal((4d, 6d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
        }
    }
}
