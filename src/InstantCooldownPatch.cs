/*
 * Postfix on InstantAbility.GetCooldown that replaces each returned cooldown with Cooldown.scale's
 * result for that ability.
 */
namespace SuperBoplBattle;

using HarmonyLib;
using BoplFixedMath;

[HarmonyPatch(typeof(InstantAbility), "GetCooldown")]
public static class InstantCooldownPatch {
    [HarmonyPostfix]
    static void postfix(InstantAbility __instance, ref Fix __result)
    {
        __result = Cooldown.scale(__instance, __result);
    }
}
