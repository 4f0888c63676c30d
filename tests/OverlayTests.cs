/*
 * The settings overlay as SettingsMenu drives it: build and corner button (the overlay
 * builds in a menu scene), open and close (Tab opens it), page switching (the page buttons
 * switch pages), pausing a local round, saving on close and quit, the game's settings button,
 * label shift, score-screen freeze, and the repeat
 * button (UiKit.repeatButton on a track's arrow).
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace SuperBoplBattle.Tests
{
    /// <summary>
    /// Finds the overlay's parts by name and runs the frames around a pointer click.
    /// </summary>
    static class Overlay
    {
        /// <summary>
        /// FindObjectsOfTypeAll also finds inactive objects, and Single makes the calling test fail
        /// if the overlay canvas is missing or was built twice.
        /// </summary>
        public static GameObject canvas => Resources.FindObjectsOfTypeAll<Canvas>().Single(c => c.name == "SuperBoplBattleCanvas").gameObject;

        /// <summary>
        /// The first object of that name under the canvas, depth first, so the tabs come before
        /// the pages of the same name.
        /// </summary>
        public static GameObject part(string name) => canvas.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

        /// <summary>
        /// Open is read from whether the Panel object itself is active.
        /// </summary>
        public static bool open => part("Panel").activeSelf;

        /// <summary>
        /// Clicks the switch of the row with that label, between frames.
        /// </summary>
        public static void flip(string label)
        {
            // The switch is the first Button under the row, inactive ones included. No frame runs
            // here, yet the config write is visible straight after, as ClosingSaves relies on.
            EventSystem.Click(part(label).GetComponentInChildren<Button>(true).gameObject);
        }

        public static void click(string name)
        {
            // The test fails if Click returns null for this part, and one frame runs afterwards so
            // the handler's effect can be checked.
            Assert.NotNull(EventSystem.Click(part(name)));
            Host.step();
        }

        /// <summary>
        /// Main menu and plug-in started, the overlay built by the first frame.
        /// </summary>
        public static void start(string config = null)
        {
            Host.start(config);
            // The build runs in a frame, not in Plugin.Awake, as AFailedBuild shows, so one step
            // is needed before any part exists.
            Host.step();
        }
    }

    public class OverlayTests
    {
        [Fact]
        public void OverlayBuildsOnceInAMenuWithAClearedIconThatOpensThePanel()
        {
            Overlay.start();
            GameObject canvas = Overlay.canvas;
            Assert.False(Overlay.open);
            // Loading the main menu again must reuse the existing canvas, so exactly one exists
            // and it is the same object.
            GameWorld.MainMenu();
            Host.step(3);
            Assert.Single(Resources.FindObjectsOfTypeAll<Canvas>(), c => c.name == "SuperBoplBattleCanvas");
            Assert.Same(canvas, Overlay.canvas);
            Texture2D icon = (Texture2D)Overlay.part("Button").GetComponentInChildren<RawImage>(true).texture;
            // The icon's first pixel has zero alpha, so the texture was cleared.
            Assert.Equal(0, icon.GetPixels32()[0].a);
            Overlay.click("Button");
            Assert.True(Overlay.open);
            // While the panel is open, the corner button is hidden.
            Assert.False(Overlay.part("Button").activeSelf);
        }

        [Fact]
        public void AFailedBuildIsLoggedAndNeverRetried()
        {
            Host.start();
            Harmony harmony = new Harmony("tests.overlay");
            // The screen's resolution list, read part way through the build, throws.
            harmony.Patch(AccessTools.PropertyGetter(typeof(Screen), nameof(Screen.resolutions)), new HarmonyMethod(typeof(OverlayTests), nameof(noScreen)));
            // Console output is captured to read the plug-in's log. The finally restores the
            // console and removes the patch even if the step throws, since Harmony patches are
            // process-wide.
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try { Host.step(); }
            finally { Console.SetOut(console); harmony.UnpatchAll("tests.overlay"); }
            // The exception is logged under the plug-in's prefix and does not reach the engine,
            // which Host.step would otherwise fail on.
            Assert.Contains("[Error:SuperBoplBattle] System.InvalidOperationException: no screen", log.ToString());
            Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<Canvas>(), c => c.name == "SuperBoplBattleCanvas");
            // With the patch gone, more frames and a Tab press still build nothing, so a failed
            // build is not retried.
            Host.step(2);
            Host.press(Keyboard.current.tabKey);
            Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<Canvas>(), c => c.name == "SuperBoplBattleCanvas");
        }

        /// <summary>
        /// As a Harmony prefix it never returns normally, so the getter never runs and the build
        /// fails where it reads the resolutions.
        /// </summary>
        static bool noScreen() => throw new InvalidOperationException("no screen");

        [Fact]
        public void TabTriggersAndCornerOpenWhileEscapeBXAndBlockerClose()
        {
            Overlay.start();
            Host.press(Keyboard.current.tabKey);
            Assert.True(Overlay.open);
            // Tab toggles the panel, so a second press closes it.
            Host.press(Keyboard.current.tabKey);
            Assert.False(Overlay.open);
            Gamepad pad = Gamepad.Add();
            // One trigger alone does nothing; only both triggers down together open the panel.
            pad.leftTrigger.Press();
            Host.step();
            Assert.False(Overlay.open);
            pad.rightTrigger.Press();
            Host.step();
            Assert.True(Overlay.open);
            // Still held, then one trigger let go and pressed again: one press per hold.
            Host.step();
            Assert.True(Overlay.open);
            pad.leftTrigger.Release();
            Host.step();
            pad.leftTrigger.Press();
            Host.step();
            Assert.True(Overlay.open);
            pad.leftTrigger.Release();
            pad.rightTrigger.Release();
            Host.press(pad.bButton);
            Assert.False(Overlay.open);
            // Each remaining close route is checked after reopening with the corner button:
            // Escape, the Close button and a click on the Blocker behind the panel.
            Overlay.click("Button");
            Host.press(Keyboard.current.escapeKey);
            Assert.False(Overlay.open);
            Overlay.click("Button");
            Overlay.click("Close");
            Assert.False(Overlay.open);
            Overlay.click("Button");
            Overlay.click("Blocker");
            Assert.False(Overlay.open);
        }

        [Fact]
        public void EscapeClosesPresetsThenContactThenThePanel()
        {
            Overlay.start();
            Host.press(Keyboard.current.tabKey);
            Overlay.click("Presets");
            // The credit text is found by its exact wording and clicked, which opens the contact
            // popup over the presets popup.
            GameObject credit = Overlay.canvas.GetComponentsInChildren<TextMeshProUGUI>(true).Single(t => t.text == "by Mapleworth").gameObject;
            EventSystem.Click(credit);
            Host.step();
            GameObject presets = Overlay.part("Presets popup"), contact = Overlay.part("Contact popup");
            Assert.True(presets.activeSelf && contact.activeSelf);
            // Each back press closes only the topmost layer: Escape closes presets, the pad's B
            // closes contact, and only the third press closes the panel.
            Host.press(Keyboard.current.escapeKey);
            Assert.True(!presets.activeSelf && contact.activeSelf && Overlay.open);
            Host.press(Gamepad.Add().bButton);
            Assert.True(!contact.activeSelf && Overlay.open);
            Host.press(Keyboard.current.escapeKey);
            Assert.False(Overlay.open);
        }

        [Fact]
        public void APanelClosedEarlierInAFrameIsNotReopenedByTabThatFrame()
        {
            Overlay.start();
            Host.press(Keyboard.current.tabKey);
            // The game's objects update before the plug-in's host, as the UI's event system does.
            Clicker clicker = UnityEngine.Object.FindObjectOfType<MenuInputHandler>().gameObject.AddComponent<Clicker>();
            clicker.target = Overlay.part("Blocker");
            Keyboard.current.tabKey.Press();
            Host.step();
            // Tab that is down in the frame the panel closed does not reopen it. blocking stays
            // set while that Tab is held and clears only once it is up.
            Assert.False(Overlay.open);
            Assert.True(SettingsMenu.blocking);
            Keyboard.current.tabKey.Release();
            Host.step();
            Assert.False(Overlay.open);
            Assert.False(SettingsMenu.blocking);
        }

        /// <summary>
        /// Clicks its target on its first Update and then clears it, so the click happens in one
        /// frame only.
        /// </summary>
        class Clicker : MonoBehaviour
        {
            public GameObject target;

            void Update()
            {
                if (target != null) EventSystem.Click(target);
                target = null;
            }
        }

        [Fact]
        public void KeysPadShouldersAndTabsSwitchPagesTintTheTabAndPlayTheSound()
        {
            Overlay.start();
            Host.press(Keyboard.current.tabKey);
            Transform[] all = Overlay.canvas.GetComponentsInChildren<Transform>(true);
            string[] names = { "General", "Match", "Abilities" };
            // Each tab is the first object of its name, depth first, and carries the Button.
            Button[] tabs = names.Select(n => all.First(t => t.name == n).GetComponent<Button>()).ToArray();
            // The General page is the "Content" rect; the other two share their tab's name.
            GameObject[] pages = names.Select(n => all.First(t => t.name == (n == "General" ? "Content" : n) && t.GetComponent<Button>() == null).gameObject).ToArray();
            // The AudioManager's list of played sound names, checked against a running count of
            // expected navigateMenu sounds.
            System.Collections.Generic.List<string> played = AudioManager.Get().Played;
            int sounds = 0;
            // Checks that only the given page is active and that its tab alone has the yellow tint
            // while the rest keep the pill fill, then counts one more sound unless sound is false.
            void shows(int page, bool sound = true)
            {
                for (int n = 0; n < 3; n++)
                {
                    Assert.Equal(n == page, pages[n].activeSelf);
                    Assert.Equal(n == page ? UiKit.yellow : UiKit.pillFill, tabs[n].colors.normalColor);
                }
                if (sound) sounds++;
                Assert.Equal(sounds, played.Count(s => s == "navigateMenu"));
            }
            Gamepad pad = Gamepad.Add();
            shows(0, false);
            // The top-row and numpad digits choose a page directly, while E, Q and the pad
            // shoulders step one page right or left.
            Host.press(Keyboard.current.digit2Key);
            shows(1);
            Host.press(Keyboard.current.numpad3Key);
            shows(2);
            // E on the last page stays there and plays no sound, so stepping does not wrap around.
            Host.press(Keyboard.current.eKey);
            shows(2, false);
            Host.press(Keyboard.current.qKey);
            shows(1);
            Host.press(pad.leftShoulder);
            shows(0);
            Host.press(pad.rightShoulder);
            shows(1);
            // Choosing the page already shown plays no sound.
            Host.press(Keyboard.current.digit2Key);
            shows(1, false);
            Overlay.click("Abilities");
            shows(2);
            Host.press(Keyboard.current.numpad1Key);
            shows(0);
        }

        [Fact]
        public void OpeningInALocalRoundPausesItAndClosingHandsInputsBackOnceNothingIsHeld()
        {
            Overlay.start();
            GameWorld.LocalRound(2);
            Host.step();
            System.Collections.Generic.List<Player> players = PlayerHandler.Get().PlayerList();
            // Player 2 ignores inputs before the panel opens, so closing must give each player its
            // earlier flag back instead of clearing them all.
            players[1].ignoreAllInputs = true;
            Keyboard keys = Keyboard.current;
            keys.spaceKey.Press();
            Host.press(keys.tabKey);
            Assert.True(Overlay.open);
            // Opening in a local round stops time, blocks every player's inputs and pauses rumble.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(players.All(p => p.ignoreAllInputs));
            Assert.True(InputUpdater.RumblePaused);
            // Closed and opened again while space is still held: the flags noted first are kept.
            Host.press(keys.tabKey);
            // Time resumes at once on closing, but player 1 stays blocked while the space it held
            // at opening is still down.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(players[0].ignoreAllInputs);
            Host.press(keys.tabKey);
            Host.press(keys.tabKey);
            Assert.False(Overlay.open);
            Assert.Equal(1f, Time.timeScale);
            keys.spaceKey.Release();
            Host.step();
            // With space up, player 1 gets input back and player 2 keeps the true it had before.
            Assert.False(players[0].ignoreAllInputs);
            Assert.True(players[1].ignoreAllInputs);
            // A button held past 3 s no longer keeps them off.
            Gamepad pad = Gamepad.all[0];
            pad.buttonSouth.Press();
            Host.press(keys.tabKey);
            Host.press(keys.tabKey);
            // The 174 frames counted from the press are still short of 3 s, and the 189 reached
            // after the next 15 steps are past it.
            Host.step(170);
            Assert.True(players[0].ignoreAllInputs);
            Host.step(15);
            Assert.False(players[0].ignoreAllInputs);
        }

        [Fact]
        public void TheGamesMenuMapIsOffWhileOpenAndBackOnceTheBackKeyIsUp()
        {
            Overlay.start();
            // The game's own menu input map must be off while the panel is open.
            MenuMapActions map = MenuInputHandler.Instance.MenuMap;
            Host.press(Keyboard.current.tabKey);
            Assert.False(map.enabled);
            // Escape closes the panel, but the map stays off while Escape is held and comes back
            // on the first frame after release.
            Keyboard.current.escapeKey.Press();
            Host.step(3);
            Assert.False(Overlay.open);
            Assert.False(map.enabled);
            Keyboard.current.escapeKey.Release();
            Host.step();
            Assert.True(map.enabled);
        }

        [Fact]
        public void ClosingSavesTheGameSettingsAndWritesTheConfigAtOnce()
        {
            Overlay.start();
            Host.press(Keyboard.current.tabKey);
            // Saves counts game-settings saves, so the close can be checked to save exactly once.
            int saves = Settings.Get().Saves;
            // The held button keeps the per-frame write back, so only the close can write.
            Mouse.current.leftButton.Press();
            // Flipping the switch writes the config at once, with AutoContinue now false.
            Overlay.flip("Auto continue");
            Assert.Contains("AutoContinue = false", File.ReadAllText(Host.configPath));
            // Escape is pressed but not released, so the close, the settings save and the config
            // write all happen in this one frame.
            Keyboard.current.escapeKey.Press();
            Host.step();
            Assert.False(Overlay.open);
            Assert.Equal(saves + 1, Settings.Get().Saves);
            Assert.Contains("AutoContinue = true", File.ReadAllText(Host.configPath));
        }

        [Fact]
        public void QuitAppliesPendingChangesRestoresOwnValuesAndFlushes()
        {
            // A change made while the panel pauses a round waits for the match; quitting applies it.
            Overlay.start();
            GameWorld.LocalRound(2);
            Host.step();
            Host.press(Keyboard.current.tabKey);
            // Fair draw is flipped while the paused round is open, and it stays unchanged after
            // closing.
            Overlay.flip("Fair draw");
            Host.press(Keyboard.current.tabKey);
            Assert.False(Features.fairDraw.Value);
            Engine.Quit();
            Assert.True(Features.fairDraw.Value);
            Assert.Contains("FairDraw = true", File.ReadAllText(Host.configPath));
            // Following a host's settings; quitting gives this player's own values back.
            Overlay.start("[Features]\nFairDraw = true\n");
            // Overlay.start has already run a frame, so lastPoll is set back to -1 before the
            // lobby appears.
            Traverse.Create(typeof(OnlineSync)).Field("lastPoll").SetValue(-1f);
            Lobby lobby = new Lobby(77);
            lobby.AddMember(1);
            lobby.AddMember(2);
            // An empty body (its FNV-1a hash is the offset basis) puts every synced entry at its default.
            lobby.SetData("SuperBoplBattle", "1.23.4|0|2166136261");
            SteamManager.instance.currentLobby = lobby;
            SteamClient.IsValid = true;
            // This client is member 2 of the lobby, so it reads the lobby data as a follower.
            SteamClient.SteamId = 2;
            try
            {
                Host.step(40);
                Assert.True(OnlineSync.following);
                Assert.False(Features.fairDraw.Value);
                // Opening and closing the panel while following writes the followed value, false,
                // to the config.
                Host.press(Keyboard.current.tabKey);
                Host.press(Keyboard.current.tabKey);
                Assert.Contains("FairDraw = false", File.ReadAllText(Host.configPath));
                // Quitting stops following and writes this player's own true back to the file.
                Engine.Quit();
                Assert.False(OnlineSync.following);
                Assert.Contains("FairDraw = true", File.ReadAllText(Host.configPath));
            }
            finally
            {
                // The static Steam state is reset even if an assertion fails.
                SteamClient.IsValid = false;
                SteamClient.SteamId = 0;
            }
        }

        [Fact]
        public void TheMainMenusSettingsOptionOpensTheOverlayOnlyWhenOverwriting()
        {
            Overlay.start();
            OptionsButton options = UnityEngine.Object.FindObjectOfType<OptionsButton>();
            // With overwriting on, the game's options button opens the overlay and the game's own
            // options menu stays hidden.
            options.Click();
            Host.step();
            Assert.True(Overlay.open);
            Assert.False(options.optionsMenu.gameObject.activeSelf);
            Host.press(Keyboard.current.escapeKey);
            // Once overwriteSettings is off, the same click opens the game's options menu and not
            // the overlay.
            Features.overwriteSettings.Value = false;
            options.Click();
            Host.step();
            Assert.False(Overlay.open);
            Assert.True(options.optionsMenu.gameObject.activeSelf);
        }

        [Fact]
        public void AGameTextUnderTheCornerButtonMovesLeftClearOfIt()
        {
            Overlay.start();
            GameObject canvas = new GameObject("GameCanvas", typeof(Canvas));
            // A right-aligned text anchored at the top-right corner, 30 left and 40 down, lying
            // under the corner button.
            TextMeshProUGUI corner = text(canvas, "v1.0.2 beta", new Vector2(1, 1), new Vector2(-30, -40), 260);
            // A banner across the top is no corner text and stays.
            TextMeshProUGUI banner = text(canvas, new string('=', 100), new Vector2(.5f, 1), new Vector2(0, -40), 1900);
            Vector3 start = banner.transform.position;
            // The texts are looked up again within 30 frames.
            Host.step(30);
            Vector3[] button = new Vector3[4];
            ((RectTransform)Overlay.part("Button").transform).GetWorldCorners(button);
            // The right edge of the drawn text in world space must end between 60 and 20 units
            // left of the button's bottom-left corner.
            float right = corner.transform.TransformPoint(corner.textBounds.max).x;
            Assert.InRange(right, button[0].x - 60, button[0].x - 24 + 4);
            // The wide centred banner is not moved at all.
            Assert.Equal(start, banner.transform.position);
        }

        static TextMeshProUGUI text(GameObject canvas, string words, Vector2 anchor, Vector2 position, float width)
        {
            RectTransform rect = UiKit.rect(words, canvas.transform);
            // Anchors and pivot share one point, so anchoredPosition is an offset from that corner
            // or edge.
            rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, 50);
            TextMeshProUGUI label = rect.gameObject.AddComponent<TextMeshProUGUI>();
            label.text = words;
            label.fontSize = 36;
            label.alignment = TextAlignmentOptions.Right;
            // Without wrapping, the text's bounds are the width of its single line.
            label.enableWordWrapping = false;
            return label;
        }

        [Fact]
        public void ThePanelOverALoadingScoreScreenHoldsTimeUntilClosed()
        {
            Overlay.start();
            GameWorld.LocalRound(2);
            Host.step();
            GameWorld.ScoreScreen();
            Host.step(100);
            // Open while the screen is not loading: the clock runs on.
            Host.press(Keyboard.current.tabKey);
            Assert.True(Overlay.open);
            Assert.Equal(1f, Time.timeScale);
            Host.press(Keyboard.current.tabKey);
            // Enter starts the next level loading while the panel is closed, and Tab then reopens
            // it during the load.
            Host.press(Keyboard.current.enterKey);
            Host.press(Keyboard.current.tabKey);
            Assert.True(ScoreInput.loading);
            Host.step(120);
            // With the panel open over a loading score screen, time is stopped and the scene stays
            // Level1.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("Level1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Host.press(Keyboard.current.tabKey);
            // Closing restarts time, and the load then finishes into Level within 60 frames.
            Assert.Equal(1f, Time.timeScale);
            Host.step(60);
            Assert.Equal("Level", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AHeldTrackArrowStepsOnPressThenRepeatsUntilLetGo()
        {
            Overlay.start();
            // No built row has a non-inline track (cards mark theirs inline), so the Hide abilities
            // chance is built as a General page row would build a track.
            SettingsEntry chance = SettingsEntries.matchCards()[1].randomEntries[0];
            RectTransform row = UiKit.rect("Row", Overlay.canvas.transform);
            row.sizeDelta = new Vector2(600, 80);
            // Controls.build fills the row; the last active RepeatInput is the arrow that steps
            // the value up, as the first press shows.
            Controls.build(row, chance);
            GameObject next = row.GetComponentsInChildren<RepeatInput>(false).Last().gameObject;
            int start = chance.get();
            // A press steps once straight away.
            EventSystem.Down(next);
            Host.step();
            Assert.Equal(start + 1, chance.get());
            // 21 frames in, the repeat delay has not passed yet, so there is still just the one
            // step.
            Host.step(20);
            Assert.Equal(start + 1, chance.get());
            // Repeats from 0.4 s every 0.07 s: about nine more by 1 s.
            Host.step(40);
            // The range allows a step either way for frame timing.
            Assert.InRange(chance.get(), start + 9, start + 11);
            int held = chance.get();
            // After release no further steps happen.
            EventSystem.Up(next);
            Host.step(30);
            Assert.Equal(held, chance.get());
        }
    }
}
