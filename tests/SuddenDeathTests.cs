/*
 * Sudden death time: off, the game's normal time, a fixed time or a roll between the
 * randomizer's bounds reach the game's session handler at round start. The sudden death timer
 * at the top: counting down, red for the last 10 s, fading once sudden death starts, elapsed time
 * for a hidden rolled time, absent when off.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class SuddenDeathTests
    {
        static TextMeshProUGUI timer()
        {
            GameObject root = Fresh.overlay("SuperBoplBattleSuddenDeath");
            return root == null ? null : root.GetComponentInChildren<TextMeshProUGUI>(true);
        }

        [Fact]
        public void RoundStartGivesTheGameOffNormalFixedOrRolledTime()
        {
            Host.start();
            SuddenDeath.selected = SuddenDeath.off;
            Assert.True((double)Fresh.round().TimeBeforeSuddenDeath < 0);
            SuddenDeath.selected = SuddenDeath.normal;
            Assert.Equal(60, (double)Fresh.round().TimeBeforeSuddenDeath);
            SuddenDeath.selected = 45;
            Assert.Equal(45, (double)Fresh.round().TimeBeforeSuddenDeath);
            Assert.Equal(45, SuddenDeath.seconds);
            Rando.suddenOn.Value = true;
            Rando.suddenMin.Value = 20;
            Rando.suddenMax.Value = 22;
            for (int i = 0; i < 10; i++)
            {
                double rolled = (double)Fresh.round().TimeBeforeSuddenDeath;
                Assert.Contains(rolled, new double[] { 20, 21, 22 });
            }
        }

        [Fact]
        public void TimerCountsDownTurnsRedInTheLastTenSecondsAndFadesAfterwards()
        {
            Host.start();
            SuddenDeath.selected = 15;
            Fresh.round();
            Host.step();
            TextMeshProUGUI text = timer();
            Assert.Equal("0:15", text.text);
            Assert.Equal(Color.white, text.color);
            Host.step(365);
            Assert.Equal("0:09", text.text);
            Assert.Equal(Color.red, text.color);
            Host.step(594);
            Assert.Equal("0:00", text.text);
            Assert.Equal(0.5f, Fresh.overlay("SuperBoplBattleSuddenDeath").GetComponent<CanvasGroup>().alpha, 2);
        }

        [Fact]
        public void TimerShowsElapsedTimeForAHiddenRollAndNothingWhenOff()
        {
            Host.start();
            Rando.suddenOn.Value = true;
            Rando.suddenExpose.Value = false;
            Fresh.round();
            Host.step(150);
            Assert.Equal("0:03", timer().text);

            SuddenDeath.selected = SuddenDeath.off;
            Rando.suddenOn.Value = false;
            Fresh.round();
            Host.step(2);
            Assert.Null(timer());
            SuddenDeath.selected = 15;
            Features.suddenTimer.Value = false;
            Fresh.round();
            Host.step(2);
            Assert.Null(timer());
        }
    }
}
