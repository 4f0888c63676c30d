/*
 * Changes two parts of the black hole ability when a round is modded: how many times it can be
 * cast before it stops being castable, and the starting mass of each new hole. The Uses patch runs
 * after each cast and counts casts per ability instance. The Scale patch runs when a hole wakes
 * and shifts its mass by whole steps. The step sizes come from the growth and shrink rays, which
 * look scans for at most three times until a growth ray is found.
 */
using System.Runtime.CompilerServices;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle;

public static class BlackHoles
    {
        private class Casts
        {
            /// <summary>
            /// Casts made so far through one ability instance.
            /// </summary>
            public int count;
        }

        private static readonly ConditionalWeakTable<Ability, Casts> casts =
            new ConditionalWeakTable<Ability, Casts>();

        /// <summary>
        /// These fields stop look from rescanning once a growth ray is found, or after three tries.
        /// The defaults apply until then: a growth inverse of 1 and a shrink inverse of 0, meaning
        /// none.
        /// </summary>
        private static bool found;
        private static int attempts;
        private static Fix growInverse = Fix.One;
        private static Fix shrinkInverse = Fix.Zero;

        private static void look()
        {
            attempts++;
            // Searches every loaded ShootScaleChange, including ones that are not active in the
            // scene.
            foreach (ShootScaleChange ray in Resources.FindObjectsOfTypeAll<ShootScaleChange>())
            {
                if (ray.ScaleChangerPrefab == null || ray.blackHoleGrowthInverse01 == Fix.Zero)
                {
                    continue;
                }
                // A prefab with a positive multiplier marks the growth ray; any other with a
                // non-zero inverse counts as the shrink ray.
                if (ray.ScaleChangerPrefab.multiplier > Fix.Zero)
                {
                    growInverse = ray.blackHoleGrowthInverse01;
                    found = true;
                }
                else
                {
                    shrinkInverse = ray.blackHoleGrowthInverse01;
                }
            }
            if (found || attempts >= 3)
            {
                // Logs once the values are settled, either found or given up on.
                Plugin.log.LogInfo("Black hole ray inverses: grow " + ((float)growInverse).ToString()
                    + ", shrink " + ((float)shrinkInverse).ToString());
            }
        }

        [HarmonyPatch(typeof(BlackHoleClap), "FireCommon")]
        public static class Uses
        {
            [HarmonyPostfix]
            private static void postfix(Ability ___ability)
            {
                if (!Round.modded)
                {
                    return;
                }
                int uses = Round.holeUses;
                // 0 uses means unlimited, so the ability is made castable again after every cast.
                // Any value of 1 or less leaves the game's own handling alone.
                if (uses == Round.unlimited)
                {
                    ___ability.isCastable = true;
                    return;
                }
                if (uses <= 1)
                {
                    return;
                }
                if (!casts.TryGetValue(___ability, out Casts record))
                {
                    record = new Casts();
                    casts.Add(___ability, record);
                }
                record.count++;
                // With 3 uses, the first and second casts re-enable the ability, and the third
                // leaves it spent.
                if (record.count < uses)
                {
                    ___ability.isCastable = true;
                }
            }
        }

        // A hole's starting mass moves by whole steps of the ray's growth: ShootScaleChange keeps
        // its growth inverse, so 1/inverse is one step.
        [HarmonyPatch(typeof(BlackHole), "Awake")]
        public static class Scale
        {
            [HarmonyPostfix]
            private static void postfix(BlackHole __instance, ref Fix ___mass)
            {
                if (!Round.modded)
                {
                    return;
                }
                int scale = Round.holeScale;
                if (scale == 0)
                {
                    return;
                }
                if (!found && attempts < 3)
                {
                    look();
                }
                // Negative scales step with the shrink ray, falling back to the growth step.
                Fix growth = Fix.One / growInverse + __instance.baseGrowth;
                if (growth <= Fix.Zero)
                {
                    growth = Fix.One + __instance.baseGrowth;
                }
                Fix shrink = shrinkInverse == Fix.Zero ? growth : Fix.Abs(Fix.One / shrinkInverse + __instance.baseGrowth);
                if (shrink <= Fix.Zero)
                {
                    shrink = growth;
                }
                // With a starting mass of 10 and a step of 2, scale 3 gives 16. Scale -1 gives
                // -10, and scale -3 gives -10 minus two shrink steps.
                ___mass = scale > 0
                    ? __instance.startingMass + growth * (Fix)scale
                    : -__instance.startingMass - shrink * (Fix)(-scale - 1);
            }
        }
    }
