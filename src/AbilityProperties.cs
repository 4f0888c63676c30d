/*
 * Fixed-point scaling shared by the ability patches. scaled reads the round's multiplier for a
 * property and hands it to times, which converts it to Fix and multiplies, returning the field
 * unchanged when the multiplier is exactly 1.
 */
using BoplFixedMath;
using HarmonyLib;

namespace SuperBoplBattle {
    // helpers shared by the per-ability patches: fixed-point scaling
    public static class AbilityProperties {
        // how much the engine thrust is scaled right now, so the forces shoved around by it match it
        public static double enginePower = 1;

        // a fixed-point ability field times a real number from the shared Round helper
        public static Fix scaled(Fix original, AbilityProperty value) {
            return times(original, Round.property(value));
        }

        // a fixed-point ability field times a real number
        public static Fix times(Fix original, double multiplier) {
            return multiplier == 1 ? original : original * (Fix)multiplier;
        }

        /// <summary>
        /// Up to three untouched Fix values of one ability instance, kept so later multiplications
        /// start from them and never compound.
        /// </summary>
        public class Base {
            public Fix first;
            public Fix second;
            public Fix third;
        }
    }
}
