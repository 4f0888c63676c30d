/*
 * Finds the game's own value behind each tunable ability property, so a multiplier can be shown as
 * a real amount. The read method locates the ability's prefab, searches it and up to two levels of
 * referenced objects for the right component, then reads named fields by reflection. The of method
 * caches results, and the text method formats base × multiplier with a seconds suffix where it
 * applies. Any missing field yields -1, and text then shows only the multiplier.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle;

// The game's own value behind a multiplier, read from the ability's prefab and the prefabs it
// references. Below zero when the fields are missing, which leaves the bare multiplier shown.
public static class BaseValues
{
    /// <summary>
    /// Depth 2 covers the prefab, the objects it references, and the objects those reference.
    /// </summary>
    private const int searchDepth = 2;

    /// <summary>
    /// Results per property, including -1 once prefabs are loaded.
    /// </summary>
    private static readonly Dictionary<AbilityProperty, double> found = new Dictionary<AbilityProperty, double>();
    /// <summary>
    /// Properties measured in time; text adds "s" to these.
    /// </summary>
    private static readonly AbilityProperty[] seconds = new AbilityProperty[]
    {
        AbilityProperty.EngineLifespan, AbilityProperty.BlinkDuration, AbilityProperty.RockDuration,
        AbilityProperty.BeamDuration, AbilityProperty.GrenadeBlowTime, AbilityProperty.RollWindUp,
        AbilityProperty.RollDuration, AbilityProperty.MineActivation, AbilityProperty.MineBlowTime,
        AbilityProperty.MagnetHold,
    };

    public static bool known(AbilityProperty value)
    {
        // A base of 0 counts as unknown too, which happens for an engine curve whose keys are all
        // zero or negative.
        return of(value) > 0;
    }

    public static double of(AbilityProperty value)
    {
        if (found.TryGetValue(value, out double cached))
        {
            return cached;
        }
        double baseValue = read(value);
        // Prefabs may not be loaded yet; a missing value is cached only once they are.
        if (baseValue > 0 || AbilitySettings.prefabOf("Dash") != null)
        {
            // The presence of the "Dash" prefab is used as the sign that prefabs are loaded.
            // Before then, a failed read is retried on the next call.
            found[value] = baseValue;
        }
        return baseValue;
    }

    // Base × multiplier when the game's value is known, as seconds and a count where the matching
    // line uses them, else the bare multiplier.
    public static string text(AbilityProperty value, double multiplier)
    {
        double baseValue = of(value);
        if (baseValue <= 0)
        {
            // Unknown base: 1.2345 is rounded to 1.23 before formatting and gets an "x" suffix.
            return Numbers.text(Math.Round(multiplier, 2), 1) + "x";
        }
        if (value == AbilityProperty.SmokeClouds)
        {
            // At least one cloud, even when the product rounds down to zero.
            return Math.Max(1, Numbers.whole(baseValue * multiplier)).ToString();
        }
        return Numbers.text(rounded(baseValue * multiplier), 1) +
            (Array.IndexOf(seconds, value) >= 0 ? "s" : "");
    }

    // Three significant figures, which hides the noise of products like 0.39000000000000007.
    private static double rounded(double value)
    {
        if (value <= 0)
        {
            return value;
        }
        // For 0.39000000000000007, log10 is about -0.41 and the floor is -1, giving 3 decimals and
        // 0.39. For 123.456 the floor is 2, giving 0 decimals and 123. Large values never get
        // negative digits. The cap of 15 keeps the count within what Math.Round accepts for tiny
        // values.
        int digits = Math.Max(0, 2 - (int)Math.Floor(Math.Log10(value)));
        return Math.Round(value, Math.Min(digits, 15));
    }

    private static double read(AbilityProperty value)
    {
        // Each case reads the prefab fields behind one property. Fix values are converted to
        // double, and any missing piece returns -1.
        switch (value)
        {
            case AbilityProperty.GustPower:
                Shockwave gust = part<Shockwave>("Gust");
                // A Shockwave found under the Gust prefab counts only if it is flagged as the gust
                // ability itself.
                if (gust == null || !gust.isGustAbility)
                {
                    return -1;
                }
                return fix(gust, "defaultForce");
            case AbilityProperty.DashLength:
                return fix(part<Dash>("Dash"), "dashLength");
            case AbilityProperty.DashSpeed:
                return fix(part<Dash>("Dash"), "leaveSpeed");
            case AbilityProperty.EnginePower:
                // Engine power is the highest value on the force curve, and the engine's lifespan
                // is the time of the curve's last key.
                return peak(curve(part<RocketEngine>("Engine")));
            case AbilityProperty.EngineLifespan:
                return last(curve(part<RocketEngine>("Engine")));
            case AbilityProperty.BlinkDuration:
                return fix(part<ShootQuantum>("Blink gun"), "WallDuration");
            case AbilityProperty.RockDuration:
                return fix(part<BounceBall>("Rock"), "maxDuration");
            case AbilityProperty.RockScale:
                return fix(field(part<BounceBall>("Rock"), "collisionCircle"), "startRadius");
            case AbilityProperty.MeteorPower:
                return fix(field(part<MeteorSmash>("Meteor"), "ShockwavePrefab"), "defaultForce");
            case AbilityProperty.BeamSpeed:
                return fix(part<Beam>("Beam"), "angularAimSpeed");
            case AbilityProperty.BeamDuration:
                return fix(part<Beam>("Beam"), "maxTime");
            case AbilityProperty.GrenadeBlowTime:
                return fix(part<Grenade>("Grenade"), "detonationTime");
            case AbilityProperty.SmokeClouds:
                // The smoke count is the number of cloud offsets, so an array of 3 gives 3.
                var clouds = field(part<SmokeGrenadeExplode2>("Smoke"), "cloudOffsets") as Vec2[];
                if (clouds != null)
                {
                    return clouds.Length;
                }
                return -1;
            case AbilityProperty.RollWindUp:
                return fix(part<Roll>("Roll"), "chargeTime");
            case AbilityProperty.RollDuration:
                return fix(part<Roll>("Roll"), "dashTime");
            case AbilityProperty.MineActivation:
                return fix(part<Mine>("Mine"), "TimeBeforeArmed");
            case AbilityProperty.MineBlowTime:
                Mine mine = part<Mine>("Mine");
                double chase = fix(mine, "chaseTime");
                double wind = fix(mine, "anticipationDuration");
                // Mine blow time is chase time plus wind-up, and it is unknown if either is
                // missing.
                return chase < 0 || wind < 0 ? -1 : chase + wind;
            case AbilityProperty.MineArea:
                return fix(part<Mine>("Mine"), "scanRadius");
            case AbilityProperty.TeleportArea:
                return fix(part<TeleportIndicator>("Teleport"), "teleportRadius");
            case AbilityProperty.HookLength:
                HookshotInstant hook = part<HookshotInstant>("Grappling hook");
                double spacing = fix(hook, "startingSegmentSeparation");
                object segments = field(field(hook, "ropePrefab"), "nrOfSegments");
                // Hook length is segment spacing times segment count, so 0.5 × 20 gives 10.
                return spacing < 0 || !(segments is int) ? -1 : spacing * (int)segments;
            case AbilityProperty.MagnetHold:
                return fix(part<MagnetGun>("Magnet gun"), "maxPullDuration");
            case AbilityProperty.SpikeSize:
                object extents = field(field(field(part<Spike>("Spike"), "spikePrefab"), "hitbox"), "startExtents");
                if (!(extents is Vec2))
                {
                    return -1;
                }
                Vec2 e = (Vec2)extents;
                // Twice the larger extent component, so extents of (0.5, 1.5) give 3.
                return 2.0 * Math.Max((float)e.x, (float)e.y);
        }
        return -1;
    }

    // A component on the ability prefab, or on a prefab it references, up to a few references down.
    private static T part<T>(string ability) where T : Component
    {
        GameObject prefab = AbilitySettings.prefabOf(ability);
        return prefab == null ? null : search<T>(prefab, searchDepth, new HashSet<GameObject>());
    }

    /// <summary>
    /// A depth-first search. The seen set stops cycles and repeat visits across branches, and each
    /// level checks inactive children too before following references.
    /// </summary>
    private static T search<T>(GameObject item, int depth, HashSet<GameObject> seen) where T : Component
    {
        if (item == null || !seen.Add(item))
        {
            return null;
        }
        T direct = item.GetComponentInChildren<T>(true);
        if (direct != null || depth == 0)
        {
            return direct;
        }
        foreach (MonoBehaviour script in item.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (script == null)
            {
                continue;
            }
            // Every instance field of every script, public or private, is tried as a possible
            // reference to another object.
            foreach (FieldInfo target in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                GameObject next = linked(target.GetValue(script));
                if (next == null)
                {
                    continue;
                }
                T found = search<T>(next, depth - 1, seen);
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }

    // The game object behind a reference, whether to the object itself or to one of its components.
    private static GameObject linked(object value)
    {
        // Unity objects that have been destroyed compare equal to null here, so they are not
        // followed.
        if (value is GameObject game && game != null)
        {
            return game;
        }
        if (value is Component piece && piece != null)
        {
            return piece.gameObject;
        }
        return null;
    }

    // A field by name, or null when the owner is null or destroyed or has no such field.
    private static object field(object owner, string name)
    {
        if (owner == null)
        {
            return null;
        }
        if (owner is UnityEngine.Object unity && unity == null)
        {
            return null;
        }
        Traverse member = Traverse.Create(owner).Field(name);
        return member.FieldExists() ? member.GetValue() : null;
    }

    private static double fix(object owner, string name)
    {
        object value = field(owner, name);
        // Anything that is not a Fix, including a missing field, reads as -1.
        return value is Fix number ? (float)number : -1;
    }

    // The keys of the engine's force curve, or null when it has none.
    private static KeyFrameF[] curve(RocketEngine engine)
    {
        var animation = field(engine, "ForceAnim") as AnimationCurveFixed;
        return animation != null && animation.keys != null && animation.keys.Length > 0 ? animation.keys : null;
    }

    private static double peak(KeyFrameF[] keys)
    {
        if (keys == null)
        {
            return -1;
        }
        // The search starts at 0, so a curve with only negative keys yields 0, which of and known
        // treat as unknown.
        double result = 0;
        foreach (var key in keys)
        {
            result = Math.Max(result, (float)key.value);
        }
        return result;
    }

    private static double last(KeyFrameF[] keys)
    {
        // The time of the array's final key, as stored.
        return keys == null ? -1 : (float)keys[keys.Length - 1].time;
    }
}
