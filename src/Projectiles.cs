/*
 * Scales player-fired projectiles by Round.projectileScale and Round.projectileSpeed through
 * Harmony patches on the game's methods. Each collider's Initialize prefix calls
 * Projectiles.apply, which resizes the shape, records a grenade's size ratio, and scales missile
 * forces and starting velocity; fireball velocity and boulder throw strengths have their own
 * patches. A grenade's speed is applied at its impulse instead: the throw patches hold launching
 * set around Fire and ExitAbility, and the AddForce prefix multiplies impulses by speed times size
 * ratio. Duplicator output is recognised through the duplicating flag during the call and a mark
 * afterwards, so apply leaves it alone. A separate postfix moves an enlarged rocket's spawn
 * outward.
 */
using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle
{
    /// <summary>
    /// Multiplies projectile size and flight speed.
    ///
    /// Shapes are scaled as their colliders initialise, so a bigger shot both looks and hits bigger.
    /// Speed goes through the starting velocity, a missile's forces, the fireball's velocity, the
    /// boulder throw in <see cref="BoulderThrowPatch"/> and the grenade's launch force. Orbs and
    /// duplicates are left alone.
    /// </summary>
    public static class Projectiles
    {
        /// <summary>
        /// Set while a grenade is being thrown, so only its launch force is scaled.
        /// </summary>
        public static bool launching;

        /// <summary>
        /// Set while the duplicator makes a copy.
        /// </summary>
        public static bool duplicating;

        /// <summary>
        /// How much each grenade was resized, so its launch force grows with it.
        /// </summary>
        static readonly ConditionalWeakTable<GameObject, Ratio> ratios = new ConditionalWeakTable<GameObject, Ratio>();

        /// <summary>
        /// Duplicates already seen. Entries die with their shot.
        /// </summary>
        static readonly ConditionalWeakTable<GameObject, Mark> copies = new ConditionalWeakTable<GameObject, Mark>();

        /// <summary>
        /// A class because ConditionalWeakTable only holds reference values.
        /// </summary>
        class Ratio
        {
            public BoplFixedMath.Fix value;
        }

        /// <summary>
        /// Empty on purpose; only its presence in the table matters.
        /// </summary>
        class Mark
        {
        }

        /// <summary>
        /// True for a projectile a player fires; orbs are left alone.
        /// </summary>
        static bool shot(GameObject item)
        {
            // Checked first, so an orb is excluded even if it also carries one of the components
            // below.
            if (item.GetComponent<Orb>() != null)
            {
                return false;
            }

            return item.GetComponent<Projectile>() != null
                || item.GetComponent<Missile>() != null
                || item.GetComponent<Grenade>() != null
                || item.GetComponent<Mine>() != null;
        }

        /// <summary>
        /// Records a duplicate so it keeps the size and speed its source already has instead of
        /// being scaled a second time.
        /// </summary>
        public static void markCopy(GameObject item)
        {
            if (item == null)
            {
                return;
            }

            // ConditionalWeakTable.Add throws on an existing key, so the old entry is removed
            // first and marking twice is allowed.
            copies.Remove(item);
            copies.Add(item, new Mark());
        }

        /// <summary>
        /// True while a duplicate is being made, and for a marked duplicate or anything under one.
        /// </summary>
        static bool isCopy(GameObject item)
        {
            // While the duplicator runs, everything that initialises counts as a copy, including
            // parts set up before the result is marked.
            if (duplicating)
            {
                return true;
            }

            if (copies.TryGetValue(item, out _))
            {
                return true;
            }

            // Also covers child colliders of a marked copy, by checking the root of their
            // hierarchy.
            GameObject root = item.transform.root.gameObject;
            return root != item && copies.TryGetValue(root, out _);
        }

        /// <summary>
        /// The factor a grenade's launch force is scaled by: the speed setting times its size ratio.
        /// </summary>
        public static BoplFixedMath.Fix launchFactor(GameObject item)
        {
            // For example, speed 2 and a grenade sized by 1.5 give a factor of 3; without a stored
            // ratio the speed alone is used.
            BoplFixedMath.Fix factor = (BoplFixedMath.Fix)Round.projectileSpeed;
            if (ratios.TryGetValue(item, out Ratio ratio))
            {
                factor *= ratio.value;
            }
            return factor;
        }

        public static void apply(MonoBehaviour collider, IPhysicsCollider shape)
        {
            double scale = Round.projectileScale;
            double speed = Round.projectileSpeed;
            // The exact defaults of 1 leave the projectile untouched and skip every check below.
            if (scale == 1f && speed == 1f)
            {
                return;
            }

            GameObject item = collider.gameObject;
            if (!shot(item))
            {
                return;
            }

            // A duplicate fires its source's projectile again at a size and speed already chosen.
            // Sizing it too would compound the two.
            if (isCopy(item))
            {
                return;
            }

            if (scale != 1f)
            {
                BoplFixedMath.Fix original = shape.Scale;
                // For example, an original scale of 1 at setting 1.5 becomes 1.5, and that 1.5 is
                // stored as the grenade's ratio.
                shape.Scale = original * (BoplFixedMath.Fix)scale;
                // A zero original is skipped, which keeps the ratio from dividing by zero; such a
                // grenade then launches at speed alone.
                if (original != BoplFixedMath.Fix.Zero && item.GetComponent<Grenade>() != null)
                {
                    // Replaces any ratio left from an earlier Initialize of the same object.
                    ratios.Remove(item);
                    ratios.Add(item, new Ratio { value = shape.Scale / original });
                }
            }

            // With only the size changed, nothing below runs.
            if (speed == 1f)
            {
                return;
            }

            Missile missile = item.GetComponent<Missile>();
            if (missile != null)
            {
                // All three are scaled together, so a faster missile also accelerates and wobbles
                // in step.
                missile.minimumForwardsSpeed = missile.minimumForwardsSpeed * (BoplFixedMath.Fix)speed;
                missile.accel = missile.accel * (BoplFixedMath.Fix)speed;
                missile.instabilityAccel = missile.instabilityAccel * (BoplFixedMath.Fix)speed;
            }

            BoplBody body = item.GetComponent<BoplBody>();
            if (body != null)
            {
                // Applies to any scaled shot with a body, missiles included.
                body.StartVelocity = body.StartVelocity * (BoplFixedMath.Fix)speed;
            }

            // A grenade's speed comes from the throw's force, which goes through the launch
            // handlers instead of being written once here.
        }
    }

    /// <summary>
    /// A prefix, so the shape is resized before Initialize sets up the collider from it; the box
    /// and rounded-rect patches below do the same.
    /// </summary>
    [HarmonyPatch(typeof(DPhysicsCircle), nameof(DPhysicsCircle.Initialize))]
    public static class CircleProjectilePatch
    {
        [HarmonyPrefix]
        static void prefix(DPhysicsCircle __instance)
        {
            Projectiles.apply(__instance, __instance);
        }
    }

    [HarmonyPatch(typeof(DPhysicsBox), nameof(DPhysicsBox.Initialize))]
    public static class BoxProjectilePatch
    {
        [HarmonyPrefix]
        static void prefix(DPhysicsBox __instance)
        {
            Projectiles.apply(__instance, __instance);
        }
    }

    [HarmonyPatch(typeof(DPhysicsRoundedRect), nameof(DPhysicsRoundedRect.Initialize))]
    public static class RectProjectilePatch
    {
        [HarmonyPrefix]
        static void prefix(DPhysicsRoundedRect __instance)
        {
            Projectiles.apply(__instance, __instance);
        }
    }

    /// <summary>
    /// Marks what the duplicator makes, so the copy keeps its source's scale and speed.
    /// </summary>
    [HarmonyPatch(typeof(ShootDuplicator), nameof(ShootDuplicator.DuplicateObject))]
    public static class DuplicatePatch
    {
        [HarmonyPrefix]
        static void prefix()
        {
            // Set for the whole call, so every collider initialised inside it counts as a copy.
            Projectiles.duplicating = true;
        }

        [HarmonyPostfix]
        static void postfix(GameObject __result)
        {
            // Marks the result afterwards so later initialisation of it is also skipped; a postfix
            // does not run if the call throws.
            Projectiles.markCopy(__result);
        }

        [HarmonyFinalizer]
        static void finalizer()
        {
            // A finalizer runs even when the call throws, so the flag cannot stay set.
            Projectiles.duplicating = false;
        }
    }

    [HarmonyPatch(typeof(Fireball), nameof(Fireball.Initialize))]
    public static class FireballSpeedPatch
    {
        /// <summary>
        /// Scales the fireball's starting velocity.
        /// </summary>
        [HarmonyPostfix]
        static void postfix(ref Vec2 ___velocity)
        {
            double speed = Round.projectileSpeed;
            if (speed == 1f)
            {
                return;
            }
            // A postfix, since Initialize sets the velocity this scales.
            ___velocity = ___velocity * (BoplFixedMath.Fix)speed;
        }
    }

    /// <summary>
    /// Scales the boulder throw's strengths for the duration of <see cref="MachoThrow2"/>'s Fire,
    /// then puts them back.
    /// </summary>
    [HarmonyPatch(typeof(MachoThrow2), nameof(MachoThrow2.Fire))]
    public static class BoulderThrowPatch
    {
        [HarmonyPrefix]
        static void prefix(ref BoplFixedMath.Fix ___throwSpeed, ref BoplFixedMath.Fix ___quickThrowStr,
            ref BoplFixedMath.Fix ___quickThrowChargeScaling, out BoplFixedMath.Fix[] __state)
        {
            double speed = Round.projectileSpeed;
            if (speed == 1f)
            {
                __state = null;
                return;
            }

            // Every figure that scales this speed, whatever stat stands behind it.
            __state = new[] { ___throwSpeed, ___quickThrowStr, ___quickThrowChargeScaling };
            // The fields belong to the ability instance, so without the restore they would
            // multiply again on every throw: setting 2 would give 2, 4, 8 and so on.
            ___throwSpeed = ___throwSpeed * (BoplFixedMath.Fix)speed;
            ___quickThrowStr = ___quickThrowStr * (BoplFixedMath.Fix)speed;
            ___quickThrowChargeScaling = ___quickThrowChargeScaling * (BoplFixedMath.Fix)speed;
        }

        [HarmonyFinalizer]
        static void finalizer(ref BoplFixedMath.Fix ___throwSpeed, ref BoplFixedMath.Fix ___quickThrowStr,
            ref BoplFixedMath.Fix ___quickThrowChargeScaling, BoplFixedMath.Fix[] __state)
        {
            if (__state == null)
            {
                return;
            }
            // Runs even if Fire throws, so the fields always return to their stored values.
            ___throwSpeed = __state[0];
            ___quickThrowStr = __state[1];
            ___quickThrowChargeScaling = __state[2];
        }
    }

    /// <summary>
    /// Marks a grenade throw, so its launch force can be scaled.
    /// </summary>
    [HarmonyPatch(typeof(ThrowItem2), nameof(ThrowItem2.Fire))]
    public static class GrenadeFirePatch
    {
        [HarmonyPrefix]
        static void prefix()
        {
            // Opens the window in which grenade impulses are scaled; the finalizer closes it even
            // if Fire throws.
            Projectiles.launching = true;
        }

        [HarmonyFinalizer]
        static void finalizer()
        {
            Projectiles.launching = false;
        }
    }

    /// <summary>
    /// The ExitAbility overload taking AbilityExitInfo gets the same window, so a grenade released
    /// that way is scaled too.
    /// </summary>
    [HarmonyPatch(typeof(ThrowItem2), nameof(ThrowItem2.ExitAbility), new Type[] { typeof(AbilityExitInfo) })]
    public static class GrenadeDropPatch
    {
        [HarmonyPrefix]
        static void prefix()
        {
            Projectiles.launching = true;
        }

        [HarmonyFinalizer]
        static void finalizer()
        {
            Projectiles.launching = false;
        }
    }

    [HarmonyPatch(typeof(BoplBody), nameof(BoplBody.AddForce))]
    public static class GrenadeForcePatch
    {
        /// <summary>
        /// Only an impulse on a grenade during a launch is scaled.
        /// </summary>
        [HarmonyPrefix]
        static void prefix(BoplBody __instance, ref Vec2 f, ForceMode2D forceMode)
        {
            // Only impulses inside a launch window are touched; continuous forces and forces
            // outside a throw pass unchanged.
            if (!Projectiles.launching || forceMode != ForceMode2D.Impulse)
            {
                return;
            }

            GameObject item = __instance.gameObject;
            if (item.GetComponent<Grenade>() == null)
            {
                return;
            }

            BoplFixedMath.Fix factor = Projectiles.launchFactor(item);
            // A factor of exactly one leaves the force as it is.
            if (factor == BoplFixedMath.Fix.One)
            {
                return;
            }

            // f is passed by reference, so the original AddForce receives the scaled force.
            f *= factor;
        }
    }

    /// <summary>
    /// Moves a scaled-up rocket's spawn out from its owner in proportion to its size, so it does
    /// not start inside them. The aim anchor moves with it.
    /// </summary>
    [HarmonyPatch(typeof(SparkShot), nameof(SparkShot.Fire))]
    public static class RocketSpawnPatch
    {
        [HarmonyPostfix]
        static void postfix(PlayerBody ___body, BoplBody ___sparkBody, Player ___player)
        {
            double scale = Round.projectileScale;
            // Only enlarged rockets are moved; a shrunk one keeps its normal spawn.
            if (scale <= 1f || ___body == null || ___sparkBody == null)
            {
                return;
            }

            Vec2 spawn = ___body.position;
            // Scales the spawn's offset from the owner: an offset of 2 at setting 1.5 becomes 3.
            Vec2 position = spawn + (BoplFixedMath.Fix)scale * (___sparkBody.position - spawn);
            ___sparkBody.position = position;

            // The colliders are told about the move.
            IPhysicsCollider collider = ___sparkBody.GetComponent<IPhysicsCollider>();
            // A body without an IPhysicsCollider skips this step.
            collider?.UpdatePhysicsPositions();

            if (___player != null)
            {
                // Keeps the aim anchor at the moved spawn.
                ___player.CustomAimAbilityPosition = position;
            }
        }
    }
}
