/*
 * Stand-in for the game's thrown and fired objects and the abilities that make them (Item,
 * Projectile, Orb, Missile, Grenade, GrenadeExplode, SmokeGrenadeExplode2, Mine, ShootDuplicator,
 * Fireball, MachoThrow2, ThrowItem2, SparkShot), written from the plug-in's callers. Firing makes a
 * copy of the projectile prefab with FixTransform.InstantiateFixed, sets its collider up and gives
 * its body a velocity or an impulse; fuses and timers count down in UpdateSim / LateUpdateSim.
 * Methods the plug-in patches are marked NoInlining, so no caller skips its patches.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

// A thrown object that remembers who threw it.
public class Item : MonoBehaviour
{
    public int OwnerId = -1;
}

public class Projectile : MonoBehaviour
{
}

public class Orb : MonoBehaviour
{
}

public class Missile : MonoBehaviour
{
    public Fix minimumForwardsSpeed = (Fix)5L;
    public Fix accel = (Fix)20L;
    public Fix instabilityAccel = (Fix)2L;
}

public class GrenadeExplode : MonoBehaviour
{
}

// A grenade's fuse: it burns down from the detonation time and the grenade goes off at zero.
public class Grenade : MonoBehaviour
{
    private bool timedExplosion = true;
    internal Fix detonationTime = (Fix)3L;
    private Fix selfDestructDelay = (Fix)3L;
    private Item item;

    private void Awake()
    {
        item = GetComponent<Item>();
        selfDestructDelay = detonationTime;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSim(Fix simDeltaTime)
    {
        if (!timedExplosion) return;
        selfDestructDelay = selfDestructDelay - simDeltaTime;
        if (selfDestructDelay > Fix.Zero) return;
        timedExplosion = false;
        SmokeGrenadeExplode2 smoke = GetComponent<SmokeGrenadeExplode2>();
        if (smoke != null) smoke.SpawnCloud();
        Object.Destroy(gameObject);
    }
}

// A smoke grenade's burst: one cloud at each offset from where it went off.
public class SmokeGrenadeExplode2 : MonoBehaviour
{
    private Vec2[] cloudOffsets =
    {
        new Vec2(Fix.One, Fix.Zero), new Vec2((Fix)0.5, (Fix)0.866), new Vec2((Fix)(-0.5), (Fix)0.866),
        new Vec2(-Fix.One, Fix.Zero), new Vec2((Fix)(-0.5), (Fix)(-0.866)), new Vec2((Fix)0.5, (Fix)(-0.866)),
    };
    private Item idHolder;
    // stand-in: the clouds made so far
    public List<GameObject> clouds = new List<GameObject>();

    private void Awake()
    {
        idHolder = GetComponent<Item>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnCloud()
    {
        Vec2 center = FixTransform.Of(gameObject).position;
        foreach (Vec2 offset in cloudOffsets)
        {
            GameObject cloud = new GameObject("Smoke cloud");
            FixTransform.Of(cloud).position = center + offset;
            clouds.Add(cloud);
        }
    }
}

// A mine arms after a while, then a player within its scan radius sets it off: it chases, winds up and blows.
public class Mine : MonoBehaviour
{
    private Fix TimeBeforeArmed = Fix.One;
    private Fix chaseTime = (Fix)2L;
    private Fix anticipationDuration = (Fix)0.5;
    private Fix scanRadius = (Fix)3L;
    private Item item;
    // stand-in: time since placed, and since it was set off
    public Fix time;
    public Fix triggeredTime;
    public bool triggered;

    private void Awake()
    {
        item = GetComponent<Item>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdateSim(Fix simDeltaTime)
    {
        time = time + simDeltaTime;
        if (triggered)
        {
            triggeredTime = triggeredTime + simDeltaTime;
            if (triggeredTime >= chaseTime + anticipationDuration) Object.Destroy(gameObject);
            return;
        }
        if (time < TimeBeforeArmed) return;
        Vec2 here = FixTransform.Of(gameObject).position;
        foreach (PlayerBody player in Object.FindObjectsOfType<PlayerBody>())
        {
            if (Vec2.SqrMagnitude(player.position - here) <= scanRadius * scanRadius) triggered = true;
        }
    }
}

// The duplicator: copies an object, marked as a duplicate, with its colliders set up.
public class ShootDuplicator : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject DuplicateObject(GameObject original)
    {
        GameObject copy = Object.Instantiate(original);
        FixTransform.Of(copy).IsDuplicated = true;
        copy.SetActive(true);
        foreach (DPhysicsCircle circle in copy.GetComponentsInChildren<DPhysicsCircle>(true)) circle.Initialize();
        foreach (DPhysicsBox box in copy.GetComponentsInChildren<DPhysicsBox>(true)) box.Initialize();
        foreach (DPhysicsRoundedRect rect in copy.GetComponentsInChildren<DPhysicsRoundedRect>(true)) rect.Initialize();
        return copy;
    }
}

public class Fireball : MonoBehaviour
{
    private Vec2 velocity;
    internal Fix speed = (Fix)10L;

    // Starts flying along the direction at its speed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(Vec2 direction)
    {
        velocity = Vec2.NormalizedSafe(direction) * speed;
    }
}

// The boulder throw: a quick throw's strength grows with the charge, up to the full throw speed.
public class MachoThrow2 : MonoBehaviour
{
    private Fix throwSpeed = (Fix)20L;
    private Fix quickThrowStr = (Fix)8L;
    private Fix quickThrowChargeScaling = (Fix)10L;
    internal AnimationData animData;
    internal GameObject boulderPrefab;
    // stand-in: seconds the throw was charged, and where it aims
    public Fix charge = Fix.One;
    public Vec2 aim = new Vec2(Fix.One, Fix.Zero);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject Fire()
    {
        GameObject boulder = FixTransform.InstantiateFixed(boulderPrefab, FixTransform.Of(gameObject).position);
        Fix speed = Fix.Min(throwSpeed, quickThrowStr + quickThrowChargeScaling * charge);
        boulder.GetComponent<BoplBody>().StartVelocity = Vec2.NormalizedSafe(aim) * speed;
        boulder.GetComponent<DPhysicsCircle>().Initialize();
        return boulder;
    }
}

// Throws the held item (a grenade, smoke or mine) on Fire, or lets it go on leaving the ability.
public class ThrowItem2 : MonoBehaviour
{
    private Ability ability;
    internal AnimationData animData;
    internal GameObject itemPrefab;
    internal Fix throwForce = (Fix)15L;
    // stand-in: where it aims, and whether the item has left the hand
    public Vec2 aim = new Vec2(Fix.One, Fix.One);
    public bool thrown;

    private void Awake()
    {
        ability = GetComponent<Ability>();
    }

    public void OnEnterAbility()
    {
        thrown = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject Fire()
    {
        return Launch(throwForce);
    }

    // A living player still holding the item throws it; a dead one drops it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        if (!thrown) Launch(exitInfo.isDead ? Fix.Zero : throwForce);
    }

    GameObject Launch(Fix force)
    {
        GameObject item = FixTransform.InstantiateFixed(itemPrefab, FixTransform.Of(gameObject).position);
        PlayerInfo info = ability == null ? null : ability.GetPlayerInfo();
        Item owner = item.GetComponent<Item>();
        if (owner != null && info != null) owner.OwnerId = info.playerId;
        item.GetComponent<DPhysicsCircle>().Initialize();
        item.GetComponent<BoplBody>().AddForce(Vec2.NormalizedSafe(aim) * force, ForceMode2D.Impulse);
        thrown = true;
        return item;
    }
}

// Fires a rocket from a little ahead of the player using the ability.
public class SparkShot : MonoBehaviour
{
    private PlayerBody body;
    private BoplBody sparkBody;
    private Player player;
    private Ability ability;
    internal AnimationData animData;
    internal GameObject sparkPrefab;
    internal Fix spawnDistance = Fix.One;
    internal Fix speed = (Fix)10L;
    // stand-in: where it aims
    public Vec2 aim = new Vec2(Fix.One, Fix.Zero);

    private void Awake()
    {
        ability = GetComponent<Ability>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject Fire()
    {
        body = ability == null ? GetComponentInParent<PlayerBody>() : ability.PlayerBodyOf();
        PlayerInfo info = ability == null ? null : ability.GetPlayerInfo();
        PlayerHandler handler = PlayerHandler.Get();
        player = info != null && handler != null ? handler.GetPlayer(info.playerId) : null;
        Vec2 origin = body != null ? body.position : FixTransform.Of(gameObject).position;
        Vec2 direction = Vec2.NormalizedSafe(aim);
        GameObject spark = FixTransform.InstantiateFixed(sparkPrefab, origin + direction * spawnDistance);
        sparkBody = spark.GetComponent<BoplBody>();
        sparkBody.StartVelocity = direction * speed;
        spark.GetComponent<DPhysicsCircle>().Initialize();
        return spark;
    }
}
