/*
 * The score screen's input (ScoreInput): a leave press held over from the round counts only
 * once it has been let go (and at once with FixHeldLeaveButton off), the press that closes the
 * settings overlay does nothing else, auto continue presses start once every local player is done
 * (online, once every connection is ready or won), and with Overwrite pause menu a leave press opens
 * the pause menu, while the start press that resumes from it must be let go before it continues.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class ScoreScreenTests
    {
        static Keyboard keys => Keyboard.current;
        static string scene => SceneManager.GetActiveScene().name;

        // A local round of two, then its score screen past the input delay; player 1 (keyboard) won.
        static void scoreScreen(string config)
        {
            Host.start(config);
            GameWorld.LocalRound(2);
            Host.step();
            GameWorld.ScoreScreen();
            Host.step(100);
        }

        static void leaveHeldIntoScoreScreen(string config)
        {
            Host.start(config);
            GameWorld.LocalRound(2);
            keys.escapeKey.Press();
            Host.step();
            GameWorld.ScoreScreen();
            Host.step(240);
        }

        [Fact]
        public void LeaveHeldFromTheRoundCountsOnlyOnceReleased()
        {
            leaveHeldIntoScoreScreen("[Features]\nOverwritePauseMenu = false\n");
            Assert.Equal("Level1", scene);
            keys.escapeKey.Release();
            Host.step();
            Host.press(keys.escapeKey);
            Host.step(70);
            Assert.Equal("MainMenu", scene);

            leaveHeldIntoScoreScreen("[Features]\nOverwritePauseMenu = false\nFixHeldLeaveButton = false\n");
            Assert.Equal("MainMenu", scene);
        }

        [Fact]
        public void EscapeThatClosesTheOverlayNeitherLeavesNorOpensThePauseMenu()
        {
            scoreScreen(null);
            Host.press(keys.tabKey);
            Host.press(keys.escapeKey);
            Host.step(70);
            Assert.Equal("Level1", scene);
            Assert.False(PauseMenu.open);
        }

        [Fact]
        public void AutoContinueWaitsForOpenAbilityMenusAndThePauseMenu()
        {
            Host.start("[Features]\nAutoContinue = true\n");
            GameWorld.LocalRound(2);
            Host.step();
            AbilitySelectController swap = System.Array.Find(Object.FindObjectsOfType<AbilitySelectController>(), c => c.name == "AbilitySelect2");
            swap.openCloseMenu();
            GameWorld.ScoreScreen();
            Host.step(200);
            Assert.Equal("Level1", scene);
            Assert.False(WinnerTriangleCanvas.instance.charStatsList.transform.GetChild(0).gameObject.activeSelf);
            Host.press(keys.escapeKey);
            Assert.True(PauseMenu.open);
            swap.openCloseMenu();
            Host.step(100);
            Assert.Equal("Level1", scene);
            Host.press(keys.enterKey);
            Host.step(70);
            Assert.Equal("Level", scene);
        }

        [Fact]
        public void OnlineAutoContinueWaitsForEveryConnectionUnlessItWon()
        {
            Host.start("[Features]\nAutoContinue = true\n");
            GameWorld.LocalRound(2);
            Host.step();
            GameLobby.isOnlineGame = true;
            Player remote = PlayerHandler.Get().PlayerList()[1];
            remote.IsLocalPlayer = false;
            remote.steamId = new SteamId { Value = 7 };
            SteamConnection connection = new SteamConnection { id = new SteamId { Value = 7 } };
            SteamManager.instance.connectedPlayers.Add(connection);
            GameWorld.ScoreScreen();
            Host.step(200);
            Assert.Equal("Level1", scene);
            remote.WonThisRound = true;
            Host.step(70);
            Assert.Equal("Level", scene);
        }

        [Fact]
        public void StartThatResumesFromThePauseMenuMustBeReleasedBeforeItContinues()
        {
            scoreScreen(null);
            Host.press(keys.escapeKey);
            Host.step(70);
            Assert.True(PauseMenu.open);
            Assert.Equal("Level1", scene);
            keys.enterKey.Press();
            Host.step(100);
            Assert.False(PauseMenu.open);
            Assert.Equal("Level1", scene);
            keys.enterKey.Release();
            Host.step();
            Host.press(keys.enterKey);
            Host.step(70);
            Assert.Equal("Level", scene);
        }
    }
}
