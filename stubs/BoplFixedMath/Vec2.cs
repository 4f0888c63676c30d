/*
 * Stand-in for the game's fixed-point vector Vec2 (global namespace), written from the plug-in's
 * callers: two Fix fields with sums, scaling, the squared length and a safe normalisation. The
 * length for normalising is taken in 128 bits, so long vectors do not overflow.
 */
using System;
using BoplFixedMath;

public struct Vec2
{
    public Fix x;
    public Fix y;

    public static readonly Vec2 zero = new Vec2(Fix.Zero, Fix.Zero);

    public Vec2(Fix x, Fix y)
    {
        this.x = x;
        this.y = y;
    }

    public static Fix SqrMagnitude(Vec2 v) => v.x * v.x + v.y * v.y;

    /// <summary>The vector scaled to length one; the zero vector stays zero.</summary>
    public static Vec2 NormalizedSafe(Vec2 v)
    {
        UInt128 square = (UInt128)((Int128)v.x.raw * v.x.raw) + (UInt128)((Int128)v.y.raw * v.y.raw);
        if (square == 0)
        {
            return zero;
        }
        // sqrt of the raw squares is the length in raw units (length * 2^32).
        Int128 length = (Int128)SquareRoot(square);
        return new Vec2(Divide(v.x.raw, length), Divide(v.y.raw, length));
    }

    static Fix Divide(long component, Int128 length) => Fix.FromRaw((long)(((Int128)component << 32) / length));

    // Integer square root by Newton's method, starting above the root.
    static UInt128 SquareRoot(UInt128 n)
    {
        int bits = 128 - (int)UInt128.LeadingZeroCount(n);
        UInt128 x = UInt128.One << ((bits + 1) / 2);
        while (true)
        {
            UInt128 next = (x + n / x) >> 1;
            if (next >= x)
            {
                return x;
            }
            x = next;
        }
    }

    public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.x + b.x, a.y + b.y);
    public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.x - b.x, a.y - b.y);
    public static Vec2 operator *(Vec2 v, Fix f) => new Vec2(v.x * f, v.y * f);
    public static Vec2 operator *(Fix f, Vec2 v) => new Vec2(f * v.x, f * v.y);
    public static Vec2 operator /(Vec2 v, Fix f) => new Vec2(v.x / f, v.y / f);

    public static explicit operator Vec2(UnityEngine.Vector2 v) => new Vec2((Fix)v.x, (Fix)v.y);
}
