/*
 * Lets force pushes move black holes and teleport markers. Awake postfixes add each instance to a
 * static list; push walks that list, drops destroyed entries, and gives each object within reach
 * an impulse away from the centre that shrinks with distance and is divided by a per-type weight.
 * waved is a hook for a caller: while waving is set and black holes are pushable, it adds a
 * tripled force to a velocity and tells the caller to skip its own handling.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle
{
    /// <summary>
    /// Registers black holes and teleport markers as they wake, so <see cref="Pushable"/> can push
    /// them.
    /// </summary>
    [HarmonyPatch(typeof(BlackHole), "Awake")]
    public static class PushableHole
    {
        [HarmonyPostfix]
        static void postfix(BlackHole __instance)
        {
            Pushable.track(__instance);
        }
    }

    [HarmonyPatch(typeof(TeleportIndicator), "Awake")]
    public static class PushableTeleport
    {
        [HarmonyPostfix]
        static void postfix(TeleportIndicator __instance)
        {
            Pushable.track(__instance);
        }
    }

    public static class Pushable
    {
        /// <summary>
        /// Divisors on the push; a marker's is twice a hole's, so at equal mass a hole gets twice
        /// the push.
        /// </summary>
        const double holeWeight = 1.5;
        const double markerWeight = 3.0;
        const long playerInverseMass = 35;
        const long holeBoost = 3;

        /// <summary>
        /// Entries stay until push runs; destroyed Unity objects compare equal to null there and
        /// are removed.
        /// </summary>
        static readonly List<MonoBehaviour> tracked = new List<MonoBehaviour>();

        /// <summary>
        /// While set, <see cref="waved"/> adds the boosted push instead of letting the caller run.
        /// </summary>
        public static bool waving;

        public static void track(MonoBehaviour item)
        {
            // Destroyed items are dropped here too, since push may not run for many rounds.
            tracked.RemoveAll(delegate (MonoBehaviour old) { return old == null; });
            tracked.Add(item);
        }

        static string nameOf(MonoBehaviour item)
        {
            // Maps an item to the ability name AbilitySettings.pushable checks; any other type
            // falls back to Revival.
            if (item is BlackHole)
            {
                return "Black hole";
            }
            if (item is TeleportIndicator)
            {
                return "Teleport";
            }
            return "Revival";
        }

        /// <summary>
        /// Pushes every tracked black hole and marker within reach away from the centre, when its
        /// ability is set to be pushable. Black holes go by their mass and are skipped on per-frame
        /// pushes; other markers go through their circle's inverse mass.
        /// </summary>
        public static void push(Vec2 center, BoplFixedMath.Fix reach, BoplFixedMath.Fix strength,
            BoplFixedMath.Fix scale, bool everyFrame)
        {
            if (!Round.modded)
            {
                return;
            }

            tracked.RemoveAll(delegate (MonoBehaviour item) { return item == null; });

            // A one-off push is seven times an every-frame push: with scale 1 and strength 1 the
            // baseline is 7 * 2 / 2 * 35 = 245, against 35 per frame.
            BoplFixedMath.Fix baseline = (everyFrame ? BoplFixedMath.Fix.One : (BoplFixedMath.Fix)7L)
                * (scale + BoplFixedMath.Fix.One) / (BoplFixedMath.Fix)2 * strength * (BoplFixedMath.Fix)playerInverseMass;

            foreach (MonoBehaviour item in tracked)
            {
                // Inactive objects and abilities not set to pushable are skipped.
                if (!item.isActiveAndEnabled || !AbilitySettings.pushable(nameOf(item)))
                {
                    continue;
                }

                FixTransform body = item.GetComponent<FixTransform>();
                if (body == null || body.IsDestroyed)
                {
                    continue;
                }

                DPhysicsCircle circle = item.GetComponent<DPhysicsCircle>();
                BlackHole hole = item as BlackHole;
                if (hole == null && circle == null)
                {
                    continue;
                }
                // Black holes are pushed only by one-off pushes, never per frame.
                if (hole != null && everyFrame)
                {
                    continue;
                }
                // A circle's radius extends the reach, so an object whose edge is inside it still
                // counts.
                BoplFixedMath.Fix range = reach + (circle != null ? circle.radius : BoplFixedMath.Fix.Zero);
                Vec2 target = body.position;
                Vec2 difference = target - center;
                // Compares squares, so no square root is taken.
                if (Vec2.SqrMagnitude(difference) > range * range)
                {
                    continue;
                }

                // The push falls with squared distance over 10, floored at 3: at distance 2 it is
                // 245 / 3, at distance 10 it is 245 / 10, then divided by the weight.
                BoplFixedMath.Fix magnitude = baseline
                    / BoplFixedMath.Fix.Max(Vec2.SqrMagnitude(difference) / (BoplFixedMath.Fix)10, (BoplFixedMath.Fix)3L)
                    / (BoplFixedMath.Fix)(hole != null ? holeWeight : markerWeight);
                Vec2 impulse = Vec2.NormalizedSafe(difference) * magnitude;

                if (hole != null)
                {
                    BoplFixedMath.Fix mass = hole.GetMass();

                    // A massless hole is not pushed.
                    if (mass != BoplFixedMath.Fix.Zero)
                    {
                        // Scaled by the mass, so a heavier hole receives proportionally more
                        // force.
                        hole.AddForce(impulse * mass);
                    }
                }
                else
                {
                    BoplFixedMath.Fix inverse = circle.inverseMass;
                    if (inverse > BoplFixedMath.Fix.Zero)
                    {
                        // Dividing by the inverse mass is the same as multiplying by the mass; a
                        // zero or negative inverse mass is skipped.
                        circle.AddForceAtPosition(impulse / inverse, target, ForceMode2D.Force);
                    }
                }
            }
        }

        /// <summary>
        /// While <see cref="waving"/> is set and black holes are pushable, adds the boosted force to
        /// the velocity and returns false so the caller skips its own handling; otherwise true.
        /// </summary>
        public static bool waved(ref Vec2 velocity, Vec2 force)
        {
            if (!waving || !Round.modded || !AbilitySettings.pushable("Black hole"))
            {
                // True tells the caller to run its own handling as normal.
                return true;
            }

            // The force is tripled by holeBoost; false then tells the caller to skip its own
            // handling.
            velocity += force * (BoplFixedMath.Fix)holeBoost;
            return false;
        }
    }
}
