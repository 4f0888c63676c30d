/*
 * Harmony passes a flag from prefix to postfix through __state. The prefix records whether the box
 * was on the ability-choosing step when OnEnterSelect began. With autoRandom on, the postfix
 * selects Random in every slot not marked Skip, then calls UpdatePlayerInit once. indexIn is also
 * used by HideAbilities to find the question-mark sprite.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle {
    // When a player moves on from choosing abilities, sets every ability slot that is not skipped to Random.
    [HarmonyPatch(typeof(CharacterSelectBox), "OnEnterSelect")]
    public static class JoinRandomizer {
        // Where the Random ability sits in a slot's list, found by its component rather than by its position.
        public static int randomIndex(SelectAbility slot) {
            return indexIn(slot.abilityIcons);
        }

        public static int indexIn(NamedSpriteList list) {
            // Returns -1 when no sprite's object carries a RandomAbility.
            return list.sprites.FindIndex(sprite => sprite.associatedGameObject != null && sprite.associatedGameObject.GetComponent<RandomAbility>() != null);
        }

        [HarmonyPrefix]
        private static void prefix(CharacterSelectBox __instance, out bool __state) {
            // The state is read before the original runs, so the postfix acts on the step the
            // press began from.
            __state = __instance.menuState == CharSelectMenu.SelectAbility;
        }

        [HarmonyPostfix]
        private static void postfix(CharacterSelectBox __instance, bool __state) {
            if (!__state || !Features.autoRandom.Value) {
                return;
            }
            List<SelectAbility> slots = new List<SelectAbility>();
            // Only selectables 2 to 4 are treated as ability slots; entries that are not
            // SelectAbility are dropped by the cast.
            for (int slot = 2; slot <= 4; slot++) {
                SelectAbility ability = __instance.selectables[slot] as SelectAbility;
                if (ability != null && !ability.Skip) {
                    slots.Add(ability);
                }
            }
            if (slots.Count == 0) {
                return;
            }
            // Random's index is taken from the first slot's list and used for every slot.
            int pick = randomIndex(slots[0]);
            if (pick < 0) {
                return;
            }
            foreach (SelectAbility slot in slots) {
                slot.Select(pick);
            }
            __instance.UpdatePlayerInit();
        }
    }
}
