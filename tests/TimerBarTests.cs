/*
 * Display timers (TimerBars.cs): a bar under a player while a rock, a time stop's
 * wind-up or its length runs, shrinking as the time runs and gone when it ends; none with the
 * DisplayTimers switch off. In a round of four, player 3's middle slot is the Rock and player 4's
 * the Time stop; player 2 picks up a Beam into its last slot.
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

        // The game's pickup: an ability of that name takes the slime's last slot.
        static void pickUp(SlimeController slime, string name)
        {
            NamedSprite entry = SteamManager.instance.abilityIcons.sprites.First(s => s.name == name);
            GameObject copy = FixTransform.InstantiateFixed(entry.associatedGameObject, Vec2.zero);
            copy.SetActive(false);
            slime.AddAdditionalAbility(copy.GetComponent<AbilityMonoBehaviour>(), entry.sprite, entry.associatedGameObject);
        }

        // The bars' widths, smallest first.
        static float[] widths() => bars().Select(b => b.sizeDelta.x).OrderBy(w => w).ToArray();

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
        public void TheTimeStopShowsItsWindUpThenItsLengthTheBeamItsLengthAndTheSwitchHidesAll()
        {
            Host.start("[Abilities]\nRockDurationTenths = 20\n");
            GameWorld.LocalRound(4);
            pickUp(slime(2), "Beam");
            slime(2).EnterAbility(2, false);
            slime(3).EnterAbility(1, false);
            slime(4).EnterAbility(1, false);
            // 0.25 s: half the time stop's 0.5 s wind-up, 7/8 of the beam's 2 s, of the rock's doubled 6 s.
            Host.step(15);
            float[] now = widths();
            Assert.InRange(now[0], 49f, 51f);
            Assert.InRange(now[1], 87f, 88f);
            Assert.InRange(now[2], 95f, 96f);
            // 1.5 s of the time stop's 3 s once it went off; the beam has ended.
            Host.step(105);
            now = widths();
            Assert.Equal(2, now.Length);
            Assert.InRange(now[0], 49f, 51f);
            Assert.InRange(now[1], 66f, 67f);

            Host.start("[Features]\nDisplayTimers = false\n");
            GameWorld.LocalRound(3);
            slime(3).EnterAbility(1, false);
            Host.step(10);
            Assert.Empty(bars());
        }
    }
}
