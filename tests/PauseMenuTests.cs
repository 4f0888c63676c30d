/*
 * The pause menu (PauseMenu) of local games with Overwrite pause menu on: the game's pause
 * press during a match opens it and pauses the round; every listed player confirms leaving (a
 * leave held when it opened counts only once let go) and the match is left once all have; start
 * resumes and hands the players' input back once nothing is held; on the score screen a leave
 * press opens it in score mode without pausing and the score screen ignores that press; online or
 * with the feature off the game's own pause (GameSessionHandler.Paused) is untouched.
 */
using System.Collections.Generic;
using System.Linq;
using BoplFixedMath;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class PauseMenuTests
    {
        static Keyboard keys => Keyboard.current;
        static Gamepad pad => Gamepad.all[Gamepad.all.Count - 1];
        static string scene => SceneManager.GetActiveScene().name;
        static GameSessionHandler handler => Object.FindObjectOfType<GameSessionHandler>();

        static void round(string config = null)
        {
            Host.start(config);
            GameWorld.LocalRound(2);
            Host.step();
        }

        static string title()
        {
            return Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.text == "Paused" || t.text == "Leave match?").text;
        }

        [Fact]
        public void PausingALocalMatchOpensTheMenuAndLeavesOnceEveryoneConfirms()
        {
            round();
            Host.press(keys.enterKey);
            Assert.True(PauseMenu.open);
            Assert.False(handler.Paused);
            Assert.Equal("Paused", title());
            Assert.Equal(0f, Time.timeScale);
            Fix sim = Updater.SimTimeSinceLevelLoaded;
            Host.press(keys.escapeKey);
            Host.step(10);
            Assert.Equal(sim, Updater.SimTimeSinceLevelLoaded);
            Assert.True(PauseMenu.open);
            Assert.Equal("Level1", scene);
            Host.press(pad.selectButton);
            Assert.False(PauseMenu.open);
            Assert.Equal("MainMenu", scene);
        }

        [Fact]
        public void ALeaveHeldWhenTheMenuOpensCountsOnlyOnceLetGo()
        {
            round();
            pad.selectButton.Press();
            Host.press(keys.enterKey);
            Host.press(keys.escapeKey);
            Host.step(10);
            Assert.True(PauseMenu.open);
            pad.selectButton.Release();
            Host.step();
            Host.press(pad.selectButton);
            Assert.Equal("MainMenu", scene);
        }

        [Fact]
        public void StartResumesTheRoundAndHandsInputBackOnceReleased()
        {
            round();
            Host.press(keys.enterKey);
            Host.press(keys.escapeKey);
            List<Player> players = PlayerHandler.Get().PlayerList();
            Assert.All(players, p => Assert.True(p.ignoreAllInputs));
            keys.enterKey.Press();
            Host.step(3);
            Assert.False(PauseMenu.open);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(handler.Paused);
            Assert.True(players[0].ignoreAllInputs);
            Fix sim = Updater.SimTimeSinceLevelLoaded;
            keys.enterKey.Release();
            Host.step(2);
            Assert.All(players, p => Assert.False(p.ignoreAllInputs));
            Assert.True(Updater.SimTimeSinceLevelLoaded > sim);
            Assert.Equal("Level1", scene);
        }

        [Fact]
        public void OnTheScoreScreenALeavePressOpensItInScoreModeAndIsNotTakenByTheScreen()
        {
            round();
            GameWorld.ScoreScreen();
            Host.step(100);
            Host.press(Mouse.current.middleButton);
            Assert.False(PauseMenu.open);
            Host.press(keys.escapeKey);
            Assert.True(PauseMenu.open);
            Assert.Equal("Leave match?", title());
            Assert.Equal(1f, Time.timeScale);
            Host.step(70);
            Assert.Equal("Level1", scene);
            Host.press(keys.escapeKey);
            Host.press(pad.buttonEast);
            Assert.Equal("MainMenu", scene);
        }

        [Fact]
        public void OnlineOrWithTheFeatureOffTheGamesOwnPauseIsUntouched()
        {
            round("[Features]\nOverwritePauseMenu = false\n");
            Host.press(keys.enterKey);
            Assert.True(handler.Paused);
            Assert.False(PauseMenu.open);

            round();
            GameLobby.isOnlineGame = true;
            Host.press(keys.enterKey);
            Assert.True(handler.Paused);
            Assert.False(PauseMenu.open);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
