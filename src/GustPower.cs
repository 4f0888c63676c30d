/*
 * Scales the forces of gust and meteor shockwaves by the round's picks and labels each pick with
 * its owner. A gust's pick is made in Init, but its owner arrives only later through SetPlayerId,
 * so both patches share a Pending record per shockwave. Whichever of the two comes second triggers
 * the label, and flush clears rolled so each roll is shown once.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle {
    // scales the force of a gust's shockwave
    [HarmonyPatch(typeof(Shockwave), "Init")]
    public static class GustPower {
        /// <summary>
        /// owner stays -1 until SetPlayerId reports it; rolled is true from the pick until its
        /// label has been shown.
        /// </summary>
        public sealed class Pending { public double value; public bool rolled; public int owner = -1; }
        public static readonly ConditionalWeakTable<Shockwave, Pending> pending = new ConditionalWeakTable<Shockwave, Pending>();
        // shows the gust's value once both the roll and its owner are known
        public static void flush(Pending item) { if (item.rolled && item.owner >= 0) { item.rolled = false; ValueLabels.show(item.owner, AbilityProperty.GustPower, item.value); } }

        [HarmonyPrefix]
        static void prefix(Shockwave __instance) {
            if (!__instance.isGustAbility) return;
            var value = Round.property(AbilityProperty.GustPower);
            if (Round.labelled(AbilityProperty.GustPower)) { var item = pending.GetOrCreateValue(__instance); item.value = value; item.rolled = true; flush(item); }
            // At exactly 1 the forces are left untouched, but the label above has already been
            // handled.
            if (value == 1) return;
            __instance.platformForce *= (Fix)value;
            __instance.defaultForce *= (Fix)value;
        }
    }

    // records who a gust belongs to and shows its value if it was waiting for that
    [HarmonyPatch(typeof(Shockwave), "SetPlayerId")]
    public static class GustOwner {
        [HarmonyPostfix]
        static void postfix(Shockwave __instance, int id) {
            if (!__instance.isGustAbility) return;
            // GetOrCreateValue lets either patch create the record first, so an owner that arrives
            // after Init shows the label that is still waiting.
            var item = GustPower.pending.GetOrCreateValue(__instance);
            item.owner = id;
            GustPower.flush(item);
        }
    }

    [HarmonyPatch(typeof(Shockwave), "AddObjectToIgnore")]
    public static class MeteorPower {
        [HarmonyPostfix]
        static void postfix(Shockwave __instance) {
            // The owner is read straight from the shockwave here, so the meteor label needs no
            // pending record.
            var value = Round.property(AbilityProperty.MeteorPower);
            if (Round.labelled(AbilityProperty.MeteorPower)) ValueLabels.show(__instance.GetPlayerId(), AbilityProperty.MeteorPower, value);
            if (value == 1) return;
            __instance.platformForce *= (Fix)value;
            __instance.defaultForce *= (Fix)value;
        }
    }
}
