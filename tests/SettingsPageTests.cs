/*
 * The settings pages' rows and cards, driven by clicks and drags on the built canvas: vanilla
 * rows (the game's Settings, SFX re-initialised and a sound played), the 12 mod switches (their
 * config entries; local-only rows dim online, synced rows lock while following a host), match
 * cards (fixed control, Random die, random ranges, sub pill, info line, the two ability-amount
 * sliders capped at a sum of 100), the match band toggles and Reset (match or ability
 * defaults, ability count 3, bans kept; hidden with "Host settings" while following a host).
 * PanelTree, the helpers shared with PadNavTests and WidgetTests, is at the bottom.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class SettingsPageTests
    {
        [Fact]
        public void VanillaRowsWriteTheGameSettings()
        {
            PanelTree.open();
            Settings settings = Settings.Get();
            AudioManager audio = AudioManager.Get();
            // A press a quarter of the way across the SFX bars stores 3 in both Settings and the
            // AudioManager, and a sound plays as feedback.
            GameObject sfx = PanelTree.at("SFX volume", "Bars");
            EventSystem.Down(sfx, position: PanelTree.across(sfx, 0.25f));
            Assert.Equal(3, settings.SfxVolume);
            Assert.Equal(3, audio.SfxVolume);
            Assert.Equal("arrowShoot", audio.Played.Last());
            GameObject music = PanelTree.at("Music volume", "Bars");
            // A press 0.55 of the way across the music bars stores 6.
            EventSystem.Down(music, position: PanelTree.across(music, 0.55f));
            Assert.Equal(6, settings.MusicVolume);
            Assert.Equal(6, audio.MusicMasterVolume);
            PanelTree.click("Screen shake", "Switch");
            Assert.False(settings.AllowScreenShake);
            // The STRONG option is stored as 2.
            PanelTree.click("Rumble", "STRONG");
            Assert.Equal(2, settings.Rumble);
            PanelTree.click("Vsync", "Switch");
            Assert.False(settings.Vsync);
            // Previous steps the resolution down to 1600x900, and the click's frame redraws the
            // shown value.
            PanelTree.click("Resolution", "Previous");
            Assert.Equal((1600, 900), (settings.ResolutionWidth, settings.ResolutionHeight));
            Assert.Equal("1600x900", PanelTree.text("Resolution", "Value"));
            // WINDOWED is stored as 0, and ALL as 2 for online hiding.
            PanelTree.click("Screen", "WINDOWED");
            Assert.Equal(0, settings.FullScreen);
            PanelTree.click("Hide in online", "ALL");
            Assert.Equal(2, settings.Hide);
        }

        [Fact]
        public void ModSwitchesWriteTheirEntriesDimLocalRowsOnlineAndLockSyncedRowsWhileFollowing()
        {
            PanelTree.open();
            var rows = new Dictionary<string, ConfigEntry<bool>>
            {
                ["Overwrite settings menu"] = Features.overwriteSettings, ["Overwrite pause menu"] = Features.overwritePause,
                ["Sudden death timer"] = Features.suddenTimer, ["Auto continue"] = Features.autoContinue,
                ["Fix held leave button"] = Features.fixHeldLeave, ["Player memory"] = Features.playerMemory,
                ["Auto random"] = Features.autoRandom, ["Prevent ability swap"] = Features.preventSwap,
                ["8-directional keyboard aiming"] = Features.keyboardAim, ["Ability bans"] = Features.bans,
                ["Fair draw"] = Features.fairDraw, ["Display timers"] = Features.displayTimers,
            };
            // Each switch flips its own entry and no other; the label in the assertion names a
            // failing row.
            foreach (var (label, entry) in rows)
            {
                bool before = entry.Value;
                PanelTree.click("Mod", label, "Switch");
                Assert.True(entry.Value != before, label);
            }
            // Twelve buttons under Mod show the map above covers every switch, with none missing
            // or extra.
            Assert.Equal(12, PanelTree.find("Mod").GetComponentsInChildren<UnityEngine.UI.Button>(true).Length);

            // In the online character select scene the local-only rows stop responding.
            Engine.LoadScene("ChSelect_online");
            Host.step(2);
            foreach (string local in new[] { "Overwrite pause menu", "Player memory" })
            {
                bool before = rows[local].Value;
                PanelTree.click("Mod", local, "Switch");
                Assert.Equal(before, rows[local].Value);
                // Their labels are dimmed from white so the locked state shows.
                Assert.NotEqual(Color.white, PanelTree.find("Mod", local, "Label").GetComponent<TextMeshProUGUI>().color);
            }
            // Fair draw is not local-only, so it still flips while online.
            PanelTree.click("Mod", "Fair draw", "Switch");
            Assert.False(Features.fairDraw.Value);

            try
            {
                // Joins a lobby as a member that does not own it, so synced rows follow the host.
                PanelTree.follow();
                foreach (string synced in new[] { "Prevent ability swap", "Ability bans", "Fair draw" })
                {
                    bool before = rows[synced].Value;
                    PanelTree.click("Mod", synced, "Switch");
                    Assert.Equal(before, rows[synced].Value);
                    // The synced row's Control group stops taking raycasts, so clicks never reach
                    // its switch.
                    Assert.False(PanelTree.find("Mod", synced, "Control").GetComponent<CanvasGroup>().blocksRaycasts);
                }
                // Auto random is not synced, so it still flips while following.
                bool own = Features.autoRandom.Value;
                PanelTree.click("Mod", "Auto random", "Switch");
                Assert.NotEqual(own, Features.autoRandom.Value);
            }
            finally { PanelTree.leave(); }
        }

        [Fact]
        public void AmountAndToggleCardsWriteTheirEntriesAndTheAmountSlidersKeepTheirSumAtMost100()
        {
            PanelTree.open();
            // The 2 key moves to the page with the match cards.
            Host.press(Keyboard.current.digit2Key);
            PanelTree.click("Abilities amount", "Fixed", "2");
            Assert.Equal(2, Settings.Get().TrueNumberOfAbilities);
            // The chosen fixed amount is drawn in the kit's yellow.
            Assert.Equal(UiKit.yellow, PanelTree.find("Abilities amount", "Fixed", "2").GetComponent<UnityEngine.UI.Button>().colors.normalColor);
            PanelTree.click("Abilities amount", "Random");
            Assert.True(Rando.amountOn.Value);
            // Random hides the fixed control.
            Assert.False(PanelTree.find("Abilities amount", "Fixed").gameObject.activeSelf);
            // The second title text gives the chance of 3 abilities, which is 100 minus the two
            // slider values: 70% here, so they start at 30 between them.
            Assert.Equal("3 abilities: 70%", PanelTree.find("Abilities amount", "Title").GetComponentsInChildren<TextMeshProUGUI>(true)[1].text);
            Transform random = PanelTree.find("Abilities amount", "Randomized");
            GameObject one = PanelTree.find(random.GetChild(0), "Lane").gameObject, two = PanelTree.find(random.GetChild(1), "Lane").gameObject;
            // Steps 0 to 100 give 101 lane positions. Raising the second slider to 95 pushes the
            // first down to 5, so the sum stays at 100.
            EventSystem.Down(two, position: PanelTree.step(two, 95, 101));
            Assert.Equal((95d, 5d), (Rando.amountTwo.Value, Rando.amountOne.Value));
            // Raising the first to 60 pushes the second down to 40.
            EventSystem.Down(one, position: PanelTree.step(one, 60, 101));
            Assert.Equal((40d, 60d), (Rando.amountTwo.Value, Rando.amountOne.Value));
            // After a frame the title shows 100 minus 60 minus 40, so 0%.
            Host.step();
            Assert.Equal("3 abilities: 0%", PanelTree.find("Abilities amount", "Title").GetComponentsInChildren<TextMeshProUGUI>(true)[1].text);

            foreach (var (title, fixedEntry, on, chance) in new[] {
                ("Hide abilities", Features.hideAbilities, Rando.hideOn, Rando.hideChance),
                ("Randomize abilities after use", Features.rerollAfterUse, Rando.rerollOn, Rando.rerollChance) })
            {
                PanelTree.click(title, "Fixed", "Switch");
                Assert.True(fixedEntry.Value);
                PanelTree.click(title, "Random");
                Assert.True(on.Value);
                GameObject lane = PanelTree.at(title, "Randomized", "Lane");
                // The far right of the chance lane stores 100%.
                EventSystem.Down(lane, position: PanelTree.across(lane, 1));
                Assert.Equal(100d, chance.Value);
            }
            // Option is the hide card's sub pill, which turns on unique hiding.
            PanelTree.click("Hide abilities", "Option");
            Assert.True(Rando.hideUnique.Value);
        }

        [Fact]
        public void EveryNumericCardShowsAndWritesItsOwnEntries()
        {
            PanelTree.open();
            Host.press(Keyboard.current.digit2Key);
            // Each card: its die's entry, fixed entry, range entries and sub pill's entry; a value
            // set and shown, a range set and shown, and what a press at either end of a lane stores.
            var cards = new (string title, ConfigEntry<bool> on, ConfigEntry<double> value, ConfigEntry<double> min, ConfigEntry<double> max,
                ConfigEntry<bool> sub, double set, string shown, double low, double high, string range, double first, double last)[]
            {
                ("Cooldown multiplier", Rando.cooldownOn, Features.cooldownTenths, Rando.cooldownMin, Rando.cooldownMax, Rando.cooldownUnique, 13, "1.3x", 3, 17, "0.3x-1.7x", 0, 20),
                ("Cast time multiplier", Rando.castOn, Features.castTenths, Rando.castMin, Rando.castMax, null, 7, "0.7x", 4, 16, "0.4x-1.6x", 0, 20),
                ("Sudden death", Rando.suddenOn, SuddenDeath.timeEntry, Rando.suddenMin, Rando.suddenMax, Rando.suddenExpose, 90, "90s", 20, 100, "20s-100s", -1, 120),
                ("Jump height", Rando.jumpOn, Features.jumpTenths, Rando.jumpMin, Rando.jumpMax, null, 12, "1.2x", 6, 19, "0.6x-1.9x", 1, 20),
                ("Jumps amount", Rando.jumpsOn, Features.jumps, Rando.jumpsMin, Rando.jumpsMax, null, 2, "2", 2, 3, "2-3", 1, 3),
                ("Player scale", Rando.playerScaleOn, Features.playerScale, Rando.playerScaleMin, Rando.playerScaleMax, Rando.playerScaleUnique, 5, "+0.5", -3, 7, "-0.3-+0.7", -20, 20),
                ("Projectile scale", Rando.projScaleOn, Features.projScaleTenths, Rando.projScaleMin, Rando.projScaleMax, null, 3, "0.3x", 2, 8, "0.2x-0.8x", 1, 20),
                ("Projectile speed", Rando.projSpeedOn, Features.projSpeedTenths, Rando.projSpeedMin, Rando.projSpeedMax, null, 17, "1.7x", 9, 11, "0.9x-1.1x", 1, 20),
            };
            foreach (var card in cards)
            {
                // A value and a range are set directly, then a frame lets the card's labels
                // redraw.
                card.value.Value = card.set;
                (card.min.Value, card.max.Value) = (card.low, card.high);
                Host.step();
                string[] values = PanelTree.find(card.title).GetComponentsInChildren<ValueClick>(true).Select(click => click.label.text).ToArray();
                // The first ValueClick shows the fixed value and the next two the range ends,
                // joined by a dash, so player scale reads -0.3-+0.7.
                Assert.Equal(new[] { card.shown, card.range }, new[] { values[0], values[1] + "-" + values[2] });
                GameObject fixedLane = PanelTree.at(card.title, "Fixed", "Lane");
                // The far left of the fixed lane stores the card's lowest value: 0 for cooldown,
                // -1 for sudden death, 1 for jump height.
                EventSystem.Down(fixedLane, position: PanelTree.across(fixedLane, 0));
                Assert.Equal(card.first, card.value.Value);
                PanelTree.click(card.title, "Random");
                Assert.True(card.on.Value, card.title);
                GameObject rangeLane = PanelTree.at(card.title, "Randomized", "Lane");
                // The far right of the range lane moves only the maximum, to the card's highest
                // value, and the minimum is kept.
                EventSystem.Down(rangeLane, position: PanelTree.across(rangeLane, 1));
                Assert.Equal((card.low, card.last), (card.min.Value, card.max.Value));
                // Cards without a sub pill end their checks here.
                if (card.sub == null) continue;
                PanelTree.click(card.title, "Option");
                Assert.NotEqual(card.sub.DefaultValue, card.sub.Value);
            }
            // After a second Random click the sudden death Option pill is not shown.
            PanelTree.click("Sudden death", "Random");
            Assert.False(PanelTree.at("Sudden death", "Option").activeSelf);
        }

        [Fact]
        public void MatchBandTogglesWriteTheirEntries()
        {
            PanelTree.open();
            Host.press(Keyboard.current.digit2Key);
            // Each path names the row, then its Switch object, then the Switch inside it, which is
            // the one that takes clicks.
            PanelTree.click("Natural ability spawning", "Switch", "Switch");
            PanelTree.click("Guarantee offensive weapon", "Switch", "Switch");
            PanelTree.click("Random mirroring", "Switch", "Switch");
            PanelTree.click("Display randomizations", "Switch", "Switch");
            Assert.False(Features.naturalSpawns.Value);
            Assert.True(Features.guaranteeOffense.Value);
            Assert.True(Features.randomMirror.Value);
            Assert.True(Rando.display.Value);
        }

        [Fact]
        public void ResetRestoresMatchOrAbilityDefaultsKeepsBansAndHidesWhileFollowing()
        {
            PanelTree.open();
            GameObject reset = PanelTree.at("Panel", "Reset");
            // Reset is not shown on the page the overlay opens on.
            Assert.False(reset.activeSelf);
            Host.press(Keyboard.current.digit2Key);
            Features.cooldownTenths.Value = 4;
            SuddenDeath.selected = 30;
            Rando.jumpsOn.Value = true;
            Rando.cooldownMax.Value = 19;
            Settings.Get().NumberOfAbilities = 1;
            AbilitySettings.holeUses.Value = 4;
            // On the match page Reset restores match defaults: cooldown 10 tenths, sudden death
            // -2, random jumps off, cooldown maximum 15 and an ability count of 3, while the
            // ability page's hole uses keep their 4.
            EventSystem.Click(reset);
            Assert.Equal((10d, -2d, false, 15d), (Features.cooldownTenths.Value, SuddenDeath.selected, Rando.jumpsOn.Value, Rando.cooldownMax.Value));
            Assert.Equal(3, Settings.Get().TrueNumberOfAbilities);
            Assert.Equal(4, AbilitySettings.holeUses.Value);

            // The 3 key moves to the abilities page, whose Reset restores hole uses to 1 but keeps
            // the ban and the match value of 4.
            Host.press(Keyboard.current.digit3Key);
            BannedAbilities.toggle("Rock");
            Features.cooldownTenths.Value = 4;
            EventSystem.Click(reset);
            Assert.Equal(1, AbilitySettings.holeUses.Value);
            Assert.True(BannedAbilities.contains("Rock"));
            Assert.Equal(4d, Features.cooldownTenths.Value);

            try
            {
                // While following a host, Reset is hidden and the panel shows Host settings
                // instead.
                PanelTree.follow();
                Assert.False(reset.activeSelf);
                Assert.Contains(PanelTree.find("Panel").GetComponentsInChildren<TextMeshProUGUI>(false), label => label.text == "Host settings");
            }
            finally { PanelTree.leave(); }
        }
    }

    // Helpers: the open panel, widgets found by name on its canvas, points on lanes, a host.
    static class PanelTree
    {
        /// <summary>
        /// FindObjectsOfTypeAll also finds the menu while it is inactive; Single fails the test
        /// unless there is exactly one.
        /// </summary>
        public static Transform canvas => Resources.FindObjectsOfTypeAll<SettingsMenu>().Single().transform.GetChild(0);

        /// <summary>
        /// Starts the plug-in, runs before, and opens the overlay with Tab.
        /// </summary>
        public static void open(string config = null, System.Action before = null)
        {
            // Two frames run before the callback and the Tab press, so the callback and the press
            // act on a world that has already run.
            Host.start(config);
            Host.step(2);
            before?.Invoke();
            Host.press(Keyboard.current.tabKey);
            Assert.True(find("Panel").gameObject.activeSelf);
        }

        // Each name is looked for breadth first under the one before it, from the canvas.
        public static Transform find(params string[] path) => find(canvas, path);

        public static Transform find(Transform from, params string[] path)
        {
            foreach (string name in path)
            {
                var queue = new Queue<Transform>();
                for (int i = 0; i < from.childCount; i++) queue.Enqueue(from.GetChild(i));
                Transform found = null;
                // Breadth first means the shallowest match under the current object wins, so a
                // common name such as Switch finds the row's own before any deeper one.
                while (found == null && queue.Count > 0)
                {
                    Transform next = queue.Dequeue();
                    if (next.gameObject.name == name) found = next;
                    for (int i = 0; i < next.childCount; i++) queue.Enqueue(next.GetChild(i));
                }
                // A missing name fails the test with the whole path in its message, rather than
                // leaving a null to fail later.
                from = found ?? throw new Xunit.Sdk.XunitException("no " + name + " in " + string.Join("/", path));
            }
            return from;
        }

        public static GameObject at(params string[] path) => find(path).gameObject;

        /// <summary>
        /// Reads the first text found under the item, so the path should end at the widget holding
        /// the wanted label.
        /// </summary>
        public static string text(params string[] path) => find(path).GetComponentInChildren<TextMeshProUGUI>().text;

        // Clicks and runs a frame, so the controls redraw.
        public static void click(params string[] path)
        {
            EventSystem.Click(at(path));
            Host.step();
        }

        public static Vector2 centre(Transform item)
        {
            // The cast fails for an item that is not a RectTransform; the result is the world
            // point of the rect's centre.
            RectTransform rect = (RectTransform)item;
            return rect.TransformPoint(rect.rect.center);
        }

        // The screen point at a fraction of the width, at mid height.
        public static Vector2 across(GameObject item, float fraction)
        {
            Rect rect = ((RectTransform)item.transform).rect;
            // Fraction 0 is the left edge and 1 the right; for a 400-wide rect with xMin -200,
            // 0.25 gives local x -100.
            return item.transform.TransformPoint(new Vector3(rect.xMin + rect.width * fraction, rect.center.y, 0));
        }

        // The screen point of a step on a lane, whose travel is inset by the knob's 17-pixel radius.
        public static Vector2 step(GameObject lane, int step, int count)
        {
            Rect rect = ((RectTransform)lane.transform).rect;
            // For step 95 of 101 on a 434-wide lane with xMin -217: -217 + 17 + 400 × 95 / 100 =
            // 180. A count of 1 would divide by zero.
            return lane.transform.TransformPoint(new Vector3(rect.xMin + 17 + (rect.width - 34) * step / (count - 1), rect.center.y, 0));
        }

        // Joins a lobby whose host publishes an empty body and polls at once: the static poll timer
        // keeps an earlier world's time, so it is moved back.
        public static void follow()
        {
            // The local player takes id 2 in a lobby of members 1 and 2 and is not the owner.
            SteamClient.IsValid = true;
            SteamClient.SteamId = 2;
            Lobby lobby = new Lobby(77);
            lobby.AddMember(1);
            lobby.AddMember(2);
            lobby.SetData("SuperBoplBattle", "1.23.4|0|2166136261");
            SteamManager.instance.currentLobby = lobby;
            SteamManager.LocalPlayerIsLobbyOwner = false;
            Traverse.Create(typeof(OnlineSync)).Field("lastPoll").SetValue(-100f);
            Host.step(2);
            // Two frames must be enough for the poll to read the host's data and start following.
            Assert.True(OnlineSync.following);
        }

        public static void leave()
        {
            // Called from finally blocks, so Steam is switched off and the sync released even when
            // an assertion fails, before the next test.
            SteamClient.IsValid = false;
            OnlineSync.release();
        }
    }
}
