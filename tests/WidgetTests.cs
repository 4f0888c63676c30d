/*
 * Widgets under the pointer (bars click and drag, stepper wrap, track and range drag to steps,
 * right click back to the default, a range's swapped pair put in order on release) and typing
 * a value (a click on a value label opens a field with the formatted value; typed text in the x,
 * s, %, inf and off forms is parsed and stored, unreadable text stores nothing, a right click
 * restores the default, and Tab, Escape and the page keys do nothing while the field is open).
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class WidgetTests
    {
        /// <summary>
        /// The value label of a card part, the first or the second (a range's high value).
        /// </summary>
        static GameObject value(string card, string part, int index = 0) =>
            PanelTree.find(card, part).GetComponentsInChildren<ValueClick>(false)[index].gameObject;

        static TMP_InputField field(GameObject label) => label.transform.parent.GetComponentInChildren<TMP_InputField>();

        /// <summary>
        /// Types the text into the open field and ends the edit with Enter held, as ValueField
        /// reads it.
        /// </summary>
        static void enter(TMP_InputField field, string text)
        {
            field.text = text;
            Keyboard.current.enterKey.Press();
            field.onEndEdit.Invoke(field.text);
            Keyboard.current.enterKey.Release();
        }

        /// <summary>
        /// Clicks the value, enters the text and runs a frame, which removes the field.
        /// </summary>
        static void type(GameObject label, string text)
        {
            EventSystem.Click(label);
            enter(field(label), text);
            Host.step();
        }

        [Fact]
        public void WidgetsFollowThePointerAndRightClickRestoresTheDefault()
        {
            PanelTree.open();
            Settings settings = Settings.Get();
            GameObject bars = PanelTree.at("SFX volume", "Bars");
            EventSystem.Down(bars, position: PanelTree.across(bars, 0.05f));
            Assert.Equal(1, settings.SfxVolume);
            EventSystem.Down(bars, position: PanelTree.across(bars, 0.05f));
            Assert.Equal(0, settings.SfxVolume);
            EventSystem.Drag(bars, PanelTree.across(bars, 0.75f));
            Assert.Equal(8, settings.SfxVolume);
            PanelTree.click("Resolution", "Next");
            Assert.Equal(1280, settings.ResolutionWidth);
            PanelTree.click("Resolution", "Previous");
            Assert.Equal(1920, settings.ResolutionWidth);

            Host.press(Keyboard.current.digit2Key);
            GameObject track = PanelTree.at("Cooldown multiplier", "Fixed", "Lane");
            EventSystem.Down(track, position: PanelTree.step(track, 4, 21));
            Assert.Equal(4d, Features.cooldownTenths.Value);
            EventSystem.Drag(track, PanelTree.step(track, 15, 21));
            EventSystem.Up(track);
            Assert.Equal(15d, Features.cooldownTenths.Value);
            Host.step();
            Assert.Equal("1.5x", value("Cooldown multiplier", "Fixed").GetComponent<TextMeshProUGUI>().text);
            EventSystem.Down(track, PointerEventData.InputButton.Right);
            Assert.Equal(10d, Features.cooldownTenths.Value);

            PanelTree.click("Cooldown multiplier", "Random");
            GameObject range = PanelTree.at("Cooldown multiplier", "Randomized", "Lane");
            EventSystem.Down(range, position: PanelTree.step(range, 10, 21));
            Assert.Equal((5d, 15d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
            EventSystem.Down(range, position: PanelTree.step(range, 7, 21));
            EventSystem.Drag(range, PanelTree.step(range, 18, 21));
            Assert.Equal((18d, 15d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
            EventSystem.Up(range, position: PanelTree.step(range, 18, 21));
            Assert.Equal((15d, 18d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
            EventSystem.Down(range, PointerEventData.InputButton.Right);
            Assert.Equal((5d, 15d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
            Rando.cooldownMin.Value = Rando.cooldownMax.Value = 8;
            EventSystem.Down(range, position: PanelTree.step(range, 12, 21));
            EventSystem.Down(range, position: PanelTree.step(range, 3, 21));
            Assert.Equal((3d, 12d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
        }

        [Fact]
        public void TypedMultiplierIsStoredRubbishIsNotAndTheFieldHoldsThePanelKeys()
        {
            PanelTree.open();
            Host.press(Keyboard.current.digit2Key);
            GameObject label = value("Jump height", "Fixed");
            EventSystem.Click(label);
            TMP_InputField open = field(label);
            Assert.Equal("1.0x", open.text);
            foreach (var key in new[] { Keyboard.current.tabKey, Keyboard.current.escapeKey, Keyboard.current.digit1Key, Keyboard.current.qKey })
                Host.press(key);
            Assert.True(PanelTree.at("Panel").activeSelf);
            Assert.True(PanelTree.at("Match").activeSelf);
            enter(open, "1.5x");
            Assert.Equal(15d, Features.jumpTenths.Value);
            Host.step();
            Assert.True(open == null);
            Assert.Equal("1.5x", label.GetComponent<TextMeshProUGUI>().text);

            EventSystem.Click(label);
            Persist.dirty = false;
            enter(field(label), "fast");
            Assert.Equal(15d, Features.jumpTenths.Value);
            Assert.False(Persist.dirty);
            Host.step();
            Host.press(Keyboard.current.tabKey);
            Assert.False(PanelTree.at("Panel").activeSelf);
        }

        [Fact]
        public void TypedSecondsPercentInfinityAndOffAreStoredAndRightClickRestoresEachEnd()
        {
            PanelTree.open();
            Rando.hideOn.Value = Rando.cooldownOn.Value = true;
            Host.press(Keyboard.current.digit2Key);
            type(value("Sudden death", "Fixed"), "45s");
            Assert.Equal(45d, SuddenDeath.selected);
            type(value("Sudden death", "Fixed"), "off");
            Assert.Equal(-1d, SuddenDeath.selected);
            type(value("Hide abilities", "Randomized"), "35%");
            Assert.Equal(35d, Rando.hideChance.Value);
            type(value("Cooldown multiplier", "Randomized", 1), "1.8x");
            type(value("Cooldown multiplier", "Randomized"), "0,2");
            Assert.Equal((2d, 18d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
            EventSystem.Click(value("Cooldown multiplier", "Randomized", 1), PointerEventData.InputButton.Right);
            Assert.Equal((2d, 15d), (Rando.cooldownMin.Value, Rando.cooldownMax.Value));
            EventSystem.Click(value("Sudden death", "Fixed"), PointerEventData.InputButton.Right);
            Assert.Equal(-2d, SuddenDeath.selected);

            Host.press(Keyboard.current.digit3Key);
            PanelTree.click("Grid", "Black hole");
            GameObject uses = value("Uses", "Fixed");
            type(uses, "inf");
            Assert.Equal(0, AbilitySettings.holeUses.Value);
            Assert.Equal("∞", uses.GetComponent<TextMeshProUGUI>().text);
            type(uses, "2.5");
            Assert.Equal(3, AbilitySettings.holeUses.Value);
        }
    }
}
