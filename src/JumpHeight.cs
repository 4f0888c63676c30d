/*
 * Scales jump strength by the round's jump multiplier for a single Jump call, then restores it.
 * Because of this, the stored strength never builds up across jumps.
 */
using BoplFixedMath;
using HarmonyLib;

namespace SuperBoplBattle {
    [HarmonyPatch(typeof(PlayerPhysics), "Jump")]
    public static class JumpHeight {
        [HarmonyPrefix]
        private static void prefix(PlayerPhysics __instance, out Fix __state) {
            __state = __instance.jumpStrength;
            // Jump height grows with the square of the strength, so the strength is scaled by the square root of the height multiplier.
            double multiplier = Round.jumpMultiplier;
            // At exactly 1 the strength is left untouched, so no rounding is added.
            if (multiplier != 1) {
                __instance.jumpStrength = __state * (Fix) System.Math.Sqrt(multiplier);
            }
        }

        // Restores the strength after the jump, however it ends.
        [HarmonyFinalizer]
        private static void finalizer(PlayerPhysics __instance, Fix __state) {
            __instance.jumpStrength = __state;
        }
    }
}
