/*
 * Character select and the round's ability menu: player memory (saved per device at match
 * start, applied when the device joins, colour clashes, Auto random and the switch), bans in the
 * game's ability grid (right click, the off switch entry, Ban all / Unban all, red and faded
 * entries, left click, the layout following AbilityBans, random rolls and bubbles skipping bans),
 * the join randomizer, the ability amount in character select (random for newly shown
 * slots, slot placement) and prevent ability swap.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static SuperBoplBattle.Tests.Ui;

namespace SuperBoplBattle.Tests
{
    public class CharacterSelectTests
    {
        static NamedSpriteList icons => SteamManager.instance.abilityIcons;
        static int icon(string name) => icons.sprites.FindIndex(s => s.name == name);
        static CharacterSelectBox[] boxes => Object.FindObjectOfType<CharacterSelectHandler>().characterSelectBoxes;
        static SelectAbility slot(CharacterSelectBox box, int i) => (SelectAbility)box.selectables[2 + i];
        static int colour(CharacterSelectBox box) => ((SelectColor)box.selectables[0]).selectedIndex;
        static int team(CharacterSelectBox box) => ((TeamSelector)box.selectables[1]).selectedIndex;
        static string[] loadout(CharacterSelectBox box) => Enumerable.Range(0, 3).Select(i => icons.sprites[slot(box, i).SelectedIndex].name).ToArray();

        static void choose(CharacterSelectBox box, int colour, int team, params string[] abilities)
        {
            box.selectables[0].Select(colour);
            box.selectables[1].Select(team);
            for (int i = 0; i < abilities.Length; i++) slot(box, i).Select(icon(abilities[i]));
        }

        /// <summary>Entry i of the game's grid shows icon i + 1.</summary>
        static GameObject entry(AbilityGrid grid, string name) => entry(grid, icon(name) - 1);
        static GameObject entry(AbilityGrid grid, int index) => Enumerable.Range(0, grid.transform.childCount).Select(grid.transform.GetChild).Single(t => t.name == "Entry" + index).gameObject;

        [Fact]
        public void MatchStartSavesEachDeviceAndAJoiningDeviceGetsItBack()
        {
            Host.start();
            Features.autoRandom.Value = false;
            GameWorld.CharacterSelect(3);
            Host.step();
            choose(boxes[0], 2, 3, "Rock", "Beam", "Mine");
            choose(boxes[1], 3, 0, "Bow", "Dash", "Spike");
            boxes[0].menuState = boxes[1].menuState = boxes[2].menuState = CharSelectMenu.locked;
            Host.step(2);
            Object.FindObjectOfType<CharacterSelectHandler>().TryStartGame_inner();
            string file = File.ReadAllText(Host.configPath);
            Assert.Contains("keyboard|2|3|Rock,Beam,Mine", file);
            Assert.Contains("XInputControllerWindows/Controller#1|3|0|Bow,Dash,Spike", file);
            // Two pads of one model without a serial are told apart by their order.
            Assert.Contains("XInputControllerWindows/Controller#2|2|2|Dash,Grenade,Bow", file);

            // A new select screen: the pad joins in the third box, then the keyboard.
            GameWorld.CharacterSelect(0);
            Host.step();
            boxes[2].currentGamePad = Gamepad.Add();
            boxes[2].OnEnterSelect();
            boxes[0].UseskeyboardMouse = true;
            boxes[0].OnEnterSelect();
            Assert.Equal((3, 0), (colour(boxes[2]), team(boxes[2])));
            Assert.Equal(new[] { "Bow", "Dash", "Spike" }, loadout(boxes[2]));
            Assert.Equal((2, 3), (colour(boxes[0]), team(boxes[0])));
            Assert.Equal(new[] { "Rock", "Beam", "Mine" }, loadout(boxes[0]));
        }

        [Fact]
        public void MemoryKeepsTheLoadoutUnderAutoRandomMovesClashingColoursAndStopsWhenOff()
        {
            Host.start("[PlayerMemory]\nPlayers = bad|x|1|Rock;keyboard|1|2|Rock,Beam,Mine\n");
            // Box 0 (keyboard) joins and takes its colour 1; box 1 (a new pad) holds colour 1 and
            // moves to the next free one.
            GameWorld.CharacterSelect(2);
            Host.step();
            Assert.Equal((1, 2), (colour(boxes[0]), team(boxes[0])));
            Assert.Equal(new[] { "Dash", "Grenade", "Bow" }, loadout(boxes[0]));
            Assert.Equal(2, colour(boxes[1]));

            Features.playerMemory.Value = false;
            GameWorld.CharacterSelect(1);
            Host.step();
            Assert.Equal((0, 0), (colour(boxes[0]), team(boxes[0])));
        }

        static void rightClick(GameObject target) => EventSystem.Click(target, PointerEventData.InputButton.Right);
        static Color fill(GameObject entry, int part) => entry.transform.GetChild(part).GetComponent<Image>().color;

        static AbilityGrid grid()
        {
            Host.start();
            GameWorld.CharacterSelect(2);
            Host.step();
            return Object.FindObjectOfType<AbilityGrid>();
        }

        [Fact]
        public void GameGridRightClickBansAndMarksEntriesAndLeftClickSelects()
        {
            AbilityGrid grid = CharacterSelectTests.grid();
            rightClick(entry(grid, "Rock"));
            rightClick(entry(grid, "Beam"));
            Host.step();
            Assert.Equal("Beam,Rock", banned);
            // Part 0 is the icon, part 1 the border.
            Assert.Equal(Color.red, fill(entry(grid, "Rock"), 1));
            Assert.NotEqual(Color.white, fill(entry(grid, "Rock"), 0));
            Assert.Equal(Color.white, fill(entry(grid, "Bow"), 0));
            // A left click from the keyboard player picks the ability and closes the grid.
            EventSystem.Click(entry(grid, "Bow"));
            Host.step();
            Assert.False(grid.gameObject.activeSelf);
            Assert.Equal(icon("Bow"), slot(boxes[0], 0).SelectedIndex);
        }

        [Fact]
        public void GameGridBansAllFromItsFirstEntryAndButtonsAndFollowsTheSwitch()
        {
            AbilityGrid grid = CharacterSelectTests.grid();
            string all = string.Join(",", AbilitySettings.vanilla.OrderBy(n => n, System.StringComparer.Ordinal));
            // The first entry bans everything while anything is allowed, then allows everything.
            rightClick(entry(grid, "Rock"));
            rightClick(entry(grid, 0));
            Assert.Equal(all, banned);
            rightClick(entry(grid, 0));
            Assert.Equal("", banned);
            Transform buttons = grid.transform.GetChild(grid.transform.childCount - 1);
            EventSystem.Click(buttons.GetChild(1).gameObject);
            Assert.Equal(all, banned);
            EventSystem.Click(buttons.GetChild(0).gameObject);
            Assert.Equal("", banned);

            // Off: the game's own layout, no ban buttons, bans neither made nor shown.
            RectTransform rock = (RectTransform)entry(grid, "Rock").transform;
            Vector2 shrunk = rock.anchoredPosition;
            rightClick(entry(grid, "Rock"));
            Features.bans.Value = false;
            Host.step();
            Assert.False(buttons.gameObject.activeSelf);
            Assert.NotEqual(shrunk, rock.anchoredPosition);
            Assert.Equal(Color.white, fill(entry(grid, "Rock"), 0));
            rightClick(entry(grid, "Bow"));
            Assert.Equal("Rock", banned);
            Features.bans.Value = true;
            Host.step();
            Assert.Equal(shrunk, rock.anchoredPosition);
            // The first entry moves with the rest of its row.
            float x(int index) => ((RectTransform)entry(grid, index).transform).anchoredPosition.x;
            Assert.Equal(x(2) - x(1), x(1) - x(0), 3);

            // The game's own Click only selects.
            entry(grid, "Bow").GetComponent<AbilityGridEntry>().Click();
            Assert.Equal(icon("Bow") - 1, grid.SelectedIcon);
            Assert.True(grid.gameObject.activeSelf);
        }

        [Fact]
        public void RandomRollsAndBubblesSkipBannedAbilitiesWhileBansAreOn()
        {
            Host.start();
            Host.step();
            BannedAbilities.setAllIn(icons, true);
            BannedAbilities.toggle("Dash");
            BannedAbilities.toggle("Missile");
            Sprite dash = icons.sprites[icon("Dash")].sprite;
            // Forty rolls, as a game's pick or as a bubble's, which never repeats the sprite given.
            string[] rolls(bool bubble) => Enumerable.Range(0, 40).Select(_ => (bubble
                ? RandomAbility.GetRandomAbilityPrefab(icons, icons, dash) : RandomAbility.GetRandomAbilityPrefab(icons, icons)).name).Distinct().OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "Dash", "Missile" }, rolls(false));
            Assert.Equal(new[] { "Missile" }, rolls(true));
            // With only the excluded one allowed, a bubble takes a banned one rather than nothing.
            BannedAbilities.toggle("Missile");
            Assert.DoesNotContain("Dash", rolls(true));
            Features.bans.Value = false;
            Assert.True(rolls(false).Length > 2);
        }

        [Fact]
        public void EnteringSelectFromTheAbilityStepSetsEveryShownSlotToRandom()
        {
            Host.start();
            GameWorld.CharacterSelect(1);
            Settings.Get().NumberOfAbilities = 2;
            Host.step();
            CharacterSelectBox box = boxes[0];
            box.menuState = CharSelectMenu.SelectAbility;
            box.OnEnterSelect();
            Assert.Equal(new[] { "Random", "Random", "Bow" }, loadout(box));

            // Other steps, or Auto random off, leave the choices.
            choose(box, 0, 0, "Rock", "Beam");
            box.OnEnterSelect();
            Features.autoRandom.Value = false;
            box.menuState = CharSelectMenu.SelectAbility;
            box.OnEnterSelect();
            Assert.Equal(new[] { "Rock", "Beam", "Bow" }, loadout(box));
        }

        [Fact]
        public void NewlyShownSlotsGetRandomAndArePlacedForTheCount()
        {
            Host.start();
            GameWorld.CharacterSelect(1);
            CharacterSelectBox box = boxes[0];
            box.menuState = CharSelectMenu.AbilityInitSelect;
            Settings.Get().NumberOfAbilities = 1;
            Host.step();
            choose(box, 0, 0, "Rock");
            Settings.Get().NumberOfAbilities = 2;
            Host.step();
            Assert.Equal(new[] { "Rock", "Random", "Bow" }, loadout(box));
            float y(int i) => slot(box, i).GetComponent<RectTransform>().anchoredPosition.y;
            Assert.Equal((-150f, -250f), (y(0), y(1)));

            // With no menu open the slots wait at the animators' start, and slide to their
            // places for three slots.
            box.menuState = CharSelectMenu.None;
            Features.autoRandom.Value = false;
            Settings.Get().NumberOfAbilities = 3;
            Host.step();
            Assert.Equal("Bow", loadout(box)[2]);
            Assert.Equal((-1000f, -1000f, -1000f), (y(0), y(1), y(2)));
            box.GetComponent<AnimateInOutUI>().AnimateIn();
            Assert.Equal((-100f, -200f, -300f), (y(0), y(1), y(2)));
        }

        [Fact]
        public void PreventAbilitySwapKeepsTheMenuShutAndItsArrowHidden()
        {
            Host.start();
            Features.preventSwap.Value = true;
            GameWorld.LocalRound(2);
            Host.step();
            AbilitySelectController menu = Object.FindObjectsOfType<AbilitySelectController>().First();
            Player player = PlayerHandler.Get().PlayerList().First(p => menu.name == "AbilitySelect" + p.Id);
            Assert.False(menu.transform.GetChild(0).gameObject.activeSelf);
            menu.openCloseMenu();
            Assert.False(player.HasAbilitySelectOpenend);

            // Not blocked in replays or with the switch off, and an open menu may always close.
            GameLobby.isPlayingAReplay = true;
            menu.openCloseMenu();
            Assert.True(player.HasAbilitySelectOpenend);
            GameLobby.isPlayingAReplay = false;
            menu.openCloseMenu();
            Assert.False(player.HasAbilitySelectOpenend);
            Features.preventSwap.Value = false;
            menu.SetPlayer(player);
            Assert.True(menu.transform.GetChild(0).gameObject.activeSelf);
            menu.openCloseMenu();
            Assert.True(player.HasAbilitySelectOpenend);
        }
    }
}
