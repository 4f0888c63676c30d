/*
 * Help popups: with the Help switch on, a row held under the mouse for the dwell time, or
 * focused with the pad at once, shows a popup with the row's title, the body from Help, the
 * reason line while the row is disabled and the picture help/<name>, fading in; with Help off
 * nothing shows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class HelpTests
    {
        [Fact]
        public void HoverOrPadFocusShowsHelpWithReasonAndPictureAndNothingWithHelpOff()
        {
            PanelTree.open();
            Engine.LoadScene("ChSelect_online");
            Host.step();
            Transform popup = PanelTree.find("Help");
            CanvasGroup fade = popup.GetComponent<CanvasGroup>();
            // Inactive children are included, so the hidden reason line keeps its index: title,
            // reason line, then body.
            TextMeshProUGUI[] texts = popup.GetComponentsInChildren<TextMeshProUGUI>(true);
            // The mouse rests on the row with a nonzero delta; no popup shows after 10 steps, but
            // one does by 22, so the dwell time falls between them.
            Mouse.current.position.Set(PanelTree.centre(PanelTree.find("Mod", "Overwrite pause menu")));
            Mouse.current.delta.Set(new Vector2(3, 0));
            Host.step(10);
            Assert.False(popup.gameObject.activeSelf);
            Host.step(12);
            Assert.True(popup.gameObject.activeSelf);
            // Midway through its fade, the alpha sits strictly between 0 and 1; ten more steps
            // reach full opacity.
            Assert.InRange(fade.alpha, 0.01f, 0.99f);
            Host.step(10);
            Assert.Equal(1f, fade.alpha);
            Assert.Equal("Overwrite pause menu", texts[0].text);
            Assert.True(texts[1].gameObject.activeSelf);
            Assert.Equal("Local games only", texts[1].text);
            Assert.Equal("Replaces the in-game pause menu with an extended custom one", texts[2].text);
            Assert.Same(Help.texture("pause.png"), popup.GetComponentInChildren<RawImage>().texture);
            // The NotNull check stops the Same check from passing on two nulls.
            Assert.NotNull(Help.texture("pause.png"));

            Mouse.current.position.Set(PanelTree.centre(PanelTree.find("Mod", "Fair draw")));
            Host.step(25);
            Assert.Equal("Fair draw", texts[0].text);
            Assert.False(texts[1].gameObject.activeSelf);
            // With Fair draw enabled and no picture, the reason line and image stay hidden; the
            // image search includes inactive objects so it still finds one.
            Assert.False(popup.GetComponentInChildren<RawImage>(true).gameObject.activeSelf);

            Host.press(Keyboard.current.digit2Key);
            Mouse.current.position.Set(PanelTree.centre(PanelTree.find("Cooldown multiplier", "Random")));
            Host.step(25);
            Assert.Equal(("Randomize", "Rolls the cooldown multiplier every round"), (texts[0].text, texts[2].text));
            Host.press(Keyboard.current.digit1Key);

            Mouse.current.delta.Set(Vector2.zero);
            Gamepad pad = Gamepad.Add();
            // Pad focus needs no dwell: one step after pressing down shows the Vanilla row's help.
            pad.dpad.Set(new Vector2(0, -1));
            Host.step();
            Assert.Equal("Vanilla", texts[0].text);
            Assert.Equal("Vanilla game settings", texts[2].text);

            PanelTree.click("Panel", "Help", "Switch", "Switch");
            Assert.False(Features.help.Value);
            Host.step(15);
            Assert.False(popup.gameObject.activeSelf);
            // The dpad is released for a step so that right counts as a new move; 25 steps, longer
            // than the hover dwell, still show nothing.
            pad.dpad.Set(Vector2.zero);
            Host.step();
            pad.dpad.Set(new Vector2(1, 0));
            Host.step(25);
            Assert.False(popup.gameObject.activeSelf);
        }
    }
}
