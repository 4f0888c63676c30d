/*
 * Stand-in for the game's fixed-point number BoplFixedMath.Fix, written from the plug-in's callers:
 * a long holding the value times 2^32 (32 fractional bits). Products and quotients go through
 * Int128, so they do not overflow on the way; conversions from double round to the nearest step.
 */
using System;
using System.Globalization;

namespace BoplFixedMath
{
    /// <summary>
    /// Wraps a raw long so that arithmetic, comparison, equality and hashing all act on that raw
    /// value, while the conversions to double and float divide it by 2^32; ToString prints that
    /// double in the invariant culture.
    /// </summary>
    public readonly struct Fix : IEquatable<Fix>, IComparable<Fix>
    {
        const int FractionBits = 32;
        const double Scale = 4294967296.0; // 2^32

        internal readonly long raw;

        Fix(long raw)
        {
            this.raw = raw;
        }

        internal static Fix FromRaw(long raw) => new Fix(raw);

        public static readonly Fix Zero = new Fix(0);
        public static readonly Fix One = new Fix(1L << FractionBits);

        public static Fix operator +(Fix a, Fix b) => new Fix(a.raw + b.raw);
        public static Fix operator -(Fix a, Fix b) => new Fix(a.raw - b.raw);
        public static Fix operator -(Fix a) => new Fix(-a.raw);
        public static Fix operator *(Fix a, Fix b) => new Fix((long)(((Int128)a.raw * b.raw) >> FractionBits));
        /// <summary>Throws DivideByZeroException for a zero divisor.</summary>
        public static Fix operator /(Fix a, Fix b) => new Fix((long)(((Int128)a.raw << FractionBits) / b.raw));

        public static bool operator ==(Fix a, Fix b) => a.raw == b.raw;
        public static bool operator !=(Fix a, Fix b) => a.raw != b.raw;
        public static bool operator <(Fix a, Fix b) => a.raw < b.raw;
        public static bool operator >(Fix a, Fix b) => a.raw > b.raw;
        public static bool operator <=(Fix a, Fix b) => a.raw <= b.raw;
        public static bool operator >=(Fix a, Fix b) => a.raw >= b.raw;

        public static explicit operator Fix(long value) => new Fix(value << FractionBits);
        public static explicit operator Fix(double value) => new Fix((long)Math.Round(value * Scale));
        public static explicit operator Fix(float value) => (Fix)(double)value;
        public static explicit operator double(Fix value) => value.raw / Scale;
        public static explicit operator float(Fix value) => (float)(value.raw / Scale);

        public static Fix Min(Fix a, Fix b) => a.raw <= b.raw ? a : b;
        public static Fix Max(Fix a, Fix b) => a.raw >= b.raw ? a : b;
        public static Fix Abs(Fix value) => value.raw < 0 ? -value : value;

        public bool Equals(Fix other) => raw == other.raw;
        public override bool Equals(object obj) => obj is Fix other && raw == other.raw;
        public override int GetHashCode() => raw.GetHashCode();
        public int CompareTo(Fix other) => raw.CompareTo(other.raw);
        public override string ToString() => ((double)this).ToString(CultureInfo.InvariantCulture);
    }
}
