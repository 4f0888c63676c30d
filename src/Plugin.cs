/*
 * Entry point that runs when the plugin loads. It stores the logger and config for other code,
 * sets up each settings module, migrates old keys, applies every Harmony patch in the assembly and
 * creates a hidden, persistent object hosting the settings and pause menus.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;


namespace SuperBoplBattle
{

    [BepInPlugin(guid, pluginName, version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string guid = "com.veldarel.superboplbattle";
        public const string pluginName = "SuperBoplBattle";
        public static ManualLogSource log;
        public static BepInEx.Configuration.ConfigFile config;
        public const string version = "1.23.4";

        private void Awake()
        {
            log = Logger;
            config = Config;
            // Persist is set up before modules such as PlayerMemory that save through
            // `Persist.saveConfig`.
            Persist.init(Config);
            OnlineSync.init(Config);
            BannedAbilities.init(Config);
            Features.init(Config);
            Rando.init(Config);
            AbilitySettings.init(Config);
            SuddenDeath.init(Config);
            OldKeys.migrate(Config);
            Presets.init(Config);
            PlayerMemory.init(Config);
            // Patching comes after all init calls, so patches such as PlayerMemory's run with
            // their config already bound.
            new Harmony(guid).PatchAll();
            var controller = new GameObject("SuperBoplBattleMenu");
            controller.hideFlags = HideFlags.HideAndDontSave;
            // Keeps the menu host alive across scene loads, and its hide flags keep it out of the
            // hierarchy and out of saved scenes.
            DontDestroyOnLoad(controller);
            controller.AddComponent<SettingsMenu>();
            controller.AddComponent<PauseMenu>();
        }
    }
}
