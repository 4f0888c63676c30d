/*
 * Stand-in for the game's ability holders (AbilityMonoBehaviour, Ability, InstantAbility), its icon
 * list types (NamedSprite, NamedSpriteList), the random ability letter (RandomAbility), the natural
 * ability spawner, and the static helpers Updater and Tools; written from the plug-in's callers.
 * An ability holder keeps its cooldown and the player using it; entering it passes the entry on to
 * the behaviours on the same object, by method name, as Unity messages are sent.
 * Methods the plug-in patches are marked NoInlining, so no caller skips its patches.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

public class AbilityMonoBehaviour : MonoBehaviour
{
    public bool IsDestroyed;

    // stand-in: the player using the ability, set when it is entered
    protected PlayerInfo playerInfo;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual Fix GetCooldown()
    {
        return Fix.Zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool IsInstant()
    {
        return false;
    }

    // stand-in: uses the ability for a player
    public virtual void EnterAbility(PlayerInfo info)
    {
        playerInfo = info;
    }

    // stand-in: calls the named method on every other behaviour of this object that has one, like
    // Unity's SendMessage: a receiver without parameters is called without the argument
    protected void Send(string method, params object[] args)
    {
        foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
        {
            if (behaviour == null || behaviour == this) continue;
            MethodInfo target = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (target == null) continue;
            int count = target.GetParameters().Length;
            if (count == args.Length) target.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
            else if (count == 0) target.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    // stand-in: the body of the player using the ability: a parent's, else that of the slime with the player's id
    internal PlayerBody PlayerBodyOf()
    {
        PlayerBody body = GetComponentInParent<PlayerBody>();
        if (body != null || playerInfo == null) return body;
        foreach (SlimeController slime in FindObjectsOfType<SlimeController>())
        {
            if (slime.GetPlayerId() == playerInfo.playerId) return slime.GetComponent<PlayerBody>();
        }
        return null;
    }

    protected void OnDestroy()
    {
        IsDestroyed = true;
    }
}

// An ability the player holds for a while: its behaviours enter, update and exit with it.
public class Ability : AbilityMonoBehaviour
{
    public bool isCastable = true;
    internal Fix Cooldown = (Fix)2L;
    // stand-in: simulated time since the ability was entered
    public Fix timeInAbility;

    public PlayerInfo GetPlayerInfo()
    {
        return playerInfo;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override Fix GetCooldown()
    {
        return Cooldown;
    }

    public override void EnterAbility(PlayerInfo info)
    {
        base.EnterAbility(info);
        timeInAbility = Fix.Zero;
        Send("OnEnterAbility");
    }

    // Advances the ability one simulation step; its behaviours update with it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSim(Fix simDeltaTime)
    {
        timeInAbility = timeInAbility + simDeltaTime;
        Send("UpdateSim", simDeltaTime);
    }

    // stand-in: leaves the ability
    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        Send("ExitAbility", exitInfo);
    }
}

// An ability used at once; its cooldown can be set by the behaviour when it really fires.
public class InstantAbility : AbilityMonoBehaviour
{
    public bool isHookshot;
    public bool isInvisibilty;
    public bool ignoreNextCooldown;
    internal Fix cooldown = (Fix)2L;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override Fix GetCooldown()
    {
        return cooldown;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool IsInstant()
    {
        return true;
    }

    public void SetCoolDown(Fix cooldown)
    {
        this.cooldown = cooldown;
        ignoreNextCooldown = false;
    }

    public int GetPlayerId()
    {
        return playerInfo == null ? -1 : playerInfo.playerId;
    }

    public override void EnterAbility(PlayerInfo info)
    {
        base.EnterAbility(info);
        HookshotInstant hook = GetComponent<HookshotInstant>();
        if (hook != null) hook.playerInfo = info;
        Send("CastAbility");
        Send("CastInvisibility");
        Send("FireHook");
    }
}

public struct NamedSprite
{
    public string name;
    public Sprite sprite;
    public GameObject associatedGameObject;
    public bool isOffensiveAbility;
}

public class NamedSpriteList
{
    public List<NamedSprite> sprites = new List<NamedSprite>();
}

// The random ability letter: an icon entry whose prefab rolls a real ability.
public class RandomAbility : MonoBehaviour
{
    public NamedSpriteList abilityIcons;
    public NamedSpriteList abilityIcons_demo;

    // A random entry past the first two (no ability and random).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static NamedSprite GetRandomAbilityPrefab(NamedSpriteList abilityIcons, NamedSpriteList abilityIcons_demo)
    {
        return Pick(abilityIcons, null);
    }

    // The same, never the sprite not allowed (unless nothing else is left).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static NamedSprite GetRandomAbilityPrefab(NamedSpriteList abilityIcons, NamedSpriteList abilityIcons_demo, Sprite notAllowedSprite)
    {
        return Pick(abilityIcons, notAllowedSprite);
    }

    static NamedSprite Pick(NamedSpriteList abilityIcons, Sprite notAllowedSprite)
    {
        List<NamedSprite> list = abilityIcons.sprites;
        List<int> allowed = new List<int>();
        for (int i = 2; i < list.Count; i++)
        {
            if (notAllowedSprite == null || list[i].sprite != notAllowedSprite) allowed.Add(i);
        }
        if (allowed.Count == 0) return list[list.Count - 1];
        return list[allowed[Updater.RandomInt(0, allowed.Count)]];
    }
}

// Spawns ability pickups over time during a round.
public class AbilitySpawner : MonoBehaviour
{
    public Fix spawnInterval = (Fix)5L;
    public Fix timer;
    public int spawned;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSim(Fix simDeltaTime)
    {
        timer = timer + simDeltaTime;
        if (timer >= spawnInterval)
        {
            timer = Fix.Zero;
            spawned++;
        }
    }
}

// The simulation's clock and its seeded random source.
public static class Updater
{
    public static readonly Fix standardFixedDeltaTime = Fix.One / (Fix)60L;
    // advanced by the session's simulation step
    public static Fix SimTimeSinceLevelLoaded;
    static System.Random random = new System.Random(1);

    // A value from min up to, but not including, max.
    public static int RandomInt(int min, int max)
    {
        return random.Next(min, max);
    }
}

public static class Tools
{
    // The time of the curve's last key.
    public static Fix Duration(AnimationCurveFixed curve)
    {
        if (curve == null || curve.keys == null || curve.keys.Length == 0) return Fix.Zero;
        return curve.keys[curve.keys.Length - 1].time;
    }
}
