/*
 * Takes over the options button's click so that it opens the mod's own settings menu, when the
 * feature is on and the target menu has selectors.
 */
using HarmonyLib;

namespace SuperBoplBattle
{
	[HarmonyPatch(typeof(OptionsButton), nameof(OptionsButton.Click))]
	public static class SettingsButtonPatch
	{
		[HarmonyPrefix] static bool prefix(OptionsButton __instance)
		{
			if (!Features.overwriteSettings.Value || __instance.reverse || __instance.optionsMenu == null || !hasSelectors(__instance.optionsMenu)) return true;
			if (__instance.InputActive && __instance.isActiveAndEnabled) SettingsMenu.show();
			// Returning false skips the original click, even when input is inactive and no menu is
			// shown.
			return false;
		}

		static bool hasSelectors(MainMenu menu) =>
			menu.ConfiguredMenuItems.Exists(item => item != null && item.GetComponentInChildren<SettingSelector>(true) != null);
	}
}
