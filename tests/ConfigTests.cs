/*
 * Config and migration: Plugin.Awake over an old config file moves old keys (OldKeys) to the
 * keys that replaced them, turns an old unlimited 6 into 0, brings saved preset texts up to date
 * (codes and keys, earlier shipped texts back to today's default) and clamps values to their ranges.
 */
using System.IO;
using BepInEx.Configuration;
using HarmonyLib;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void AwakeMovesOldKeysConvertsUnlimitedMigratesPresetsAndClamps()
        {
            string shipped = Traverse.Create(typeof(Presets)).Field("previous").GetValue<string[][]>()[0][1];
            Host.start(string.Join("\n",
                "[Match]", "BlackHoleUses = 6", "BlackHoleScale = 2", "JumpsAmount = 7",
                "[Randomizer]", "DashOn = true", "BlackHoleUsesMax = 6", "BlackHoleUseCountMin = 6",
                "BlackHoleScaleMin = lots", "SuddenDeathMin = -5", "RerollAfterUseOn = true",
                "[Presets]", "Slot1 = " + shipped, "Slot6 = Mine|MRB|Randomizer.DashOn=true;Match.BlackHoleUses=6"));
            Host.step(2);

            // Old unlimited under the old names becomes 0; the renamed UseCount form keeps its 6.
            Assert.Equal(0, AbilitySettings.holeUses.Value);
            Assert.Equal(0, AbilitySettings.holeUsesMax.Value);
            Assert.Equal(6, AbilitySettings.holeUsesMin.Value);
            Assert.Equal(2, AbilitySettings.holeScale.Value);
            // One old switch feeds every key that replaced it.
            Assert.True(AbilitySettings.specific[(int)AbilityProperty.DashLength].random.Value);
            Assert.True(AbilitySettings.specific[(int)AbilityProperty.DashSpeed].random.Value);
            Assert.True(Features.rerollAfterUse.Value);
            // A value its new key cannot take is skipped, the default kept.
            Assert.Equal(-5, AbilitySettings.holeScaleMin.Value);
            // Ranges clamp what the file holds.
            Assert.Equal(3, Features.jumps.Value);
            Assert.Equal(0, Rando.suddenMin.Value);

            // An earlier shipped text is today's default again; a player's own text is migrated.
            Assert.False(Presets.modified(0));
            Assert.Equal("Mine|MA|Abilities.DashLengthRandom=true;Abilities.DashSpeedRandom=true;Abilities.BlackHoleUseCount=0",
                Plugin.config[new ConfigDefinition("Presets", "Slot6")].BoxedValue);

            string text = File.ReadAllText(Host.configPath);
            Assert.DoesNotContain("DashOn", text);
            Assert.DoesNotContain("BlackHoleUses ", text);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, "BlackHoleUseCountMin = "));
            Assert.Contains("BlackHoleUseCount = 0", text);
        }
    }
}
