/*
 * migrate works on a loaded ConfigFile, reaching its OrphanedEntries (values read from disk with
 * no bound entry) through Traverse, and presetItem rewrites one key=value item of a preset string.
 * Both walk the same renamed table and pass values through convert, so an old unlimited use count
 * turns into 0 on either path. migrate removes each old key it finds from the orphans and writes
 * the value into every new key that is already bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using HarmonyLib;

namespace SuperBoplBattle {
    /// <summary>
    /// Moves values saved under pre-1.23 keys to the keys that replaced them. An old black hole
    /// use count of 6 meant unlimited and becomes 0.
    /// </summary>
    public static class OldKeys {
        const string oldUnlimited = "6";

        // key -> every new key that inherits its value
        static readonly string[][] renamed = new string[][] {
            new[] { "Match.BlackHoleUses", "Abilities.BlackHoleUseCount" },
            new[] { "Match.BlackHoleUseCount", "Abilities.BlackHoleUseCount" },
            new[] { "Match.BlackHoleScale", "Abilities.BlackHoleScale" },
            new[] { "Randomizer.BlackHoleUsesOn", "Abilities.BlackHoleUseCountRandom" },
            new[] { "Randomizer.BlackHoleUsesMin", "Abilities.BlackHoleUseCountMin" },
            new[] { "Randomizer.BlackHoleUsesMax", "Abilities.BlackHoleUseCountMax" },
            new[] { "Randomizer.BlackHoleUseCountMin", "Abilities.BlackHoleUseCountMin" },
            new[] { "Randomizer.BlackHoleUseCountMax", "Abilities.BlackHoleUseCountMax" },
            new[] { "Randomizer.BlackHoleScaleOn", "Abilities.BlackHoleScaleRandom" },
            new[] { "Randomizer.BlackHoleScaleMin", "Abilities.BlackHoleScaleMin" },
            new[] { "Randomizer.BlackHoleScaleMax", "Abilities.BlackHoleScaleMax" },
            new[] { "Randomizer.BlackHoleScaleUnique", "Abilities.BlackHoleScaleUnique" },
            new[] { "Randomizer.GustOn", "Abilities.GustPowerRandom" },
            new[] { "Randomizer.DashOn", "Abilities.DashLengthRandom", "Abilities.DashSpeedRandom" },
            new[] { "Randomizer.EngineOn", "Abilities.EnginePowerRandom", "Abilities.EngineLifespanRandom" },
            new[] { "Randomizer.BlinkGunOn", "Abilities.BlinkGunDurationRandom" },
            new[] { "Randomizer.RockOn", "Abilities.RockDurationRandom", "Abilities.RockScaleRandom" },
            new[] { "Randomizer.MeteorOn", "Abilities.MeteorPowerRandom" },
            new[] { "Randomizer.BeamOn", "Abilities.BeamRotationSpeedRandom", "Abilities.BeamDurationRandom" },
            new[] { "Randomizer.UniqueAbilityProperties", "Abilities.UniqueProperties" },
            new[] { "Randomizer.RerollAfterUseOn", "Match.RerollAfterUse" },
        };
        /// <summary>
        /// Only these keys used 6 for unlimited; their renamed UseCount forms keep 6 as it is.
        /// </summary>
        static readonly HashSet<string> oldUses = new HashSet<string> {
            "Match.BlackHoleUses", "Randomizer.BlackHoleUsesMin", "Randomizer.BlackHoleUsesMax",
        };

        static string convert(string key, string value) {
            // Whitespace is trimmed before comparing, so " 6" under Match.BlackHoleUses gives 0,
            // while 6 under Randomizer.BlackHoleUseCountMin passes through unchanged.
            return oldUses.Contains(key) && value.Trim() == oldUnlimited ? 0.ToString() : value;
        }
        static ConfigDefinition definition(string key) {
            // Splits at the first dot, so Abilities.BlackHoleUseCount becomes section Abilities
            // and key BlackHoleUseCount; every key in the table has a dot.
            int dot = key.IndexOf('.');
            return new ConfigDefinition(key.Substring(0, dot), key.Substring(dot + 1));
        }

        public static void migrate(ConfigFile config) {
            Dictionary<ConfigDefinition, string> orphans = Traverse.Create(config).Property("OrphanedEntries").GetValue<Dictionary<ConfigDefinition, string>>();
            // Without an orphans dictionary there is nothing to move.
            if (orphans == null) {
                return;
            }
            foreach (string[] pair in renamed) {
                ConfigDefinition old = definition(pair[0]);
                if (!orphans.TryGetValue(old, out string value)) {
                    continue;
                }
                // The old key is dropped before the writes, and targets that are not bound yet are
                // skipped, so this has to run after the new entries are bound or the value is
                // lost.
                orphans.Remove(old);
                for (int i = 1; i < pair.Length; i++) {
                    ConfigDefinition target = definition(pair[i]);
                    if (config.ContainsKey(target)) {
                        // A value that does not parse for its target is logged and skipped; the
                        // other targets and keys still go through.
                        try {
                            config[target].SetSerializedValue(convert(pair[0], value));
                        } catch (Exception e) {
                            Plugin.log.LogWarning($"Old value {pair[0]} skipped: {e.Message}");
                        }
                    }
                }
            }
        }

        /// <summary>A preset item under an old key, written as the new keys it maps to.</summary>
        public static string presetItem(string key, string value) {
            // The first match wins. Example: Randomizer.DashOn with true gives
            // Abilities.DashLengthRandom=true;Abilities.DashSpeedRandom=true.
            foreach (string[] pair in renamed) {
                if (key == pair[0]) {
                    List<string> items = new List<string>();
                    for (int i = 1; i < pair.Length; i++) {
                        items.Add(pair[i] + "=" + convert(key, value));
                    }
                    return string.Join(";", items.ToArray());
                }
            }
            // Keys not in the table come back unchanged.
            return key + "=" + value;
        }
    }
}
