/*
 * The overlay's popups: presets (the Presets button, ten slots with five built in, select,
 * name, Save asking "Overwrite?" over a used slot, Load resetting then applying the included
 * parts, Delete / Reset asking first, the include switches, the [Presets] config section) and
 * the contact popup (the credit label, one button per link opening its URL).
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static SuperBoplBattle.Tests.Ui;

namespace SuperBoplBattle.Tests
{
    public class PresetsTests
    {
        /// <summary>Opens the overlay, then the presets popup; returns the popup's content.</summary>
        static Transform openPresets()
        {
            // Takes the last child named Presets that carries a Button, passing over any
            // same-named child without one; the returned Fill child holds the slots and action
            // buttons.
            Transform fill = open();
            click(children(fill).Last(t => t.name == "Presets" && t.GetComponent<UnityEngine.UI.Button>() != null));
            Transform popup = child(fill, "Presets popup");
            Assert.True(popup.gameObject.activeSelf);
            return child(popup, "Fill");
        }

        static TMP_InputField nameField(Transform popup) => child(popup, "Name field").GetComponent<TMP_InputField>();
        static bool live(Transform button) => button.GetComponent<CanvasGroup>().interactable;

        [Fact]
        public void PresetsPopupSavesASlotToTheConfigAndLoadsItBack()
        {
            Transform popup = openPresets();
            // The first five slots hold built-in presets, and the other five number their empty
            // captions from 1, so the Slot 6 button shows Slot 1 (empty).
            string[] captions = Enumerable.Range(1, 10).Select(n => text(child(popup, "Slot " + n))).ToArray();
            Assert.Equal(new[] { "Competitive", "Relaxed", "Mayhem", "Secrets", "Chaos",
                "Slot 1 (empty)", "Slot 2 (empty)", "Slot 3 (empty)", "Slot 4 (empty)", "Slot 5 (empty)" }, captions);

            click(child(popup, "Slot 6"));
            Assert.Equal("Slot 1", nameField(popup).text);
            // The bar is dropped from the name, giving Myset, as saved slots are written with
            // bar-separated fields.
            type(nameField(popup), "My|set", false);
            Features.hideAbilities.Value = true;
            BannedAbilities.toggle("Rock");
            click(child(popup, "Save"));
            Assert.Equal("Myset", text(child(popup, "Slot 6")));
            // The field, still selected from the first edit, opens again for a rename.
            type(nameField(popup), "Mine", false);
            Assert.Equal("Mine", text(child(popup, "Slot 6")));

            // Both changes are undone before Load, so their return shows they come from the slot:
            // hideAbilities is true again and Rock is again the only ban.
            Features.hideAbilities.Value = false;
            BannedAbilities.toggle("Rock");
            click(child(popup, "Load"));
            Assert.True(Features.hideAbilities.Value);
            Assert.Equal("Rock", banned);

            // The first escape closes the popup and the second closes the overlay; the config then
            // holds the slot under its button number, Slot6, with the renamed text first.
            Host.press(Keyboard.current.escapeKey);
            Host.press(Keyboard.current.escapeKey);
            string file = File.ReadAllText(Host.configPath);
            Assert.Contains("[Presets]", file);
            Assert.Contains("Slot6 = Mine|MA|", file);
            Assert.Contains("Match.HideAbilities=true", file);
        }

        [Fact]
        public void SaveOverAUsedSlotAndDeleteOrResetAskFirst()
        {
            Transform popup = openPresets();
            Transform save = child(popup, "Save"), delete = child(popup, "Delete");
            // Slot 7 is empty, so Delete is off; its first Save goes through without asking, and
            // the next one, over the now used slot, asks Overwrite?.
            click(child(popup, "Slot 7"));
            Assert.False(live(delete));
            click(save);
            Features.hideAbilities.Value = true;
            click(save);
            Assert.Equal("Overwrite?", text(save));
            // Arming one confirmation cancels the other: Delete clears the pending Overwrite? and
            // asks Delete?, and Save in turn clears Delete?.
            click(delete);
            Assert.Equal(("Save", "Delete?"), (text(save), text(delete)));
            click(save);
            Assert.Equal("Overwrite?", text(save));
            // Load shows that the unconfirmed presses saved nothing.
            click(child(popup, "Load"));
            // Load restores hideAbilities as false from the first save and drops the pending
            // question; two Save clicks in a row then confirm an overwrite.
            Assert.False(Features.hideAbilities.Value);
            Assert.Equal("Save", text(save));
            Features.hideAbilities.Value = true;
            click(save);
            click(save);
            Features.hideAbilities.Value = false;
            click(child(popup, "Load"));
            Assert.True(Features.hideAbilities.Value);

            // Deleting also takes two clicks; Presets.empty counts from zero, so index 6 is the
            // Slot 7 button, whose caption falls back to Slot 2 (empty) and whose Load turns off.
            click(delete);
            Assert.False(Presets.empty(6));
            click(delete);
            Assert.True(Presets.empty(6));
            Assert.Equal("Slot 2 (empty)", text(child(popup, "Slot 7")));
            Assert.False(live(child(popup, "Load")));

            // A built-in slot resets instead, and only once it differs from its original.
            click(child(popup, "Slot 1"));
            // A built-in slot shows Reset, which stays off until the slot differs from its
            // original; renaming makes it differ, and a confirmed Reset brings back both caption
            // and name, so Presets.modified(0), for Slot 1, is false.
            Assert.Equal("Reset", text(delete));
            Assert.False(live(delete));
            type(nameField(popup), "Ranked", false);
            Assert.Equal("Ranked", text(child(popup, "Slot 1")));
            Assert.True(live(delete));
            click(delete);
            Assert.Equal("Reset?", text(delete));
            click(delete);
            Assert.Equal(("Competitive", "Competitive"), (text(child(popup, "Slot 1")), nameField(popup).text));
            Assert.False(Presets.modified(0));
        }

        [Fact]
        public void LoadResetsOnlyTheIncludedPartsAndNeedsOne()
        {
            Transform popup = openPresets();
            Transform load = child(popup, "Load");
            click(child(popup, "Slot 2"));
            // Clicking the first child of the Include Match switch leaves the Match part out, so
            // Load keeps hideAbilities and the ability count but resets and reapplies the ability
            // part, clearing the Rock ban.
            click(deep(child(popup, "Include Match"), "Switch").GetChild(0));
            Features.hideAbilities.Value = true;
            Settings.Get().NumberOfAbilities = 1;
            AbilitySettings.holeScale.Value = 4;
            BannedAbilities.toggle("Rock");
            click(load);
            Assert.True(Features.hideAbilities.Value);
            Assert.Equal(1, Settings.Get().NumberOfAbilities);
            Assert.Equal((0, 5, true), (AbilitySettings.holeScale.Value, AbilitySettings.holeUsesMax.Value, AbilitySettings.invisibleRecharge.Value));
            Assert.Equal("", banned);

            click(deep(child(popup, "Include Match"), "Switch").GetChild(0));
            click(load);
            Assert.False(Features.hideAbilities.Value);
            Assert.Equal(3, Settings.Get().NumberOfAbilities);

            // Neither part included: Load and Save are off.
            click(deep(child(popup, "Include Match"), "Switch").GetChild(0));
            click(deep(child(popup, "Include Abilities"), "Switch").GetChild(0));
            Assert.False(live(load));
            Assert.False(live(child(popup, "Save")));
            Features.hideAbilities.Value = true;
            click(load);
            Assert.True(Features.hideAbilities.Value);
        }

        [Fact]
        public void CreditLabelOpensTheContactPopupWhoseButtonsOpenTheirLinks()
        {
            Transform fill = open();
            click(children(fill).Single(t => t.GetComponent<TextMeshProUGUI>()?.text == "by Mapleworth"));
            Transform popup = child(fill, "Contact popup");
            Assert.True(popup.gameObject.activeSelf);
            Transform[] links = children(child(popup, "Fill")).Where(t => t.GetComponent<UnityEngine.UI.Button>() != null).ToArray();
            Assert.Equal(new[] { "t.me/examplemaker", "maker-site.example" }, links.Select(text));
            foreach (Transform link in links)
            {
                click(link);
                Assert.Equal("https://" + text(link), Application.lastOpenedURL);
            }
            // Escape closes only the contact popup; the Panel two levels above the content stays
            // shown.
            Host.press(Keyboard.current.escapeKey);
            Assert.False(popup.gameObject.activeSelf);
            Assert.True(child(fill.parent.parent, "Panel").gameObject.activeSelf);
        }
    }
}
