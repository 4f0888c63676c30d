/*
 * Routes ability input and pickups through AbilitySlots so that abilities sit in individual button
 * slots. Two transpilers rewrite SlimeController: every button query in OldUpdate goes to
 * AbilitySlots.buttonDown with the slime appended, and the button index EnterAbility stores is
 * first passed through AbilitySlots.usedButton. A prefix takes over pickups when fewer than three
 * abilities are held or the slot cap is lower than three. Postfixes on spawning players and clones
 * then arrange each slime's indicators.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace SuperBoplBattle {
    // Ability buttons are read and recorded through the plugin's own slot handling.
    [HarmonyPatch(typeof(SlimeController))]
    public static class SlotInputPatch {
        // Replaces every ability button query with the plugin's own check, which also receives the slime.
        [HarmonyTranspiler]
        [HarmonyPatch("OldUpdate")]
        static IEnumerable<CodeInstruction> update(IEnumerable<CodeInstruction> instructions) {
            MethodInfo down = typeof(Player).GetMethod("AbilityButtonIsDown");
            MethodInfo held = typeof(AbilitySlots).GetMethod("buttonDown");
            List<CodeInstruction> result = new List<CodeInstruction>();
            int replaced = 0;
            foreach (CodeInstruction instruction in instructions) {
                if (!instruction.Calls(down)) {
                    result.Add(instruction);
                    continue;
                }
                // The Player receiver and arguments of the original call stay on the stack.
                // Pushing this (the slime) after them makes buttonDown receive those values plus
                // the slime as its last parameter. The call's labels move to the first new
                // instruction, so branches that targeted the call still land there.
                CodeInstruction replacement = new CodeInstruction(OpCodes.Ldarg_0);
                replacement.labels.AddRange(instruction.labels);
                result.Add(replacement);
                result.Add(new CodeInstruction(OpCodes.Call, held));
                replaced++;
            }
            // Throws at patch time when OldUpdate has no such call, so a missed rewrite is
            // reported instead of leaving the game's input in place.
            if (replaced == 0) throw new InvalidOperationException("SlimeController.OldUpdate: ability button calls not found");
            return result;
        }

        // Stores the pressed button index as mapped by the plugin.
        [HarmonyTranspiler]
        [HarmonyPatch("EnterAbility")]
        static IEnumerable<CodeInstruction> enter(IEnumerable<CodeInstruction> instructions) {
            FieldInfo store = typeof(PlayerInfo).GetField("AbilityButtonUsedIndex012");
            MethodInfo called = typeof(AbilitySlots).GetMethod("usedButton");
            List<CodeInstruction> result = new List<CodeInstruction>(instructions);
            for (int i = 1; i < result.Count; i++) {
                // Matches a store whose value comes straight from argument 1. Only the first such
                // store is rewritten.
                if (!result[i].StoresField(store) || !result[i - 1].IsLdarg(1)) continue;
                // Turns "ldarg.1; stfld" into "ldarg.0; ldarg.1; call usedButton; stfld", so the
                // stored index becomes usedButton(slime, original index). The replaced load's
                // labels stay on the first new instruction.
                CodeInstruction replacement = new CodeInstruction(OpCodes.Ldarg_0);
                replacement.labels.AddRange(result[i - 1].labels);
                result[i - 1] = replacement;
                result.Insert(i, new CodeInstruction(OpCodes.Ldarg_1));
                result.Insert(i + 1, new CodeInstruction(OpCodes.Call, called));
                return result;
            }
            throw new InvalidOperationException("SlimeController.EnterAbility: button index store not found");
        }
    }

    // Below three held abilities or under a lower slot cap, a picked-up ability takes the last usable slot or becomes the first one.
    [HarmonyPatch(typeof(SlimeController), "AddAdditionalAbility")]
    public static class PickupSlotPatch {
        [HarmonyPrefix]
        static bool prefix(SlimeController __instance, AbilityMonoBehaviour ability, UnityEngine.Sprite indicatorSprite, UnityEngine.GameObject abilityPrefab) {
            // Example: two held with a cap of 3 replaces slot 1, and three held with a cap of 2
            // also replaces slot 1. Three held with a cap of 3 leaves the pickup to the game's own
            // method.
            int held = __instance.abilities == null ? 0 : __instance.abilities.Count;
            int cap = AbilitySlots.cap(__instance);
            if (held >= 3 && cap >= 3) return true;
            if (held == 0) create(__instance, indicatorSprite, abilityPrefab);
            else replace(__instance, Math.Min(held, cap) - 1, ability, indicatorSprite, abilityPrefab);
            // Returning false skips the game's method, so only one of the two paths runs.
            return false;
        }

        static BoplFixedMath.Fix[] timers(SlimeController slime) {
            return Traverse.Create(slime).Field<BoplFixedMath.Fix[]>("abilityCooldownTimers").Value;
        }

        static void replace(SlimeController slime, int index, AbilityMonoBehaviour ability, UnityEngine.Sprite sprite, UnityEngine.GameObject prefab) {
            slime.abilities[index] = ability;
            // For slimes flagged isAbilitylessClone, the player's CurrentAbilities is left alone.
            // Otherwise the prefab is stored at the same index when the list is long enough.
            if (!slime.isAbilitylessClone) {
                List<UnityEngine.GameObject> current = PlayerHandler.Get().GetPlayer(slime.playerNumber).CurrentAbilities;
                if (current != null && index < current.Count) current[index] = prefab;
            }
            slime.AbilityReadyIndicators[index].SetSprite(sprite, true);
            slime.AbilityReadyIndicators[index].ResetAnimation();
            timers(slime)[index] = (BoplFixedMath.Fix)100000L;
            AudioManager.Get().Play("abilityPickup");
        }

        // A slime without abilities gets one, with a single ready indicator built from the revive effect's template.
        static void create(SlimeController slime, UnityEngine.Sprite sprite, UnityEngine.GameObject prefab) {
            // The instance is kept inactive and only supplies the component for the new one-entry
            // abilities list.
            UnityEngine.GameObject instance = FixTransform.InstantiateFixed(prefab, Vec2.zero);
            instance.SetActive(false);
            slime.abilities = new List<AbilityMonoBehaviour> { instance.GetComponent<AbilityMonoBehaviour>() };
            ReviveEffect effect = slime.GetPlayerCollision().reviveEffectPrefab;
            Player player = PlayerHandler.Get().GetPlayer(slime.playerNumber);
            // Copies indicator index 2 of the revive effect as a template, tints it with the fill
            // colour of the player's team and makes it follow the slime.
            AbilityReadyIndicator indicator = UnityEngine.Object.Instantiate(effect.AbilityReadyIndicators[2]).GetComponent<AbilityReadyIndicator>();
            indicator.SetSprite(sprite, true);
            indicator.Init();
            indicator.SetColor(effect.teamColors.teamColors[player.Team].fill);
            indicator.GetComponent<FollowTransform>().Leader = slime.transform;
            indicator.gameObject.SetActive(true);
            indicator.InstantlySyncTransform();
            // The existing timer array is reused and only slot 0 is set. The indicator array is
            // replaced by one holding just the new indicator.
            timers(slime)[0] = (BoplFixedMath.Fix)100L;
            slime.AbilityReadyIndicators = new AbilityReadyIndicator[] { indicator };
            AudioManager.Get().Play("abilityPickup");
        }
    }

    // Round start: ability indicators sit at their stored button slots.
    [HarmonyPatch(typeof(GameSessionHandler), "SpawnPlayers")]
    public static class SpawnPlayersSlotPatch {
        [HarmonyPostfix]
        static void postfix(SlimeController[] ___slimeControllers) {
            // Runs after the game has spawned its slimes, so each one it created is arranged.
            foreach (SlimeController slime in ___slimeControllers) AbilitySlots.arrange(slime);
        }
    }

    // Spawned clones get their slots arranged as well.
    [HarmonyPatch(typeof(PlayerCollision), "SpawnClone")]
    public static class SpawnCloneSlotPatch {
        [HarmonyPostfix]
        static void postfix(SlimeController __result) {
            // __result is the clone that SpawnClone just created.
            AbilitySlots.arrange(__result);
        }
    }
}
