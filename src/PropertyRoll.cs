/*
 * Applies two rolled ability multipliers by briefly changing game values around the game's own
 * methods. For the magnet gun, a prefix scales the gun's maximum pull duration for one UpdateSim
 * step while it is holding, and a finalizer puts the saved value back. For the spike, one patch
 * records the caster's player id while CastSpike runs, and a second patch reads that id when
 * SpikeAttack.Initialize runs inside that call and scales the spike's size.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle {
    // The magnet gun's hold duration follows its rolled multiplier while the gun is holding.
    [HarmonyPatch(typeof(MagnetGun), "UpdateSim")]
    public static class MagnetHoldRun {
        // State 3 is holding.
        const int holding = 3;
        /// <summary>
        /// The field is read through reflection, so its boxed enum value is converted to an int
        /// before it is compared with holding.
        /// </summary>
        static readonly System.Reflection.FieldInfo state = AccessTools.Field(typeof(MagnetGun), "state");

        // Scales the hold duration for this step while holding; the finalizer restores it.
        [HarmonyPrefix]
        static void prefix(MagnetGun __instance, ref BoplFixedMath.Fix ___maxPullDuration, out BoplFixedMath.Fix __state) {
            // The value is saved before any early return, so the finalizer always has the unscaled
            // duration to restore.
            __state = ___maxPullDuration;
            MagnetHold.Rolled rolled;
            // Nothing changes when this gun has no roll entry, when its multiplier is exactly 1,
            // or when it is not holding.
            if (!MagnetHold.rolls.TryGetValue(__instance, out rolled) || rolled.value == 1d || Convert.ToInt32(state.GetValue(__instance)) != holding) return;
            ___maxPullDuration = AbilityProperties.times(___maxPullDuration, rolled.value);
        }

        /// <summary>
        /// Finalizers run even if UpdateSim throws, so the scaled duration does not carry into the
        /// next step.
        /// </summary>
        [HarmonyFinalizer]
        static void finalizer(ref BoplFixedMath.Fix ___maxPullDuration, BoplFixedMath.Fix __state) {
            ___maxPullDuration = __state;
        }
    }

    // The spike handler receives no caster, so its owner is sent in a static field.
    [HarmonyPatch(typeof(Spike), "CastSpike")]
    public static class SpikeCast {
        /// <summary>
        /// -1 means no CastSpike call is in progress.
        /// </summary>
        public static int owner = -1;

        [HarmonyPrefix]
        static void prefix(Ability ___ability) {
            owner = ___ability.GetPlayerInfo().playerId;
        }

        [HarmonyFinalizer]
        static void finalizer() {
            owner = -1;
        }
    }

    // The spawned spike shrinks or grows by the rolled multiplier.
    [HarmonyPatch(typeof(SpikeAttack), "Initialize")]
    public static class SpikeSize {
        [HarmonyPrefix]
        static void prefix(ref BoplFixedMath.Fix scale) {
            // Spikes created outside CastSpike see owner -1 and keep their scale.
            if (SpikeCast.owner < 0) return;
            double mult = Round.property(AbilityProperty.SpikeSize);
            // The label is attributed to the caster recorded by SpikeCast.
            if (Round.labelled(AbilityProperty.SpikeSize)) ValueLabels.show(SpikeCast.owner, AbilityProperty.SpikeSize, mult);
            scale = AbilityProperties.times(scale, mult);
        }
    }
}
