/*
 * Makes every ability's reported cooldown follow the match settings. A prefix on each slime's
 * simulation step records each ability's slot index in a weak table. A postfix on the cooldown
 * getter then passes the base value through `scale`, which applies the slot's multiplier or the
 * lobby's tenths and then the ability's own factor. The result is left untouched for unmodded
 * rounds, for non-positive values and for values of 1000 or more.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using BoplFixedMath;

namespace SuperBoplBattle
{
    // A per-slime hook stamps each ability's slot index, and the cooldown accessor scales the
    // ability's cooldown by that slot's multiplier, the lobby-wide factor and the ability's
    // own factor.
    public static class Cooldown
    {
        /// <summary>
        /// The table holds abilities weakly, so an entry disappears once its ability is collected,
        /// and nothing ever has to remove it.
        /// </summary>
        static readonly ConditionalWeakTable<AbilityMonoBehaviour, Slot> slots =
            new ConditionalWeakTable<AbilityMonoBehaviour, Slot>();

        // The slot's or the lobby-wide factor, then the ability's own. A factor of 1 on both
        // leaves the value exactly as it was, so an untouched round is the base game.
        public static Fix scale(AbilityMonoBehaviour ability, Fix value)
        {
            if (!Round.modded) return value;
            // Zero cooldowns and the huge sentinels stay as they are.
            if (value <= Fix.Zero || value >= (Fix)1000L) return value;
            Slot slot;
            // An ability that was never tracked is treated as slot 0.
            double multiplier = Round.cooldownMultiplier(slots.TryGetValue(ability, out slot) ? slot.index : 0);
            // A slot with its own multiplier uses it; otherwise the lobby-wide setting in
            // tenths applies when it differs from 1.
            Fix cooled = value;
            // A negative value means the slot has no multiplier of its own; the lobby setting is
            // stored in tenths, so 15 scales a cooldown by 1.5.
            if (multiplier >= 0) cooled = value * (Fix)multiplier;
            else if (Features.cooldownTenths.Value != 10) cooled = value * (Fix)(Features.cooldownTenths.Value / 10.0);
            // The ability's own factor multiplies last; 1 skips it entirely.
            double own = Round.ownCooldown(ability);
            if (own != 1.0) cooled *= (Fix)own;
            // When nothing changed the result, the original value is returned as it was.
            if (cooled == value) return value;
            // A result at or below zero becomes 0.001, so a scaled cooldown never drops to zero: a
            // base of 2 with a slot multiplier of 0 yields 0.001.
            return cooled <= Fix.Zero ? (Fix)0.001 : cooled;
        }

        // The ability's slot index, remembered per ability.
        class Slot
        {
            public int   index;
        }

        // Stamps each equipped ability's slot index onto it on every simulation step. The
        // ability list is SlimeController's own.
        public static void track(SlimeController slime)
        {
            List<AbilityMonoBehaviour> list = slime.abilities;
            if (list == null) return;
            for (int i = 0; i < list.Count; i++)
            {
                AbilityMonoBehaviour ability = list[i];
                if (ability == null) continue;
                Slot slot;
                if (!slots.TryGetValue(ability, out slot))
                {
                    slot = new Slot();
                    slots.Add(ability, slot);
                }
                // The index is rewritten on every step, so a reordered ability list takes effect
                // on the next step.
                slot.index = i;
            }
        }
    }

    // Records the slot of every ability a slime carries before its simulation step.
    [HarmonyPatch(typeof(SlimeController), "UpdateSim")]
    public static class CooldownSlotPatch
    {
        /// <summary>
        /// Runs before UpdateSim, so slot indexes are current before that step's simulation code
        /// runs.
        /// </summary>
        [HarmonyPrefix]
        static void prefix(SlimeController __instance) { Cooldown.track(__instance); }
    }

    // Scales the cooldown an ability reports.
    [HarmonyPatch(typeof(Ability), "GetCooldown")]
    public static class AbilityCooldownPatch
    {
        [HarmonyPostfix]
        static void postfix(Ability __instance, ref Fix __result)
        {
            __result = Cooldown.scale(__instance, __result);
        }
    }
}
