/*
 * Stand-in for the game's fixed-point physics pieces (FixTransform, IPhysicsCollider, DPhysicsCircle,
 * DPhysicsBox, DPhysicsRoundedRect, BoplBody), written from the plug-in's callers. No collision is
 * solved: a FixTransform holds an object's position, colliders hold their size times their scale,
 * and forces change a velocity by the inverse mass (a Force over one standard step, an Impulse at once).
 * Methods the plug-in patches are marked NoInlining, so no caller skips its patches.
 */
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

public class FixTransform : MonoBehaviour
{
    public Vec2 position;
    public bool IsDestroyed;
    public bool IsDuplicated;

    // A copy of the prefab, active, with its FixTransform at the position.
    public static GameObject InstantiateFixed(GameObject prefab, Vec2 position)
    {
        GameObject copy = Object.Instantiate(prefab);
        FixTransform fixTrans = copy.GetComponent<FixTransform>();
        if (fixTrans != null) fixTrans.position = position;
        copy.SetActive(true);
        return copy;
    }

    private void OnDestroy()
    {
        IsDestroyed = true;
    }

    // stand-in: the FixTransform of an object, added when it has none
    internal static FixTransform Of(GameObject item)
    {
        FixTransform fixTrans = item.GetComponent<FixTransform>();
        return fixTrans != null ? fixTrans : item.AddComponent<FixTransform>();
    }

    // stand-in: a body set up by its collider starts moving at its start velocity
    internal static void StartBody(GameObject item)
    {
        BoplBody body = item.GetComponent<BoplBody>();
        if (body != null) body.velocity = body.StartVelocity;
    }

    // stand-in: velocity change of a force on a body of that inverse mass
    internal static Vec2 Change(Vec2 force, Fix inverseMass, ForceMode2D mode)
    {
        Vec2 change = force * inverseMass;
        return mode == ForceMode2D.Impulse ? change : change * Updater.standardFixedDeltaTime;
    }
}

public interface IPhysicsCollider
{
    Fix Scale { get; set; }
    void UpdatePhysicsPositions();
}

public class DPhysicsCircle : MonoBehaviour, IPhysicsCollider
{
    public Fix radius = Fix.One;
    public Fix inverseMass = Fix.One;
    // stand-in: where the collider is and how fast it moves
    public Vec2 position;
    public Vec2 velocity;
    internal Fix startRadius = Fix.One;
    private Fix scale = Fix.One;

    public Fix Scale
    {
        get { return scale; }
        set { scale = value; radius = startRadius * value; }
    }

    // Sets the collider up from its size, its scale and its object's position; the body starts moving.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize()
    {
        radius = startRadius * scale;
        FixTransform.StartBody(gameObject);
        UpdatePhysicsPositions();
    }

    public void UpdatePhysicsPositions()
    {
        position = FixTransform.Of(gameObject).position;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddForceAtPosition(Vec2 force, Vec2 position, ForceMode2D mode)
    {
        velocity = velocity + FixTransform.Change(force, inverseMass, mode);
    }
}

// What the box and the rounded rectangle share: half sizes that follow the scale, and where the
// shape is.
public abstract class ExtentsCollider : MonoBehaviour, IPhysicsCollider
{
    public Vec2 extents = new Vec2(Fix.One, Fix.One);
    public Vec2 position;
    internal Vec2 startExtents = new Vec2(Fix.One, Fix.One);
    private Fix scale = Fix.One;

    public Fix Scale
    {
        get { return scale; }
        set { scale = value; extents = startExtents * value; }
    }

    protected void SetUp()
    {
        extents = startExtents * scale;
        FixTransform.StartBody(gameObject);
        UpdatePhysicsPositions();
    }

    public void UpdatePhysicsPositions()
    {
        position = FixTransform.Of(gameObject).position;
    }
}

public class DPhysicsBox : ExtentsCollider
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize()
    {
        SetUp();
    }
}

public class DPhysicsRoundedRect : ExtentsCollider
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize()
    {
        SetUp();
    }
}

// A moving body: its position is its FixTransform's, and forces change its velocity.
public class BoplBody : MonoBehaviour
{
    public Vec2 StartVelocity;
    // stand-in: the current velocity and inverse mass
    public Vec2 velocity;
    public Fix inverseMass = Fix.One;

    public Vec2 position
    {
        get { return FixTransform.Of(gameObject).position; }
        set { FixTransform.Of(gameObject).position = value; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddForce(Vec2 f, ForceMode2D forceMode = ForceMode2D.Force)
    {
        velocity = velocity + FixTransform.Change(f, inverseMass, forceMode);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddForceAtPosition(Vec2 f, Vec2 position, ForceMode2D forceMode = ForceMode2D.Force)
    {
        velocity = velocity + FixTransform.Change(f, inverseMass, forceMode);
    }
}
