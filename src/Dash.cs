/*
 * Scales each ability's stats by the round's picks from Round.property and, where Round.labelled
 * allows, shows them through ValueLabels. Repeatable abilities keep their first-seen values in
 * ConditionalWeakTables and multiply from them on every use, so casts never compound; one-shot
 * objects are scaled on their first update through Once; other fields are scaled in a prefix and
 * put back by a finalizer. Statics pass context between patches: EngineRun sets
 * AbilityProperties.enginePower during an engine's UpdateSim for EnginePush, BlinkCaster.current
 * carries the caster to tunnels, and RockSize with RockSizeSync keeps a rock's collider scaled
 * around the game's own writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle {
    // keeps each dash's own values, so the multipliers always scale the game's baseline
    [HarmonyPatch(typeof(Dash), "OnEnterAbility")]
    public static class DashValues {
        static readonly ConditionalWeakTable<Dash, AbilityProperties.Base> originals = new ConditionalWeakTable<Dash, AbilityProperties.Base>();
        [HarmonyPrefix]
        static void prefix(Dash __instance, Ability ___ability) {
            // The first entry records the game's length and leave speed; every later entry
            // multiplies those saved values, so a length pick of 1.5 on two dashes in a row gives
            // 1.5 times the baseline, not 2.25.
            if (!originals.TryGetValue(__instance, out var values)) {
                values = new AbilityProperties.Base { first = __instance.dashLength, second = __instance.leaveSpeed };
                originals.Add(__instance, values);
            }
            var length = Round.property(AbilityProperty.DashLength);
            var speed = Round.property(AbilityProperty.DashSpeed);
            __instance.dashLength = AbilityProperties.times(values.first, length);
            __instance.leaveSpeed = AbilityProperties.times(values.second, speed);
            // One label carries both picks and appears only when DashLength is labelled.
            if (Round.labelled(AbilityProperty.DashLength)) ValueLabels.show(___ability.GetPlayerInfo().playerId, AbilityProperty.DashLength, length, speed);
        }
    }

    // each engine start rolls its own thrust and lifespan
    [HarmonyPatch(typeof(RocketEngine), "RocketEngineInit")]
    public static class EngineRoll {
        /// <summary>
        /// Both default to 1, so an engine with no roll of its own runs at the game's thrust and
        /// lifespan.
        /// </summary>
        public class Rolled { public double power = 1, life = 1; }
        public static readonly ConditionalWeakTable<RocketEngine, Rolled> rolls = new ConditionalWeakTable<RocketEngine, Rolled>();
        [HarmonyPostfix]
        static void postfix(RocketEngine __instance, int playerId) {
            var rolled = rolls.GetOrCreateValue(__instance);
            rolled.power = Round.property(AbilityProperty.EnginePower);
            rolled.life = Round.property(AbilityProperty.EngineLifespan);
            if (Round.labelled(AbilityProperty.EnginePower)) ValueLabels.show(playerId, AbilityProperty.EnginePower, rolled.power, rolled.life);
        }
    }

    // the engine must spend the extra lifetime moving, not only glow
    [HarmonyPatch(typeof(RocketEngine), "UpdateSim")]
    public static class EngineRun {
        [HarmonyPrefix]
        static void prefix(RocketEngine __instance, Fix ___timeSinceEngineStarted, out Fix __state) {
            __state = ___timeSinceEngineStarted;
            // Until the finalizer runs, every force added with AddForceAtPosition is scaled by
            // this engine's power; an engine with no roll uses 1.
            AbilityProperties.enginePower = EngineRoll.rolls.TryGetValue(__instance, out var rolled) ? rolled.power : 1;
        }

        [HarmonyPostfix]
        static void postfix(RocketEngine __instance, ref Fix ___timeSinceEngineStarted, Fix __state) {
            // Only the part of the timer the game added in this update is slowed: with life 2 and
            // a step of 0.02 the timer moves 0.01, so the engine burns and pushes twice as long. A
            // zero or negative step, such as a reset, is kept as the game wrote it.
            if (!EngineRoll.rolls.TryGetValue(__instance, out var rolled) || rolled.life == 1) return;
            var step = ___timeSinceEngineStarted - __state;
            if (step > Fix.Zero) ___timeSinceEngineStarted = __state + step / (Fix)rolled.life;
        }

        /// <summary>
        /// Runs after UpdateSim even when it throws, so an engine's power never reaches forces
        /// added outside an engine update.
        /// </summary>
        [HarmonyFinalizer]
        static void finalizer() => AbilityProperties.enginePower = 1;
    }

    // scales the forces an engine applies while it updates
    [HarmonyPatch(typeof(BoplBody), "AddForceAtPosition")]
    public static class EnginePush {
        /// <summary>
        /// Patches every body's forces but changes them only while enginePower is not 1: a force of
        /// (2, 0) under power 1.5 becomes (3, 0).
        /// </summary>
        [HarmonyPrefix]
        static void prefix(ref Vec2 f) {
            if (AbilityProperties.enginePower != 1) f = f * (Fix)AbilityProperties.enginePower;
        }
    }

    // who is casting a blink right now
    [HarmonyPatch(typeof(ShootQuantum), "BlinkObject")]
    public static class BlinkCaster {
        public static int current = -1;
        /// <summary>
        /// The previous caster waits in __state and the finalizer puts it back even when
        /// BlinkObject throws, so nested or failing calls leave current right; -1 means no blink is
        /// being cast.
        /// </summary>
        [HarmonyPrefix]
        static void prefix(int playerId, out int __state) { __state = current; current = playerId; }
        [HarmonyFinalizer]
        static void finalizer(int __state) => current = __state;
    }

    // a delayed tunnel keeps its caster for when its Init runs later
    [HarmonyPatch(typeof(QuantumTunnel), "DelayedInit")]
    public static class BlinkDelayed {
        public class Owner { public int id = -1; }
        public static readonly ConditionalWeakTable<QuantumTunnel, Owner> owners = new ConditionalWeakTable<QuantumTunnel, Owner>();
        /// <summary>
        /// Stores whichever caster is current when DelayedInit runs, for BlinkDuration to fall back
        /// on when current is -1 at Init.
        /// </summary>
        [HarmonyPrefix]
        static void prefix(QuantumTunnel __instance) => owners.GetOrCreateValue(__instance).id = BlinkCaster.current;
    }

    // scales how long the blink tunnel stays open
    [HarmonyPatch(typeof(QuantumTunnel), "Init", new Type[] { typeof(GameObject), typeof(Fix), typeof(Material), typeof(bool) })]
    public static class BlinkDuration {
        [HarmonyPrefix]
        static void prefix(QuantumTunnel __instance, ref Fix lifeSpan) {
            var value = Round.property(AbilityProperty.BlinkDuration);
            if (Round.labelled(AbilityProperty.BlinkDuration)) {
                var waited = BlinkDelayed.owners.TryGetValue(__instance, out var owner) ? owner : null;
                // The live caster wins, then the tunnel's stored caster; with neither, the label
                // is skipped, but the lifespan is still scaled.
                var id = BlinkCaster.current >= 0 ? BlinkCaster.current : waited != null ? waited.id : -1;
                if (id >= 0) ValueLabels.show(id, AbilityProperty.BlinkDuration, value);
            }
            lifeSpan = AbilityProperties.times(lifeSpan, value);
        }
    }

    // each ball's own maxDuration, remembered beside it, so the picks scale the value the
    // game would use if the match never touched the dial
    [HarmonyPatch(typeof(BounceBall), "OnEnterAbility")]
    public static class RockStart {
        /// <summary>
        /// known marks that duration holds the ball's baseline, captured on the first entry only;
        /// scale is the size pick for the current entry.
        /// </summary>
        public class Rolled { public Fix duration; public bool known; public double scale = 1; }
        public static readonly ConditionalWeakTable<BounceBall, Rolled> rolls = new ConditionalWeakTable<BounceBall, Rolled>();
        [HarmonyPrefix]
        static void prefix(BounceBall __instance, Ability ___ability, DPhysicsCircle ___collisionCircle) {
            var rolled = rolls.GetOrCreateValue(__instance);
            if (!rolled.known) { rolled.known = true; rolled.duration = __instance.maxDuration; }
            var duration = Round.property(AbilityProperty.RockDuration);
            // Each entry scales the saved baseline, so repeated rocks never compound their
            // duration.
            __instance.maxDuration = AbilityProperties.times(rolled.duration, duration);
            rolled.scale = Round.property(AbilityProperty.RockScale);
            // Hands the size pick and the ability's collider to RockSize, which rearms its state
            // for this entry.
            RockSize.begin(__instance, ___ability, ___collisionCircle, rolled.scale);
            if (Round.labelled(AbilityProperty.RockDuration)) ValueLabels.show(___ability.GetPlayerInfo().playerId, AbilityProperty.RockDuration, duration, rolled.scale);
        }
    }

    // LateUpdateSim restores and re-applies the scale, so the scale wins whenever either one already ran
    // the scale only moves the game's own values, nothing of its own
    [HarmonyPatch(typeof(BounceBall), "LateUpdateSim")]
    public static class RockSize {
        /// <summary>
        /// active holds while the ball is in the ability; applied means the collider carries a
        /// scale written here; original and result are the sizes before and after that write, and
        /// result shows whether the game has changed the size since.
        /// </summary>
        public class State { public bool active, applied; public double scale = 1; public DPhysicsCircle circle; public Fix original, result; }
        public static readonly ConditionalWeakTable<BounceBall, State> states = new ConditionalWeakTable<BounceBall, State>();
        // the collider an ability still controls is changed by that ability in the very update
        // it is changed in, so the scale also waits for the ability that owns the ball
        public static readonly ConditionalWeakTable<Ability, State> abilities = new ConditionalWeakTable<Ability, State>();
        /// <summary>
        /// Resets the ball's state for a new entry and binds the ability to that same state; Remove
        /// comes first because ConditionalWeakTable.Add throws when the key is already present.
        /// </summary>
        public static void begin(BounceBall ball, Ability ability, DPhysicsCircle circle, double scale) {
            var state = states.GetOrCreateValue(ball);
            state.active = true; state.applied = false; state.scale = scale; state.circle = circle;
            abilities.Remove(ability); abilities.Add(ability, state);
        }
        /// <summary>
        /// Takes the scale off and deactivates; a ball that was never begun has no state and is
        /// left alone.
        /// </summary>
        public static void end(BounceBall ball) {
            if (!states.TryGetValue(ball, out var state)) return;
            restore(state); state.active = false;
        }
        /// <summary>
        /// Scales whatever size the collider has now and remembers both ends: with scale 1.5 and
        /// size 2, original is 2 and result 3. An inactive state or a scale of 1 changes nothing
        /// and leaves applied false.
        /// </summary>
        public static void apply(State state) {
            if (!state.active || state.scale == 1) return;
            state.original = state.circle.Scale;
            state.circle.Scale = state.original * (Fix)state.scale;
            state.result = state.circle.Scale;
            state.applied = true;
        }
        /// <summary>
        /// The original goes back only if the collider still holds the value written here; a size
        /// the game has set since is kept.
        /// </summary>
        static void restore(State state) {
            if (!state.applied) return;
            state.applied = false;
            if (state.circle.Scale == state.result) state.circle.Scale = state.original;
        }
        /// <summary>
        /// The game's late update therefore always works on the unscaled size, and the postfix
        /// scales whatever it leaves; for inactive states apply does nothing.
        /// </summary>
        [HarmonyPrefix]
        static void prefix(BounceBall __instance) { if (states.TryGetValue(__instance, out var state) && state.active) restore(state); }
        [HarmonyPostfix]
        static void postfix(BounceBall __instance) { if (states.TryGetValue(__instance, out var state)) apply(state); }
    }

    // the collider is touched in the ability's own update, so re-applying after it keeps the scale
    [HarmonyPatch(typeof(Ability), "UpdateSim")]
    public static class RockSizeSync {
        [HarmonyPostfix]
        static void postfix(Ability __instance) {
            if (!RockSize.abilities.TryGetValue(__instance, out var state) || !state.active) return;
            // Clearing applied treats the size the ability's update just left as the new base,
            // which apply records as original before scaling it.
            state.applied = false;
            RockSize.apply(state);
        }
    }

    // leaving the ability puts the collider back to its own size
    [HarmonyPatch(typeof(BounceBall), "ExitAbility")]
    public static class RockExit {
        [HarmonyPrefix]
        static void prefix(BounceBall __instance) => RockSize.end(__instance);
    }

    /// <summary>
    /// Scales the beam's aim speed and both time limits from the values first seen on that beam, so
    /// repeated casts start from the baseline; one label shows speed and duration.
    /// </summary>
    [HarmonyPatch(typeof(Beam), "OnEnterAbility")]
    public static class BeamValues {
        static readonly ConditionalWeakTable<Beam, AbilityProperties.Base> originals = new ConditionalWeakTable<Beam, AbilityProperties.Base>();
        [HarmonyPrefix]
        static void prefix(Beam __instance, Ability ___ability) {
            if (!originals.TryGetValue(__instance, out var values)) {
                values = new AbilityProperties.Base { first = __instance.angularAimSpeed, second = __instance.maxTime, third = __instance.maxTimeAir };
                originals.Add(__instance, values);
            }
            var speed = Round.property(AbilityProperty.BeamSpeed);
            var duration = Round.property(AbilityProperty.BeamDuration);
            __instance.angularAimSpeed = AbilityProperties.times(values.first, speed);
            if (Round.labelled(AbilityProperty.BeamSpeed)) ValueLabels.show(___ability.GetPlayerInfo().playerId, AbilityProperty.BeamSpeed, speed, duration);
            __instance.maxTime = duration == 1 ? values.second : values.second * (Fix)duration;
            __instance.maxTimeAir = duration == 1 ? values.third : values.third * (Fix)duration;
        }
    }

    // remembers which objects were already handled, and tells copies apart
    public static class Once {
        /// <summary>
        /// Weak keys let marked objects still be collected; the value is one shared marker because
        /// only the presence of a key matters.
        /// </summary>
        static readonly ConditionalWeakTable<object, object> seen = new ConditionalWeakTable<object, object>();
        static readonly object marker = new object();
        // whether the item is seen for the first time
        public static bool first(object item) {
            // Returns true exactly once per object: the first call records it and every later call
            // finds it.
            if (seen.TryGetValue(item, out _)) return false;
            seen.Add(item, marker);
            return true;
        }
        // a copy carries the duplicated flag on its transform
        public static bool copy(Component item) { var transform = item.GetComponent<FixTransform>(); return transform != null && transform.IsDuplicated; }
    }

    // hand grenade: scales the fuse once, on the first update of a timed grenade that is not a copy
    [HarmonyPatch(typeof(Grenade), "UpdateSim")]
    public static class GrenadeBlowTime {
        [HarmonyPrefix]
        static void prefix(Grenade __instance, bool ___timedExplosion, ref Fix ___selfDestructDelay, Item ___item) {
            // Once.first runs before the other checks, so a grenade that fails them on its first
            // update is marked anyway and is never scaled later. Only timed grenades that have a
            // GrenadeExplode component and are not copies get a new fuse.
            if (!Once.first(__instance) || !___timedExplosion || __instance.GetComponent<GrenadeExplode>() == null || Once.copy(__instance)) return;
            var value = Round.property(AbilityProperty.GrenadeBlowTime);
            ___selfDestructDelay = AbilityProperties.times(___selfDestructDelay, value);
            if (Round.labelled(AbilityProperty.GrenadeBlowTime) && ___item != null) ValueLabels.show(___item.OwnerId, AbilityProperty.GrenadeBlowTime, value);
        }
    }

    // scales how many clouds a smoke grenade spawns, spread evenly round the original circle
    [HarmonyPatch(typeof(SmokeGrenadeExplode2), "SpawnCloud")]
    public static class SmokeClouds {
        [HarmonyPrefix]
        static void prefix(ref Vec2[] ___cloudOffsets, Item ___idHolder, out Vec2[] __state) {
            __state = null;
            var offsets = ___cloudOffsets;
            if (offsets == null || offsets.Length == 0) return;
            var scale = Round.property(AbilityProperty.SmokeClouds);
            if (Round.labelled(AbilityProperty.SmokeClouds) && ___idHolder != null) ValueLabels.show(___idHolder.OwnerId, AbilityProperty.SmokeClouds, scale);
            // Rounds to the nearest whole count with at least one cloud: 6 offsets at 1.5 give 9,
            // at 0.05 give 1, and 5 offsets at 0.5 give 2, because Math.Round sends halves to the
            // even number.
            var count = Math.Max(1, (int)Math.Round(offsets.Length * scale));
            // An unchanged count keeps the game's array and leaves __state null, so the finalizer
            // does nothing.
            if (count == offsets.Length) return;
            __state = offsets;
            ___cloudOffsets = spread(offsets, count);
        }
        [HarmonyFinalizer]
        static void finalizer(ref Vec2[] ___cloudOffsets, Vec2[] __state) { if (__state != null) ___cloudOffsets = __state; }
        // points spread evenly over the original circle's mean radius, starting at the first offset's angle
        static Vec2[] spread(Vec2[] original, int count) {
            var result = new Vec2[count];
            if (count == 1) return result; // a single cloud sits in the middle
            double radius = 0;
            foreach (var item in original) radius += Math.Sqrt((float)item.x * (float)item.x + (float)item.y * (float)item.y);
            radius /= original.Length;
            var angle0 = Math.Atan2((float)original[0].y, (float)original[0].x);
            for (var index = 0; index < count; index++) {
                // Equal steps round the circle from the first offset's angle: with 4 clouds and a
                // first offset on the x axis, the angles are 0, 90, 180 and 270 degrees.
                var angle = angle0 + 2 * Math.PI * index / count;
                result[index] = new Vec2((Fix)(Math.Cos(angle) * radius), (Fix)(Math.Sin(angle) * radius));
            }
            return result;
        }
    }

    // roll: scales the wind-up and the roll duration from the ability's own values
    [HarmonyPatch(typeof(Roll), "OnEnterAbility")]
    public static class RollValues {
        static readonly ConditionalWeakTable<Roll, AbilityProperties.Base> originals = new ConditionalWeakTable<Roll, AbilityProperties.Base>();
        [HarmonyPrefix]
        static void prefix(Roll __instance, Ability ___ability, ref Fix ___chargeTime, ref Fix ___dashTime) {
            // The first entry saves the roll's charge and dash times; later entries scale those
            // saved values, so the picks never compound.
            if (!originals.TryGetValue(__instance, out var values)) {
                values = new AbilityProperties.Base { first = ___chargeTime, second = ___dashTime };
                originals.Add(__instance, values);
            }
            var charge = Round.property(AbilityProperty.RollWindUp);
            var time = Round.property(AbilityProperty.RollDuration);
            ___chargeTime = AbilityProperties.times(values.first, charge);
            ___dashTime = AbilityProperties.times(values.second, time);
            if (Round.labelled(AbilityProperty.RollWindUp)) ValueLabels.show(___ability.GetPlayerInfo().playerId, AbilityProperty.RollWindUp, charge, time);
        }
    }

    // when the setting is on, the invisibility cooldown starts at the cast instead of when it ends
    [HarmonyPatch(typeof(Invisibility), "CastInvisibility")]
    public static class InvisibleRecharge {
        /// <summary>
        /// Needs both a modded round and the setting; InvisibleRechargeEnd reads the same flag, so
        /// the two patches switch together.
        /// </summary>
        public static bool on => Round.modded && AbilitySettings.invisibleRecharge.Value;
        /// <summary>
        /// Starts the cooldown at the cast with the ability's own length. While on is true,
        /// InvisibleRechargeEnd's prefix returns false, which makes Harmony skip OnInvisibiltyEnded
        /// as a whole.
        /// </summary>
        [HarmonyPostfix]
        static void postfix(InstantAbility ___ia, Fix ___cooldown) { if (on && ___ia != null) ___ia.SetCoolDown(___cooldown); }
    }

    // the game's own cooldown at the end is skipped then
    [HarmonyPatch(typeof(Invisibility), "OnInvisibiltyEnded")]
    public static class InvisibleRechargeEnd { [HarmonyPrefix] static bool prefix() => !InvisibleRecharge.on; }

    // scales a mine's timings and scan radius once, on its first update, unless it is a copy
    [HarmonyPatch(typeof(Mine), "LateUpdateSim")]
    public static class MineValues
    {
        [HarmonyPrefix]
        static void prefix(Mine __instance, ref Fix ___TimeBeforeArmed, ref Fix ___chaseTime, ref Fix ___anticipationDuration, ref Fix ___scanRadius, Item ___item) {
            // Once.first comes first, so a copy is marked as seen too; only an original mine's
            // first LateUpdateSim changes its fields.
            if (!Once.first(__instance) || Once.copy(__instance)) return;
            var activation = Round.property(AbilityProperty.MineActivation);
            var blowTime = Round.property(AbilityProperty.MineBlowTime);
            var area = Round.property(AbilityProperty.MineArea);
            ___TimeBeforeArmed = AbilityProperties.times(___TimeBeforeArmed, activation);
            // chaseTime and anticipationDuration both take the blow-time pick.
            ___chaseTime = AbilityProperties.times(___chaseTime, blowTime);
            ___anticipationDuration = AbilityProperties.times(___anticipationDuration, blowTime);
            ___scanRadius = AbilityProperties.times(___scanRadius, area);
            // One label shows all three picks; it is gated on MineActivation and needs an owning
            // item.
            if (Round.labelled(AbilityProperty.MineActivation) && ___item != null) ValueLabels.show(___item.OwnerId, AbilityProperty.MineActivation, activation, blowTime, area);
        }
    }

    // each teleport marker rolls its area once, and its particle circle is widened to match
    [HarmonyPatch(typeof(Teleport), "CastAbility")]
    public static class TeleportMarker {
        public class Rolled { public double value = 1; }
        public static readonly ConditionalWeakTable<TeleportIndicator, Rolled> rolls = new ConditionalWeakTable<TeleportIndicator, Rolled>();
        [HarmonyPostfix]
        static void postfix(TeleportIndicator ___teleportIndicator, InstantAbility ___instantAbility) {
            // Only the first cast that reaches a given indicator rolls. Later casts find its entry
            // and keep the same area, with no new label or widening, so the particle radius is
            // multiplied only once.
            if (___teleportIndicator == null || rolls.TryGetValue(___teleportIndicator, out _)) return;
            var value = Round.property(AbilityProperty.TeleportArea);
            rolls.Add(___teleportIndicator, new Rolled { value = value });
            if (Round.labelled(AbilityProperty.TeleportArea)) ValueLabels.show(___instantAbility.GetPlayerId(), AbilityProperty.TeleportArea, value);
            if (value != 1) widen(Traverse.Create(___teleportIndicator).Field("particle").GetValue<ParticleSystem>(), (float)value);
        }
        static void widen(ParticleSystem system, float multiplier) {
            // Walks a chain of particle systems: each system, then the ParticleSystem on its first
            // child, stopping at a child without one or at a system with no children. For example,
            // a radius of 2 under a pick of 1.5 becomes 3.
            for (; system != null; system = system.transform.childCount > 0 ? system.transform.GetChild(0).GetComponent<ParticleSystem>() : null) {
                var shape = system.shape;
                shape.radius *= multiplier;
            }
        }
    }
    [HarmonyPatch(typeof(TeleportIndicator), "DoTeleport")]
    public static class TeleportArea {
        [HarmonyPrefix]
        static void prefix(TeleportIndicator __instance, ref Fix ___playerTeleportRadius, ref Fix ___teleportRadius, out AbilityProperties.Base __state) {
            // __state keeps both radii so the finalizer can restore them after DoTeleport, even
            // when it throws; each teleport therefore scales from the game's values and not from
            // the last scaled ones.
            __state = new AbilityProperties.Base { first = ___playerTeleportRadius, second = ___teleportRadius };
            // the marker's own roll, so the landing matches the circle that was shown
            var value = TeleportMarker.rolls.TryGetValue(__instance, out var rolled) ? rolled.value : Round.property(AbilityProperty.TeleportArea);
            ___playerTeleportRadius = AbilityProperties.times(___playerTeleportRadius, value);
            ___teleportRadius = AbilityProperties.times(___teleportRadius, value);
        }
        [HarmonyFinalizer]
        static void finalizer(ref Fix ___playerTeleportRadius, ref Fix ___teleportRadius, AbilityProperties.Base __state) { if (__state != null) { ___playerTeleportRadius = __state.first; ___teleportRadius = __state.second; } }
    }

    // changes the hook's length while it is fired
    [HarmonyPatch(typeof(HookshotInstant), "FireHook")]
    public static class HookLength {
        [HarmonyPrefix]
        static void prefix(ref Fix ___startingSegmentSeparation, PlayerInfo ___playerInfo, out Fix __state) {
            // The finalizer puts the game's separation back after FireHook, so the scaled value
            // lasts only for this firing and picks never stack.
            __state = ___startingSegmentSeparation;
            var value = Round.property(AbilityProperty.HookLength);
            if (Round.labelled(AbilityProperty.HookLength)) ValueLabels.show(___playerInfo.playerId, AbilityProperty.HookLength, value);
            ___startingSegmentSeparation = AbilityProperties.times(___startingSegmentSeparation, value);
        }
        [HarmonyFinalizer]
        static void finalizer(ref Fix ___startingSegmentSeparation, Fix __state) => ___startingSegmentSeparation = __state;
    }

    // rolls the magnet's hold value, refreshed each use
    [HarmonyPatch(typeof(MagnetGun), "OnEnterAbility")]
    public static class MagnetHold {
        public class Rolled { public double value = 1; }
        public static readonly ConditionalWeakTable<MagnetGun, Rolled> rolls = new ConditionalWeakTable<MagnetGun, Rolled>();
        [HarmonyPostfix]
        static void postfix(MagnetGun __instance, Ability ___ability) {
            // Defaults to 1 until the gun first enters; each entry then overwrites the pick.
            var rolled = rolls.GetOrCreateValue(__instance);
            rolled.value = Round.property(AbilityProperty.MagnetHold);
            if (Round.labelled(AbilityProperty.MagnetHold)) ValueLabels.show(___ability.GetPlayerInfo().playerId, AbilityProperty.MagnetHold, rolled.value);
        }
    }
}
