/*
 * text divides a value by its unit and writes it in decimal, and signed adds a plus sign to
 * positives. read parses the written form and multiplies back by the unit. whole rounds to an int,
 * clamping first. AtLeast is a BepInEx config bound that replaces a value below the minimum with
 * the minimum.
 */
using System;
using System.Globalization;

namespace SuperBoplBattle {
    // Writes and reads option numbers in a given unit, without the rounding noise of doubles.
    public static class Numbers {
        /// <summary>
        /// Up to 28 decimal places, with trailing zeros dropped.
        /// </summary>
        private const string pattern = "0.############################";

        public static string text(double value, double unit) {
            try {
                // Decimal division makes unit steps exact; e.g. 0.25 with unit 0.01 gives "25".
                decimal scaled = (decimal) value / (decimal) unit;
                return scaled.ToString(pattern, CultureInfo.InvariantCulture);
            } catch (OverflowException) {
                // Values a decimal cannot hold, such as NaN, infinity or very large magnitudes,
                // fall back to plain double formatting.
                return (value / unit).ToString(CultureInfo.InvariantCulture);
            }
        }

        public static string signed(double value, double unit) {
            string written = text(value, unit);
            // Zero, negatives and NaN get no plus sign; negatives already carry their minus.
            if (!(value > 0)) {
                return written;
            }
            return "+" + written;
        }

        // Accepts a comma as the decimal point and ignores a trailing x, s or percent sign.
        public static bool read(string text, double unit, out double value) {
            value = 0;
            if (text == null) {
                return false;
            }
            decimal parsed;
            // Example: " 1,5x " becomes "1.5", and with unit 0.01 gives 0.015. Float style also
            // accepts a sign and an exponent.
            if (!decimal.TryParse(text.Trim().Replace(',', '.').TrimEnd('x', 'X', 's', 'S', '%').Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)) {
                return false;
            }
            try {
                value = (double) (parsed * (decimal) unit);
            } catch (OverflowException) {
                return false;
            }
            return true;
        }

        public static int whole(double value) {
            if (double.IsNaN(value)) {
                return 0;
            }
            // Clamping before the cast keeps it in range, so infinity becomes int.MinValue or
            // int.MaxValue; midpoints round away from zero, so 2.5 gives 3 and -2.5 gives -3.
            return (int) Math.Round(Math.Max(int.MinValue, Math.Min(int.MaxValue, value)), MidpointRounding.AwayFromZero);
        }
    }

    public class AtLeast<T> : BepInEx.Configuration.AcceptableValueBase where T : IComparable {
        private readonly T minimum;

        public AtLeast(T minimum) : base(typeof(T)) {
            this.minimum = minimum;
        }

        public override object Clamp(object value) {
            // A value of the wrong type also fails IsValid and is replaced by the minimum.
            if (IsValid(value)) {
                return value;
            }
            return minimum;
        }

        public override bool IsValid(object value) {
            // The type must match T exactly, so a boxed int does not pass as a long.
            return value is T && ((T) value).CompareTo(minimum) >= 0;
        }

        public override string ToDescriptionString() {
            return "# Acceptable value range: From " + Convert.ToString(minimum, CultureInfo.InvariantCulture);
        }
    }
}
