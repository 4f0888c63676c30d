/*
 * G23 display timers (TimerBars.cs, issue 10): a bar under a player while a rock, a time stop's
 * wind-up or its length runs, shrinking as the time runs and gone when it ends; none with the
 * DisplayTimers switch off. In a round of four, player 3's middle slot is the Rock and player 4's
 * the Time stop.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class TimerBarTests
    {
        static SlimeController slime(int id) => Object.FindObjectsOfType<SlimeController>().Single(s => s.GetPlayerId() == id);

        static RectTransform[] bars() => Object.FindObjectsOfType<RectTransform>().Where(r => r.name == "Timer").ToArray();

        static float width() => bars().Single().sizeDelta.x;

        [Fact]
        public void ARockShowsABarThatShrinksWithItsTimeAndGoesWhenItEnds()
        {
            Host.start();
            GameWorld.LocalRound(3);
            Host.step();
            Assert.Empty(bars());
            slime(3).EnterAbility(1, false);
            Host.step();
            Assert.InRange(width(), 98f, 100f);
            Assert.Equal("SuperBoplBattleTimers", bars().Single().transform.parent.name);
            // Half of the rock's 3 s.
            Host.step(89);
            Assert.InRange(width(), 49f, 51f);
            Host.step(91);
            Assert.Empty(bars());
        }

        [Fact]
        public void TheTimeStopShowsItsWindUpThenItsLengthAndTheSwitchHidesAll()
        {
            Host.start("[Abilities]\nRockDurationTenths = 20\n");
            GameWorld.LocalRound(4);
            slime(3).EnterAbility(1, false);
            slime(4).EnterAbility(1, false);
            // 0.25 s of the time stop's 0.5 s wind-up, of the rock's doubled 6 s.
            Host.step(15);
            float[] widths = bars().Select(b => b.sizeDelta.x).OrderBy(w => w).ToArray();
            Assert.InRange(widths[0], 49f, 51f);
            Assert.InRange(widths[1], 95f, 96f);
            // 1.5 s of the time stop's 3 s once it went off.
            Host.step(105);
            widths = bars().Select(b => b.sizeDelta.x).OrderBy(w => w).ToArray();
            Assert.InRange(widths[0], 49f, 51f);
            Assert.InRange(widths[1], 66f, 67f);

            Host.start("[Features]\nDisplayTimers = false\n");
            GameWorld.LocalRound(3);
            slime(3).EnterAbility(1, false);
            Host.step(10);
            Assert.Empty(bars());
        }
    }
}
