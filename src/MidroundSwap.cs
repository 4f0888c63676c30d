/*
 * blocked combines the preventSwap option, a modded round and not being a replay. All three
 * patches read it each time, so a change takes effect on the next call.
 */
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle {
    // Stops the ability-swap menu being opened during a modded round, and hides its arrow. Replays are left as they are.
    public static class MidroundSwap {
        public static bool blocked {
            get { return Features.preventSwap.Value && Round.modded && !GameLobby.isPlayingAReplay; }
        }

        // The key that opens the menu is refused while blocked. A menu already open is left to the game to close.
        [HarmonyPatch(typeof(AbilitySelectController), "openCloseMenu")]
        public static class Open {
            [HarmonyPrefix]
            private static bool prefix(bool ___isOpen) {
                // Harmony's ___isOpen reads the controller's private field, and a false return
                // skips the original openCloseMenu.
                return ___isOpen || !blocked;
            }
        }

        // The arrow is kept hidden while blocked when a slime's menu is set up.
        [HarmonyPatch(typeof(AbilitySelectController), "SetPlayer")]
        public static class Set {
            [HarmonyPostfix]
            private static void postfix(RectTransform ___arrow) {
                // This runs after the original, so anything the original did to the arrow is
                // overridden.
                if (blocked) {
                    ___arrow.gameObject.SetActive(false);
                }
            }
        }

        // The same for a freshly initialised controller.
        [HarmonyPatch(typeof(AbilitySelectController), "Init")]
        public static class Init {
            [HarmonyPostfix]
            private static void postfix(RectTransform ___arrow) {
                if (blocked) {
                    ___arrow.gameObject.SetActive(false);
                }
            }
        }
    }
}
