/*
 * The stand-in host for the tests. start clears the world, loads the game's main menu and then the
 * plug-in as BepInEx does, a GameObject with Plugin added, so Plugin.Awake binds the config,
 * applies every Harmony patch and makes the menu host. Patches from an earlier start are removed
 * first, since Harmony patches are process-wide.
 */
using System.IO;
using System.Linq;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using Xunit;

namespace SuperBoplBattle.Tests
{
    static class Host
    {
        static readonly string folder = Path.Combine(Path.GetTempPath(), "superboplbattle-tests-" + System.Environment.ProcessId);
        public static string configPath => Path.Combine(folder, "BepInEx", "config", Plugin.guid + ".cfg");

        /// <summary>
        /// config is the text of the config file found at start, none when null.
        /// </summary>
        public static void start(string config = null)
        {
            Engine.Reset();
            new Harmony(Plugin.guid).UnpatchAll(Plugin.guid);
            // Lists the modules fill at init, and the sync and Steam state of an earlier start.
            Rando.all.Clear();
            AbilitySettings.all.Clear();
            AbilitySettings.settings.Clear();
            Traverse.Create(typeof(AbilitySettings)).Field("infos").Method("Clear").GetValue();
            Traverse sync = Traverse.Create(typeof(OnlineSync));
            sync.Field("lastPoll").SetValue(-1f);
            sync.Field("lobbyId").SetValue(0UL);
            foreach (string name in new[] { "published", "applied", "own" }) { sync.Field(name).SetValue(null); }
            foreach (string name in new[] { "shared", "failed", "pending" }) { sync.Field(name).SetValue(false); }
            Steamworks.SteamClient.IsValid = false;
            Steamworks.SteamClient.SteamId = 0;
            PendingSettings.waiting = false;
            BannedAbilities.known = null;
            // The panel's state is static, as the menu host lives for the whole game.
            Traverse menu = Traverse.Create(typeof(SettingsMenu));
            menu.Field("open").SetValue(false);
            menu.Field("closedFrame").SetValue(-1);
            Traverse.Create(typeof(PauseMenu)).Property("open").SetValue(false);
            Traverse.Create(typeof(PauseMenu)).Field("closedFrame").SetValue(-1);
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            Directory.SetCurrentDirectory(folder);
            File.Delete(configPath);
            if (config != null) { File.WriteAllText(configPath, config); }
            GameWorld.MainMenu();
            new GameObject("BepInEx").AddComponent<Plugin>();
        }

        /// <summary>
        /// Runs frames and fails on any exception the stand-in caught in them.
        /// </summary>
        public static void step(int frames = 1)
        {
            Engine.Step(frames);
            Assert.Empty(Engine.Exceptions);
        }

        public static SlimeController slime(int id) => Object.FindObjectsOfType<SlimeController>().Single(s => s.GetPlayerId() == id);

        /// <summary>
        /// A copy of the named ability's prefab at x, as the game makes one.
        /// </summary>
        public static T spawn<T>(string ability, long x = 0) where T : Component
        {
            GameObject prefab = SteamManager.instance.abilityIcons.sprites.First(s => s.name == ability).associatedGameObject;
            return FixTransform.InstantiateFixed(prefab, new Vec2((Fix)x, Fix.Zero)).GetComponent<T>();
        }

        /// <summary>
        /// The slime picks the named ability up, as from a bubble.
        /// </summary>
        public static T pickUp<T>(SlimeController slime, string name) where T : Component
        {
            NamedSprite entry = SteamManager.instance.abilityIcons.sprites.First(s => s.name == name);
            GameObject copy = FixTransform.InstantiateFixed(entry.associatedGameObject, Vec2.zero);
            copy.SetActive(false);
            slime.AddAdditionalAbility(copy.GetComponent<AbilityMonoBehaviour>(), entry.sprite, entry.associatedGameObject);
            return copy.GetComponent<T>();
        }

        /// <summary>
        /// Holds a key or button for one frame.
        /// </summary>
        public static void press(ButtonControl button)
        {
            button.Press();
            step();
            button.Release();
            step();
        }
    }
}
