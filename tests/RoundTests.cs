/*
 * Round start and end: SpawnPlayers rolls the round once, ahead of the other spawn patches,
 * and WinGame / DeclareGameUndecided end it. The roll display panel, fair draw, pending
 * settings. Then the rules the rounds rest on: Round's rolls (log-uniform multipliers, whole-number
 * ranges, unlimited uses, chances of 0 and 100, non-modded online rounds), RollColors and
 * AbilityProperties.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BoplFixedMath;
using HarmonyLib;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SuperBoplBattle.Tests
{
    // A spawned local round and the overlays it shows.
    static class Fresh
    {
        /// <summary>A local round of two, spawned; its session handler.</summary>
        public static GameSessionHandler round(int players = 2)
        {
            // The handler is looked up only after LocalRound has built the round, so the one
            // returned belongs to that round and tests can pass it back to Round.roll or
            // SpawnPlayers.
            GameWorld.LocalRound(players);
            return Object.FindObjectOfType<GameSessionHandler>();
        }

        public static GameObject overlay(string name)
        {
            // Returns the first canvas object with exactly this name, or null when there is none;
            // tests use null to show a panel was never made or has been destroyed.
            return Object.FindObjectsOfType<Canvas>().Select(c => c.gameObject).FirstOrDefault(o => o.name == name);
        }
    }

    public class RoundTests
    {
        /// <summary>
        /// Read from PlayerHandler on every access, so after a new round the list holds that
        /// round's players, not an earlier one's.
        /// </summary>
        static List<Player> players => PlayerHandler.Get().PlayerList();

        [Fact]
        public void SpawnRollsOnceBeforeTheOtherSpawnPatchesAndWinOrDrawEndsIt()
        {
            Host.start();
            // The player's own count is 1; the round rolls 3, which the padding patch must see.
            Settings.Get().NumberOfAbilities = 1;
            // Random amount with both chances at 0 is what leads the roll to the 3 abilities the
            // checks below expect.
            Rando.amountOn.Value = true;
            Rando.amountOne.Value = 0;
            Rando.amountTwo.Value = 0;
            // The counter is captured first, so only rolls made by this spawn are counted,
            // whatever earlier tests did; exactly one more shows a single roll even though other
            // spawn patches run too.
            int rolls = Round.rollCount;
            GameSessionHandler handler = Fresh.round();
            Assert.Same(handler, Round.current);
            Assert.Equal(rolls + 1, Round.rollCount);
            Assert.Equal(3, Settings.Get().NumberOfAbilities);
            Assert.All(players, p => Assert.Equal(3, p.CurrentAbilities.Count));

            // With one of two players dead the round ends with player 0 the winner, and the
            // ability count drops back to the player's own 1.
            players[1].Kill();
            Host.step();
            Assert.True(players[0].WonThisRound);
            Assert.Equal(1, Settings.Get().NumberOfAbilities);

            // Spawning again on the same handler rolls once more and applies the rolled 3 again.
            handler.SpawnPlayers();
            Assert.Equal(rolls + 2, Round.rollCount);
            Assert.Equal(3, Settings.Get().NumberOfAbilities);
            // Both dying in the same step is a draw, and it restores the count to 1 just as a win
            // does.
            players[0].Kill();
            players[1].Kill();
            Host.step();
            Assert.Equal(1, Settings.Get().NumberOfAbilities);
        }

        [Fact]
        public void DisplayListsTheRolledValuesBottomLeftHoldsFiveSecondsAndFadesOverTwo()
        {
            Host.start();
            Rando.display.Value = true;
            Rando.jumpOn.Value = true;
            Fresh.round();
            Host.step();
            GameObject panel = Fresh.overlay("SuperBoplBattleRolls");
            Assert.NotNull(panel);
            // The panel's first child is the text box; an anchorMin of zero pins it to the
            // bottom-left corner.
            RectTransform box = (RectTransform)panel.transform.GetChild(0);
            Assert.Equal(Vector2.zero, box.anchorMin);
            double jump = Round.jumpMultiplier;
            // The expected row is built as the panel builds it: label, the RollColors hex for the
            // value over 0.5 to 1.5 with higher counted as better, then the value to two decimals
            // and an x.
            string line = "Jump height <color=#" + RollColors.hex(jump, 0.5, 1.5, true) + ">" + jump.ToString("0.00") + "x</color>";
            Assert.Contains(panel.GetComponentsInChildren<TextMeshProUGUI>(true), t => t.text == line);
            CanvasGroup group = panel.GetComponent<CanvasGroup>();
            // At 60 steps a second, 295 steps in is just under the 5 s hold, 361 is about 6 s,
            // halfway through the 2 s fade so alpha is near 0.5, and 422 is past 7 s, when the
            // panel is gone.
            Host.step(294);
            Assert.Equal(1f, group.alpha);
            Host.step(66);
            Assert.Equal(0.5f, group.alpha, 2);
            Host.step(61);
            Assert.Null(Fresh.overlay("SuperBoplBattleRolls"));
        }

        [Fact]
        public void DisplayShowsNothingWhenOffOrWhenNothingWasRolled()
        {
            Host.start();
            Rando.jumpOn.Value = true;
            Fresh.round();
            // Two steps give the panel the frame it would need to appear; with display off it must
            // still be absent.
            Host.step(2);
            Assert.Null(Fresh.overlay("SuperBoplBattleRolls"));
            // Now display is on but nothing is randomised, so there are no rows and no panel is
            // made.
            Rando.jumpOn.Value = false;
            Rando.display.Value = true;
            Fresh.round();
            Host.step(2);
            Assert.Null(Fresh.overlay("SuperBoplBattleRolls"));
        }

        /// <summary>
        /// Three players on three teams: the second dies, the third 1.2 s later (the first wins),
        /// then the winner dies too before the score screen.
        /// </summary>
        static void winnerDiesLate()
        {
            Fresh.round(3);
            Host.step();
            players[1].Kill();
            // 72 steps is the 1.2 s between the two deaths, at 60 steps a second.
            Host.step(72);
            players[2].Kill();
            Host.step(2);
            Assert.True(players[0].WonThisRound);
            // Player 0 dies only after already being marked the winner, so the callers' checks are
            // about who else shares the win.
            players[0].Kill();
            Host.step(2);
        }

        [Fact]
        public void FairDrawSharesTheWinWithTeamsEliminatedWithinTheWindow()
        {
            Host.start();
            Features.fairDraw.Value = true;
            winnerDiesLate();
            // Player 2 fell just before the win was settled, inside the window, so shares it;
            // player 1 fell 1.2 s earlier, outside it.
            Assert.True(players[2].WonThisRound);
            Assert.False(players[1].WonThisRound);

            // With fair draw off the same sequence leaves player 2 without the win.
            Features.fairDraw.Value = false;
            winnerDiesLate();
            Assert.False(players[2].WonThisRound);
        }

        [Fact]
        public void ChangesWhileTheRoundIsPausedWaitForTheMatchEnd()
        {
            Host.start();
            Fresh.round();
            Host.step(2);
            // Tab opens the overlay and pauses the round, which is what makes the changes below
            // wait.
            Host.press(Keyboard.current.tabKey);
            Assert.Equal(0f, Time.timeScale);
            Features.jumpTenths.Value = 15;
            Rando.jumpOn.Value = true;
            // Closing resumes play, and the changed entries read their old values again while the
            // round keeps its 1x jump.
            Host.press(Keyboard.current.tabKey);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(PendingSettings.waiting);
            Assert.Equal(10, Features.jumpTenths.Value);
            Assert.False(Rando.jumpOn.Value);
            Assert.Equal(1, Round.jumpMultiplier);

            // At the score screen the held values are applied to the entries and written to the
            // config file.
            GameWorld.ScoreScreen();
            Host.step(2);
            Assert.False(PendingSettings.waiting);
            Assert.Equal(15, Features.jumpTenths.Value);
            Assert.True(Rando.jumpOn.Value);
            string text = File.ReadAllText(Host.configPath);
            Assert.Contains("JumpHeightTenths = 15", text);
            Assert.Contains("JumpHeightOn = true", text);
        }

        [Fact]
        public void AChangeSetBackBeforeClosingLeavesNothingPending()
        {
            Host.start();
            Fresh.round();
            Host.step(2);
            Host.press(Keyboard.current.tabKey);
            Features.jumpTenths.Value = 15;
            // Setting the value back before closing leaves nothing different, so nothing is held.
            Features.jumpTenths.Value = 10;
            Host.press(Keyboard.current.tabKey);
            Assert.False(PendingSettings.waiting);
        }

        [Fact]
        public void MultipliersRollEvenlyInLogSpaceAndLinearlyWhenTheRangeReachesZero()
        {
            Host.start();
            GameSessionHandler handler = Fresh.round();
            // The bounds are in tenths, so 5 to 20 is 0.5x to 2x.
            Rando.jumpOn.Value = true;
            Rando.jumpMin.Value = 5;
            Rando.jumpMax.Value = 20;
            int below = 0;
            for (int i = 0; i < 2000; i++)
            {
                Round.roll(handler);
                double value = Round.jumpMultiplier;
                Assert.InRange(value, 0.5, 2);
                if (value < 1) below++;
            }
            // Halving is as likely as doubling; a linear spread would put a third below 1x.
            Assert.InRange(below, 900, 1100);

            // A minimum of 0 has no logarithm, so the roll spreads linearly over 0 to 1x and the
            // mean of 2000 rolls sits near 0.5. The 900 to 1100 above allows for chance around the
            // even 1000.
            Rando.jumpMin.Value = 0;
            Rando.jumpMax.Value = 10;
            double sum = 0;
            for (int i = 0; i < 2000; i++)
            {
                Round.roll(handler);
                Assert.InRange(Round.jumpMultiplier, 0, 1);
                sum += Round.jumpMultiplier;
            }
            Assert.InRange(sum / 2000, 0.45, 0.55);
        }

        [Fact]
        public void WholeNumberRangesRollEveryWholeNumberBetweenEitherOrderOfBounds()
        {
            Host.start();
            HashSet<double> seen = new HashSet<double>();
            // Bounds are passed high first; 1000 draws over the eight whole numbers -3 to 4 should
            // hit each of them.
            for (int i = 0; i < 1000; i++) seen.Add(Round.roll(4, -3));
            Assert.Equal(Enumerable.Range(-3, 8).Select(v => (double)v), seen.OrderBy(v => v));
            // Bounds that are not whole roll real values; at least one fraction shows they are not
            // rounded.
            double[] real = Enumerable.Range(0, 200).Select(_ => Round.roll(0.5, 2)).ToArray();
            Assert.All(real, v => Assert.InRange(v, 0.5, 2));
            Assert.Contains(real, v => v != System.Math.Floor(v));
        }

        static HashSet<int> uses(GameSessionHandler handler, int min, int max)
        {
            AbilitySettings.holeUsesMin.Value = min;
            AbilitySettings.holeUsesMax.Value = max;
            HashSet<int> seen = new HashSet<int>();
            // Each roll sets holeUses for the round; the set collects every value seen in 300
            // rolls.
            for (int i = 0; i < 300; i++) { Round.roll(handler); seen.Add(Round.holeUses); }
            return seen;
        }

        [Fact]
        public void UnlimitedUsesRollAsOnePastTheHigherOfTheBoundAndFive()
        {
            Host.start();
            GameSessionHandler handler = Fresh.round();
            AbilitySettings.holeUsesRandom.Value = true;
            // A holeUses of 0 stands where unlimited was rolled. For 2 to unlimited the top is one
            // past the higher of 2 and 5, so the roll covers 2 to 6, and 6 reads as unlimited: 0,
            // 2, 3, 4, 5.
            Assert.Equal(new[] { 0, 2, 3, 4, 5 }, uses(handler, 2, Round.unlimited).OrderBy(v => v));
            // For unlimited to 8 the top is one past the higher of 8 and 5, so the roll is 8 or 9,
            // and 9 reads as unlimited: 0 and 8.
            Assert.Equal(new[] { 0, 8 }, uses(handler, Round.unlimited, 8).OrderBy(v => v));
            Assert.Equal(new[] { 0 }, uses(handler, Round.unlimited, Round.unlimited));
            // Bounds given high first still roll the whole range between them.
            Assert.Equal(new[] { 2, 3, 4 }, uses(handler, 4, 2).OrderBy(v => v));
        }

        [Fact]
        public void ChancesOfZeroNeverHitAndOfHundredAlwaysHit()
        {
            Host.start();
            GameSessionHandler handler = Fresh.round();
            Rando.hideOn.Value = true;
            Rando.hideUnique.Value = true;
            Rando.rerollOn.Value = true;
            foreach (double percent in new[] { 0.0, 100.0 })
            {
                Rando.hideChance.Value = percent;
                Rando.rerollChance.Value = percent;
                for (int i = 0; i < 200; i++)
                {
                    Round.roll(handler);
                    Assert.Equal(percent > 0, Round.rerollActive);
                    // At 0% neither reroll nor any of the three slots is ever on over 200 rolls,
                    // and at 100% all of them are on every time, so neither end is off by one.
                    for (int slot = 0; slot < 3; slot++) Assert.Equal(percent > 0, Round.isHidden(slot));
                }
            }
        }

        [Fact]
        public void AnOnlineRoundWithoutSyncRollsNothingAndKeepsTheGamesValues()
        {
            Host.start();
            GameSessionHandler handler = Fresh.round();
            Rando.jumpOn.Value = true;
            Rando.amountOn.Value = true;
            Rando.amountOne.Value = 100;
            Rando.hideOn.Value = true;
            Rando.hideChance.Value = 100;
            Features.jumps.Value = 2;
            SuddenDeath.selected = 45;
            // Marking the game online before the spawn is what makes the roll skip; the settings
            // above would otherwise change every checked value.
            GameLobby.isOnlineGame = true;
            handler.SpawnPlayers();
            Assert.Same(handler, Round.current);
            Assert.Equal(1, Round.jumpMultiplier);
            Assert.Equal(1, Round.jumpCount);
            Assert.Equal(GameLobby.nrOfAbilities, Settings.Get().NumberOfAbilities);
            Assert.False(Round.isHidden(0));
            Assert.Empty(Round.rolledRows());
            // The handler keeps 60 s before sudden death, not the selected 45.
            Assert.Equal(60, (double)handler.TimeBeforeSuddenDeath);
        }

        /// <summary>
        /// Gives the colour at fraction t as the same six-digit RGB string that hex returns, so the
        /// two compare directly.
        /// </summary>
        static string at(float t) => ColorUtility.ToHtmlStringRGB(RollColors.at(t));

        [Fact]
        public void RollColorsRunFromBestToWorstAroundOneOrTheRangesMiddle()
        {
            // With lower counted as better over 0.5 to 2, 0.5 is the best end at 0 and 2 the worst
            // at 1; with higher better and the bounds reversed, 2 is still the best end.
            Assert.Equal(at(0), RollColors.hex(0.5, 0.5, 2, false));
            Assert.Equal(at(1), RollColors.hex(2, 0.5, 2, false));
            Assert.Equal(at(0), RollColors.hex(2, 2, 0.5, true));
            // 1 lies inside 0.5 to 4, so the scale centres on it and 1x sits at the middle.
            Assert.Equal(at(0.5f), RollColors.hex(1, 0.5, 4, true));
            // A range without 1x centres on its geometric middle; equal bounds give the middle.
            Assert.Equal(at(0.5f), RollColors.hex(4, 2, 8, true));
            Assert.Equal(at(0.5f), RollColors.hex(5, 3, 3, true));
            // Zero is floored, so it reads as the worst end of 0 to 1, not as NaN.
            Assert.Equal(at(1), RollColors.hex(0, 0, 1, true));
            Assert.NotEqual(at(0), at(1));
            // Any in-range value gives six upper-case hex digits with no leading sign, which the
            // display wraps in a colour tag.
            Assert.Matches("^[0-9A-F]{6}$", RollColors.hex(1.2, 0.5, 2, true));
        }

        [Fact]
        public void AbilityPropertiesScaleByTheRoundsValueAndLeaveOneUntouched()
        {
            Host.start();
            PropertySetting dash = AbilitySettings.specific[(int)AbilityProperty.DashLength];
            // 15 tenths is 1.5x.
            dash.tenths.Value = 15;
            Fix two = (Fix)2L;
            // Outside a round nothing is scaled.
            Assert.Equal(two, AbilityProperties.scaled(two, AbilityProperty.DashLength));
            Fresh.round();
            // Inside a round, 2 times 1.5 is 3.
            Assert.Equal(3, (double)AbilityProperties.scaled(two, AbilityProperty.DashLength), 6);

            dash.random.Value = true;
            // With both bounds at 20 the roll can only be 2x, so 2 becomes 4.
            dash.min.Value = dash.max.Value = 20;
            Round.roll(Round.current);
            Assert.Equal(4, (double)AbilityProperties.scaled(two, AbilityProperty.DashLength), 6);
            // Unique properties roll again on every ask.
            dash.min.Value = 5;
            AbilitySettings.uniqueProperties.Value = true;
            Round.roll(Round.current);
            // With a 0.5x to 2x range, more than one distinct result in twenty asks shows each ask
            // rolls afresh.
            double[] asks = Enumerable.Range(0, 20).Select(_ => (double)AbilityProperties.scaled(two, AbilityProperty.DashLength)).ToArray();
            Assert.True(asks.Distinct().Count() > 1);
        }
    }
}
