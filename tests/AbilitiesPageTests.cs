/*
 * The Abilities page of the settings overlay: the tile grid built from the ability icon list,
 * selecting (header and that ability's cards, or the modded notice), banning by right click, pad X, the header's Banned
 * switch and Ban all / Unban all, the cards' values (seconds, real values, uses) and switches, the
 * unique properties switch, AbilityBans off, and the notice while there is no icon list.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static SuperBoplBattle.Tests.Ui;

namespace SuperBoplBattle.Tests
{
    public class AbilitiesPageTests
    {
        const PointerEventData.InputButton right = PointerEventData.InputButton.Right;

        /// <summary>Opens the overlay on its Abilities page; returns that page.</summary>
        static Transform openPage(System.Action before = null)
        {
            Transform fill = open(before);
            Host.press(Keyboard.current.digit3Key);
            return children(fill).Last(t => t.name == "Abilities" && t.GetComponent<Button>() == null);
        }

        static TextMeshProUGUI name(Transform page) => child(child(child(page, "Properties"), "Header"), "Label").GetComponent<TextMeshProUGUI>();
        static Color icon(Transform grid, string tile) => deep(child(grid, tile), "Icon").GetComponent<Image>().color;
        static Transform bannedSwitch(Transform page) => deep(child(child(child(page, "Properties"), "Header"), "Banned"), "Switch").GetChild(0);
        static Transform fixedValue(Transform card) => deep(child(deep(card, "Controls"), "Fixed"), "Label");
        static string value(Transform card) => fixedValue(card).GetComponent<TextMeshProUGUI>().text;
        /// <summary>The switch of a card's fixed control, or of a toggle row.</summary>
        static Transform toggle(Transform card) => deep(card, "Switch").GetComponentInChildren<Button>(true).transform;

        [Fact]
        public void GridSelectsAnAbilityAndBansIt()
        {
            Transform page = openPage();
            Transform grid = child(page, "Grid"), properties = child(page, "Properties");
            Assert.Equal(AbilitySettings.vanilla, children(grid).Where(t => t.GetComponent<RightClick>() != null).Select(t => t.name));
            Assert.Equal("Dash", name(page).text);
            click(child(grid, "Black hole"));
            Assert.Equal("Black hole", name(page).text);
            Assert.False(child(properties, "Dash").gameObject.activeSelf);
            Assert.Equal(new[] { "Cooldown", "Cast time", "Uses", "Initial scale", "Pushable" }, children(child(properties, "Black hole")).Select(t => t.name).Distinct());
            Assert.True(child(properties, "Black hole").gameObject.activeSelf);

            click(child(grid, "Rock"), right);
            click(child(grid, "Beam"), right);
            Assert.Equal("Beam,Rock", banned);
            Assert.NotEqual(Color.white, icon(grid, "Rock"));
            click(bannedSwitch(page));
            Assert.Equal("Beam,Black hole,Rock", banned);
            Assert.Equal(AbilitiesPage.bannedText, name(page).color);
            click(child(grid, "Rock"), right);
            Assert.Equal("Beam,Black hole", banned);
            click(child(page, "Ban all"));
            Assert.Equal(string.Join(",", AbilitySettings.vanilla.OrderBy(n => n, System.StringComparer.Ordinal)), banned);
            click(child(page, "Unban all"));
            Assert.Equal("", banned);

            // The pad: A focuses, A again selects, X bans the focused tile.
            Gamepad pad = Gamepad.Add();
            Host.press(pad.buttonSouth);
            Host.press(pad.buttonSouth);
            Host.press(pad.buttonWest);
            Assert.Equal(name(page).text, banned);
            Assert.NotEqual("", banned);
        }

        [Fact]
        public void AbilityBansOffLeavesTheBanControlsDeadAndUnpaintsBans()
        {
            Transform page = openPage();
            Transform grid = child(page, "Grid");
            click(child(grid, "Rock"), right);
            Features.bans.Value = false;
            Host.step();
            Assert.Equal(Color.white, icon(grid, "Rock"));
            // The select-only hint replaces the ban hint.
            Assert.Equal(new[] { false, true }, children(grid).Where(t => t.name == "Hint area").Select(t => t.gameObject.activeSelf));

            click(child(grid, "Beam"), right);
            click(child(page, "Ban all"));
            click(bannedSwitch(page));
            Gamepad pad = Gamepad.Add();
            Host.press(pad.buttonSouth);
            Host.press(pad.buttonWest);
            Assert.Equal("Rock", banned);
            Features.bans.Value = true;
            Host.step();
            Assert.NotEqual(Color.white, icon(grid, "Rock"));
        }

        [Fact]
        public void WithoutAnIconListTheNoticeShowsUntilTheListArrives()
        {
            Transform page = openPage(() =>
            {
                BannedAbilities.known = null;
                SteamManager.instance.abilityIcons = null;
            });
            Transform grid = child(page, "Grid");
            GameObject notice = children(grid).Single(t => t.GetComponent<TextMeshProUGUI>()?.text == "The ability list is not available yet.").gameObject;
            Assert.True(notice.activeSelf);
            Assert.DoesNotContain(children(grid), t => t.GetComponent<RightClick>() != null);
            click(child(page, "Ban all"));
            Assert.Equal("", banned);

            NamedSpriteList list = AbilityPrefabs.IconList();
            SteamManager.instance.abilityIcons = list;
            Host.step();
            Assert.False(notice.activeSelf);
            Assert.Equal(29, children(grid).Count(t => t.GetComponent<RightClick>() != null));
            Assert.Equal("Dash", name(page).text);

            // A modded ability joining the list rebuilds the grid; it has no cards, only its ban.
            list.sprites.Add(new NamedSprite { name = "Laser", sprite = list.sprites[2].sprite });
            Host.step();
            click(child(grid, "Laser"));
            Transform properties = child(page, "Properties");
            Assert.True(children(properties).Single(t => t.GetComponent<TextMeshProUGUI>()?.text == "Modded ability: only bans are available").gameObject.activeSelf);
            Assert.DoesNotContain(AbilitySettings.vanilla, n => child(properties, n).gameObject.activeSelf);
            click(bannedSwitch(page));
            Assert.Equal("Laser", banned);
        }

        [Fact]
        public void CardsShowSecondsRealValuesAndUsesAndWriteTheirEntries()
        {
            Transform page = openPage();
            Transform grid = child(page, "Grid"), properties = child(page, "Properties");
            Transform dash = child(properties, "Dash");
            AbilityInfo info = AbilitySettings.find("Dash");
            Assert.Equal("2s", value(child(dash, "Cooldown")));
            Assert.Equal("4", value(child(dash, "Length")));
            info.cooldown.tenths.Value = 15;
            info.properties.Last(p => p.label == "Length").tenths.Value = 15;
            Host.step();
            Assert.Equal("3s", value(child(dash, "Cooldown")));
            Assert.Equal("6", value(child(dash, "Length")));

            // A typed time is read in seconds against the base cooldown.
            Transform label = fixedValue(child(dash, "Cooldown"));
            click(label);
            type(deep(label.parent, "Value field").GetComponent<TMP_InputField>(), "1", true);
            Assert.Equal(5, info.cooldown.tenths.Value);

            click(child(grid, "Black hole"));
            Transform hole = child(properties, "Black hole");
            Assert.Equal(("0.2s", "1"), (value(child(hole, "Cast time")), value(child(hole, "Uses"))));
            AbilitySettings.holeUses.Value = 0;
            AbilitySettings.holeScale.Value = -2;
            Host.step();
            Assert.Equal(UiKit.infinity(), value(child(hole, "Uses")));
            Assert.Equal("-2", value(child(hole, "Initial scale")));
            click(toggle(child(hole, "Pushable")));
            Assert.True(AbilitySettings.pushable("Black hole"));

            click(child(grid, "Invisibility"));
            click(toggle(child(child(properties, "Invisibility"), "Recharge while invisible")));
            Assert.True(AbilitySettings.invisibleRecharge.Value);
            click(toggle(child(properties, "Unique properties")));
            Assert.True(AbilitySettings.uniqueProperties.Value);
        }
    }

    /// <summary>The overlay's objects, found by name, and clicks on them.</summary>
    static class Ui
    {
        /// <summary>
        /// Starts the plug-in, runs before, opens the overlay with Tab and returns the panel's
        /// content (the parent of the pages, the bottom bar and the popups).
        /// </summary>
        public static Transform open(System.Action before = null)
        {
            PanelTree.open(null, before);
            return Resources.FindObjectsOfTypeAll<SettingsMenu>().Single().transform.GetChild(0).GetChild(1).GetChild(0);
        }

        public static IEnumerable<Transform> children(Transform parent)
        {
            for (int i = 0; i < parent.childCount; i++) yield return parent.GetChild(i);
        }

        /// <summary>
        /// The last direct child of that name: each start in this process binds the ability entries
        /// again, so a panel may hold the cards of an earlier start before its own.
        /// </summary>
        public static Transform child(Transform parent, string name) => children(parent).Last(t => t.name == name);

        public static Transform deep(Transform root, string name)
        {
            if (root.name == name) return root;
            foreach (Transform t in children(root))
                if (deep(t, name) is Transform found) return found;
            return null;
        }

        public static string banned => ((ConfigEntry<string>)BannedAbilities.stored).Value;

        public static string text(Transform t) => t.GetComponentInChildren<TextMeshProUGUI>(true).text;

        public static void click(Transform t, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            EventSystem.Click(t.gameObject, button);
            Host.step();
        }

        /// <summary>Presses the field, types into it and ends the edit, with Enter held when enter.</summary>
        public static void type(TMP_InputField field, string typed, bool enter)
        {
            EventSystem.Down(field.gameObject);
            field.text = typed;
            if (enter) Keyboard.current.enterKey.Press();
            field.DeactivateInputField();
            Keyboard.current.enterKey.Release();
            Host.step();
        }
    }
}
