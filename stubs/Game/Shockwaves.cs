/*
 * Stand-in for the game's shockwaves, black holes, teleport markers and revive markers (Shockwave,
 * MeteorSmash, BlackHole, BlackHoleClap, Teleport, TeleportIndicator, RevivePositionIndicator),
 * written from the plug-in's callers. A shockwave pushes the bodies and black holes within its
 * radius away from its centre; a black hole's velocity takes forces divided by its mass; a teleport
 * marker moves the bodies near the caster's spot to itself.
 * Methods the plug-in patches are marked NoInlining, so no caller skips its patches.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

public class Shockwave : MonoBehaviour
{
    public bool isGustAbility;
    public Fix platformForce = (Fix)5L;
    public Fix defaultForce = (Fix)10L;
    private FixTransform fixTrans;
    private Fix radius = (Fix)3L;
    private Fix scale = Fix.One;
    private bool CallEveryFrame;
    private int playerId = -1;
    private readonly List<GameObject> ignored = new List<GameObject>();

    public int GetPlayerId()
    {
        return playerId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPlayerId(int id)
    {
        playerId = id;
    }

    // Gets ready to go off at its object's position with the given size.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init(Fix scale)
    {
        this.scale = scale;
        fixTrans = FixTransform.Of(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddObjectToIgnore(GameObject item)
    {
        if (!ignored.Contains(item)) ignored.Add(item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActivateShockWave()
    {
        if (fixTrans == null) fixTrans = FixTransform.Of(gameObject);
        UpdateHitObjects();
    }

    // stand-in: a wave that acts every frame pushes again on each step
    public void UpdateSim(Fix simDeltaTime)
    {
        if (CallEveryFrame) UpdateHitObjects();
    }

    // Pushes every body and black hole in reach away from the centre with the default force.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHitObjects()
    {
        Vec2 center = fixTrans.position;
        Fix reach = radius * scale;
        foreach (BoplBody body in Object.FindObjectsOfType<BoplBody>())
        {
            if (ignored.Contains(body.gameObject)) continue;
            Vec2 difference = body.position - center;
            if (Vec2.SqrMagnitude(difference) <= reach * reach) body.AddForce(Vec2.NormalizedSafe(difference) * defaultForce, ForceMode2D.Impulse);
        }
        foreach (BlackHole hole in Object.FindObjectsOfType<BlackHole>())
        {
            if (ignored.Contains(hole.gameObject)) continue;
            Vec2 difference = FixTransform.Of(hole.gameObject).position - center;
            if (Vec2.SqrMagnitude(difference) <= reach * reach) hole.AddForce(Vec2.NormalizedSafe(difference) * defaultForce);
        }
    }
}

// The meteor: landing sets off its shockwave, which spares the meteor's own object.
public class MeteorSmash : MonoBehaviour
{
    internal Shockwave ShockwavePrefab;
    internal AnimationData animData;
    private Ability ability;

    private void Awake()
    {
        ability = GetComponent<Ability>();
    }

    // stand-in: the landing
    public Shockwave Smash()
    {
        GameObject copy = FixTransform.InstantiateFixed(ShockwavePrefab.gameObject, FixTransform.Of(gameObject).position);
        Shockwave wave = copy.GetComponent<Shockwave>();
        PlayerInfo info = ability == null ? null : ability.GetPlayerInfo();
        wave.SetPlayerId(info == null ? -1 : info.playerId);
        wave.Init(Fix.One);
        wave.AddObjectToIgnore(gameObject);
        wave.ActivateShockWave();
        return wave;
    }
}

public class BlackHole : MonoBehaviour
{
    public Fix baseGrowth = (Fix)0.5;
    public Fix startingMass = (Fix)10L;
    private Fix mass;
    private Vec2 velocity;

    private void Awake()
    {
        mass = startingMass;
        velocity = Vec2.zero;
    }

    public Fix GetMass()
    {
        return mass;
    }

    // The force divided by the hole's mass (its size, also for a white hole's negative mass).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddForce(Vec2 force)
    {
        if (mass == Fix.Zero) return;
        velocity = velocity + force / Fix.Abs(mass);
    }
}

// The black hole ability: a clap makes a hole, and the ability is spent.
public class BlackHoleClap : MonoBehaviour
{
    private Ability ability;
    internal AnimationData animData;
    internal GameObject blackHolePrefab;

    private void Awake()
    {
        ability = GetComponent<Ability>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject FireCommon()
    {
        GameObject hole = FixTransform.InstantiateFixed(blackHolePrefab, FixTransform.Of(gameObject).position);
        if (ability != null) ability.isCastable = false;
        return hole;
    }
}

// The teleport ability: the first cast places a marker ahead (flagged ignoreNextCooldown), the next
// one teleports to it and starts the cooldown.
public class Teleport : MonoBehaviour
{
    private TeleportIndicator teleportIndicator;
    private InstantAbility instantAbility;
    private Fix cooldown = (Fix)2L;
    internal GameObject indicatorPrefab;
    internal Vec2 reach = new Vec2((Fix)5L, Fix.Zero);

    private void Awake()
    {
        instantAbility = GetComponent<InstantAbility>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CastAbility()
    {
        Vec2 here = FixTransform.Of(gameObject).position;
        if (teleportIndicator == null)
        {
            teleportIndicator = FixTransform.InstantiateFixed(indicatorPrefab, here + reach).GetComponent<TeleportIndicator>();
            teleportIndicator.origin = here;
            instantAbility.ignoreNextCooldown = true;
            return;
        }
        teleportIndicator.DoTeleport();
        instantAbility.SetCoolDown(cooldown);
        Object.Destroy(teleportIndicator.gameObject);
        teleportIndicator = null;
    }
}

public class TeleportIndicator : MonoBehaviour
{
    private Fix teleportRadius = (Fix)2L;
    private Fix playerTeleportRadius = Fix.One;
    private ParticleSystem particle;
    // stand-in: the spot the caster left
    internal Vec2 origin;

    private void Awake()
    {
        particle = GetComponent<ParticleSystem>();
    }

    // Moves the bodies within the teleport radius, and the players within the player radius, of the caster's spot here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoTeleport()
    {
        Vec2 target = FixTransform.Of(gameObject).position;
        foreach (BoplBody body in Object.FindObjectsOfType<BoplBody>())
        {
            if (Vec2.SqrMagnitude(body.position - origin) <= teleportRadius * teleportRadius) body.position = body.position - origin + target;
        }
        foreach (PlayerBody player in Object.FindObjectsOfType<PlayerBody>())
        {
            if (Vec2.SqrMagnitude(player.position - origin) <= playerTeleportRadius * playerTeleportRadius) player.position = player.position - origin + target;
        }
    }
}

public class RevivePositionIndicator : MonoBehaviour
{
    private DPhysicsCircle circle;

    private void Awake()
    {
        circle = GetComponent<DPhysicsCircle>();
    }
}
