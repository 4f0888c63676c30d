/*
 * The plug-in's start: Plugin.Awake as the host runs it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class StartTests
    {
        [Fact]
        public void AwakeWritesEverySectionPatchesAndMakesTheMenuHost()
        {
            Host.start();
            Host.step(2);
            string text = File.ReadAllText(Host.configPath);
            foreach (string section in new[] { "Features", "Match", "Randomizer", "Abilities", "Presets", "PlayerMemory" })
                Assert.Contains("[" + section + "]", text);
            Assert.Contains("## ", text);
            // Gathers the owner IDs of every patch Harmony has applied in the process, without
            // duplicates, so the next line passes only if at least one patch was applied under the
            // plug-in's guid.
            var patched = Harmony.GetAllPatchedMethods().SelectMany(m => Harmony.GetPatchInfo(m).Owners).Distinct();
            Assert.Contains(Plugin.guid, patched);
            // A type counts once if the attribute sits on the type itself or on any of its static
            // methods.
            int classes = typeof(Plugin).Assembly.GetTypes().Count(t => t.GetCustomAttributes<HarmonyPatch>().Any() || t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Any(m => m.GetCustomAttributes<HarmonyPatch>().Any()));
            Assert.True(classes > 80);
            // FindObjectsOfTypeAll includes inactive objects, and Single fails unless exactly one
            // SettingsMenu exists.
            GameObject host = Resources.FindObjectsOfTypeAll<SettingsMenu>().Single().gameObject;
            Assert.Equal("SuperBoplBattleMenu", host.name);
            Assert.NotNull(host.GetComponent<PauseMenu>());
        }
    }
}
