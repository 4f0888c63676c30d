/*
 * Stand-in for the game's ability behaviours that act on the player or the stage (Dash, BounceBall,
 * Beam, CastSpell, Roll, Invisibility, HookshotInstant with its Rope, MagnetGun, Spike, SpikeAttack,
 * RocketEngine, ShootQuantum, QuantumTunnel, ScaleChanger, ShootScaleChange, PlaceSparkNode),
 * written from the plug-in's callers. Each keeps its game values in the fields the plug-in reads and
 * a running time or result beside them; OnEnterAbility starts it and UpdateSim steps it (an
 * invisibility ends in its frame update).
 * Methods the plug-in patches are marked NoInlining, so no caller skips its patches.
 */
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

// A dash: it covers its length in a short time, then the player leaves at the leave speed.
public class Dash : MonoBehaviour
{
    public Fix dashLength = (Fix)4L;
    public Fix leaveSpeed = (Fix)12L;
    private Ability ability;
    private Fix dashTime = (Fix)0.25;
    // stand-in: where it goes, the velocity it gives and the dash time still left
    public Vec2 direction = new Vec2(Fix.One, Fix.Zero);
    public Vec2 velocity;
    public Fix timeLeft;

    private void Awake()
    {
        ability = GetComponent<Ability>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnterAbility()
    {
        timeLeft = dashTime;
        velocity = Vec2.NormalizedSafe(direction) * (dashLength / dashTime);
        Push();
    }

    public void UpdateSim(Fix simDeltaTime)
    {
        if (timeLeft <= Fix.Zero) return;
        timeLeft = timeLeft - simDeltaTime;
        if (timeLeft <= Fix.Zero) velocity = Vec2.NormalizedSafe(direction) * leaveSpeed;
        Push();
    }

    // the player using the ability moves with the dash
    void Push()
    {
        PlayerBody body = ability == null ? GetComponentInParent<PlayerBody>() : ability.PlayerBodyOf();
        if (body != null) body.selfImposedVelocity = velocity;
    }
}

// The rock: the player turns into a bouncing ball for at most maxDuration.
public class BounceBall : MonoBehaviour
{
    public Fix maxDuration = (Fix)3L;
    private Ability ability;
    internal DPhysicsCircle collisionCircle;
    // stand-in: the rock's own size, the time as a rock and whether it still is one
    private Fix size = Fix.One;
    public Fix time;
    public bool active;

    private void Awake()
    {
        ability = GetComponent<Ability>();
        collisionCircle = GetComponent<DPhysicsCircle>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnterAbility()
    {
        time = Fix.Zero;
        active = true;
    }

    // The ball keeps its collider at the rock's size while it rolls.
    public void UpdateSim(Fix simDeltaTime)
    {
        if (!active) return;
        collisionCircle.Scale = size;
        time = time + simDeltaTime;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdateSim(Fix simDeltaTime)
    {
        if (active && time >= maxDuration) ExitAbility();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExitAbility()
    {
        active = false;
        collisionCircle.Scale = size;
    }
}

// The beam: it fires for maxTime (maxTimeAir in the air) while its aim turns at angularAimSpeed.
public class Beam : MonoBehaviour
{
    public Fix angularAimSpeed = (Fix)2L;
    public Fix maxTime = (Fix)2L;
    public Fix maxTimeAir = (Fix)1.5;
    private Ability ability;
    internal AnimationData animData;
    // stand-in: the time firing, the aim angle, whether it fires and whether the player is in the air
    public Fix time;
    public Fix angle;
    public bool firing;
    public bool inAir;

    private void Awake()
    {
        ability = GetComponent<Ability>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnterAbility()
    {
        time = Fix.Zero;
        angle = Fix.Zero;
        firing = true;
    }

    public void UpdateSim(Fix simDeltaTime)
    {
        if (!firing) return;
        time = time + simDeltaTime;
        angle = angle + angularAimSpeed * simDeltaTime;
        if (time >= (inAir ? maxTimeAir : maxTime)) firing = false;
    }
}

// A spell (time stop) that goes off once it has been charged for castTime, then lasts spellDuration.
public class CastSpell : MonoBehaviour
{
    private Fix castTime = (Fix)0.5;
    internal AnimationData animData;
    // stand-in: the charge so far and whether the spell went off
    public Fix time;
    public bool cast;
    // stand-in: the time stop's own length and the time it has lasted since it went off
    public Fix spellDuration = (Fix)3L;
    public Fix spellTime;

    public void OnEnterAbility()
    {
        time = Fix.Zero;
        cast = false;
        spellTime = Fix.Zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSim(Fix simDeltaTime)
    {
        if (cast)
        {
            spellTime = spellTime + simDeltaTime;
            return;
        }
        time = time + simDeltaTime;
        if (time >= castTime) cast = true;
    }
}

// The roll: it charges for chargeTime, then rolls for dashTime.
public class Roll : MonoBehaviour
{
    private Ability ability;
    private Fix chargeTime = (Fix)0.3;
    private Fix dashTime = (Fix)0.6;
    // stand-in: the time since entered and whether it is rolling now
    public Fix time;
    public bool rolling;

    private void Awake()
    {
        ability = GetComponent<Ability>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnterAbility()
    {
        time = Fix.Zero;
        rolling = false;
    }

    public void UpdateSim(Fix simDeltaTime)
    {
        time = time + simDeltaTime;
        rolling = time >= chargeTime && time < chargeTime + dashTime;
    }
}

// Invisibility: while invisible the cooldown waits (a huge value); the player shows again after the
// invisibility's length, and the cooldown starts then: the count of the slot holding it begins again.
public class Invisibility : MonoBehaviour
{
    private InstantAbility ia;
    private Fix cooldown = (Fix)8L;
    private Fix duration = (Fix)3L;
    // stand-in: whether the player is invisible, and the sim time it ends
    public bool invisible;
    private Fix endTime;

    private void Awake()
    {
        ia = GetComponent<InstantAbility>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CastInvisibility()
    {
        invisible = true;
        endTime = Updater.SimTimeSinceLevelLoaded + duration;
        ia.SetCoolDown((Fix)10000L);
    }

    private void Update()
    {
        if (!invisible || Updater.SimTimeSinceLevelLoaded < endTime) return;
        invisible = false;
        OnInvisibiltyEnded();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnInvisibiltyEnded()
    {
        ia.SetCoolDown(cooldown);
        foreach (SlimeController slime in FindObjectsOfType<SlimeController>()) slime.RestartCooldown(ia);
    }
}

// A grappling hook's rope: its number of segments.
public class Rope : MonoBehaviour
{
    internal int nrOfSegments = 20;
}

// The grappling hook: a rope of segments set the starting separation apart; firing sets the cooldown.
public class HookshotInstant : MonoBehaviour
{
    private Fix startingSegmentSeparation = (Fix)0.5;
    internal Rope ropePrefab;
    internal PlayerInfo playerInfo;
    private bool hasHadCooldownSet;
    private InstantAbility instantAbility;
    private Fix cooldown = (Fix)2L;
    // stand-in: the length of the rope fired last
    public Fix ropeLength;

    private void Awake()
    {
        instantAbility = GetComponent<InstantAbility>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FireHook()
    {
        ropeLength = startingSegmentSeparation * (Fix)(long)ropePrefab.nrOfSegments;
        if (instantAbility != null) instantAbility.SetCoolDown(cooldown);
        hasHadCooldownSet = true;
    }
}

// The magnet gun: it holds what it caught for at most maxPullDuration.
public class MagnetGun : MonoBehaviour
{
    private enum State { Idle, Aiming, Pulling, Holding, Released }
    private State state;
    private Fix maxPullDuration = (Fix)2L;
    private Ability ability;
    internal AnimationData animData;
    // stand-in: how long it has held
    public Fix holdTime;

    private void Awake()
    {
        ability = GetComponent<Ability>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnterAbility()
    {
        state = State.Holding;
        holdTime = Fix.Zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSim(Fix simDeltaTime)
    {
        if (state != State.Holding) return;
        holdTime = holdTime + simDeltaTime;
        if (holdTime >= maxPullDuration) state = State.Released;
    }
}

// The spike ability: casting raises a spike at the player's spot.
public class Spike : MonoBehaviour
{
    private Ability ability;
    internal SpikeAttack spikePrefab;
    internal AnimationData animData;

    private void Awake()
    {
        ability = GetComponent<Ability>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SpikeAttack CastSpike()
    {
        Vec2 here = FixTransform.Of(gameObject).position;
        SpikeAttack spike = FixTransform.InstantiateFixed(spikePrefab.gameObject, here).GetComponent<SpikeAttack>();
        PlayerInfo info = ability == null ? null : ability.GetPlayerInfo();
        spike.Initialize(here, Fix.One, info == null ? -1 : info.playerId);
        return spike;
    }
}

// A raised spike: its hitbox takes the spike's scale.
public class SpikeAttack : MonoBehaviour
{
    internal DPhysicsBox hitbox;
    // stand-in: who raised it
    public int ownerId = -1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(Vec2 position, Fix scale, int ownerId)
    {
        hitbox = GetComponent<DPhysicsBox>();
        FixTransform.Of(gameObject).position = position;
        hitbox.Scale = scale;
        hitbox.Initialize();
        this.ownerId = ownerId;
    }
}

// An engine: it pushes its body with the force its curve gives for the time since it started.
public class RocketEngine : MonoBehaviour
{
    private AnimationCurveFixed ForceAnim = new AnimationCurveFixed
    {
        keys = new[]
        {
            new KeyFrameF { time = Fix.Zero, value = Fix.Zero },
            new KeyFrameF { time = (Fix)0.25, value = (Fix)30L },
            new KeyFrameF { time = (Fix)2L, value = (Fix)30L },
            new KeyFrameF { time = (Fix)2.5, value = Fix.Zero },
        },
    };
    private Fix timeSinceEngineStarted;
    private int playerId = -1;
    private BoplBody body;
    // stand-in: the way it pushes
    public Vec2 direction = new Vec2(Fix.Zero, Fix.One);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RocketEngineInit(int playerId)
    {
        this.playerId = playerId;
        timeSinceEngineStarted = Fix.Zero;
        body = GetComponentInParent<BoplBody>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSim(Fix simDeltaTime)
    {
        timeSinceEngineStarted = timeSinceEngineStarted + simDeltaTime;
        if (body == null || timeSinceEngineStarted > Tools.Duration(ForceAnim)) return;
        body.AddForceAtPosition(direction * ForceAnim.Evaluate(timeSinceEngineStarted), FixTransform.Of(gameObject).position, ForceMode2D.Force);
    }
}

// The blink gun: it blinks an object out for WallDuration, through a tunnel left in its place.
public class ShootQuantum : MonoBehaviour
{
    private Fix WallDuration = (Fix)3L;
    internal GameObject tunnelPrefab;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public QuantumTunnel BlinkObject(int playerId, GameObject target, bool delayed)
    {
        QuantumTunnel tunnel = FixTransform.InstantiateFixed(tunnelPrefab, FixTransform.Of(target).position).GetComponent<QuantumTunnel>();
        if (delayed) tunnel.DelayedInit(target, WallDuration);
        else tunnel.Init(target, WallDuration, null, false);
        return tunnel;
    }
}

// A blinked object's tunnel: the object is gone for the life span, then comes back.
public class QuantumTunnel : MonoBehaviour
{
    private GameObject target;
    private bool waiting;
    // stand-in: how long it lasts and how long it has lasted
    public Fix lifeSpan;
    public Fix age;

    // Init waits for the next step.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DelayedInit(GameObject target, Fix lifeSpan)
    {
        this.target = target;
        this.lifeSpan = lifeSpan;
        waiting = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init(GameObject target, Fix lifeSpan, Material material, bool delayed)
    {
        this.target = target;
        this.lifeSpan = lifeSpan;
        age = Fix.Zero;
        waiting = false;
        if (target != null) target.SetActive(false);
    }

    public void UpdateSim(Fix simDeltaTime)
    {
        if (waiting)
        {
            Init(target, lifeSpan, null, true);
            return;
        }
        age = age + simDeltaTime;
        if (age < lifeSpan) return;
        if (target != null) target.SetActive(true);
        Object.Destroy(gameObject);
    }
}

// What a growth or shrink ray does to what it hits: its scale changes along the curve times the multiplier.
public class ScaleChanger : MonoBehaviour
{
    public AnimationCurveFixed scaleAnimation;
    public Fix PlayerMultiplier = Fix.One;
    public Fix multiplier = Fix.One;
}

// A growth or shrink ray.
public class ShootScaleChange : MonoBehaviour
{
    public ScaleChanger ScaleChangerPrefab;
    public Fix blackHoleGrowthInverse01;
}

// The tesla coil: places spark nodes.
public class PlaceSparkNode : MonoBehaviour
{
}
