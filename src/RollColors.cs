/*
 * Turns a rolled value and its configured range into a hex color for rich text. position places
 * the value on a log scale from 0 (best) to 1 (worst), with 0.5 at a neutral point, and at blends
 * five anchor colors across that scale in quarter steps.
 */
using System;
using UnityEngine;

namespace SuperBoplBattle
{
    // Maps a rolled value against its configured minimum and maximum onto one shared scale,
    // from cyan for the best end to red for the worst, whether lower or higher is better
    // for that value.
    public static class RollColors
    {
        static readonly Color best = new Color(0f, 0.95f, 1f, 1f);
        static readonly Color good = new Color(0.25f, 1f, 0.3f, 1f);
        static readonly Color normal = new Color(1f, 0.9f, 0.1f, 1f);
        static readonly Color bad = new Color(1f, 0.6f, 0.15f, 1f);
        static readonly Color worst = new Color(1f, 0.3f, 0.25f, 1f);

        /// <summary>
        /// Returns six hex digits, RRGGBB, with no leading '#'. RollRow adds the '#' when it builds
        /// the color tag.
        /// </summary>
        public static string hex(double value, double low, double high, bool higherBetter)
        {
            return ColorUtility.ToHtmlStringRGB(color(value, low, high, higherBetter));
        }

        public static Color color(double value, double low, double high, bool higherBetter)
        {
            return at((float)position(value, low, high, higherBetter));
        }

        /// <summary>
        /// Each quarter of t blends two neighbouring anchors. For example, t 0.6 blends normal
        /// toward bad by 0.4. Color.Lerp clamps its factor, so any t past 1 gives worst.
        /// </summary>
        public static Color at(float t)
        {
            if (t < 0.25f) return Color.Lerp(best, good, t * 4f);
            if (t < 0.5f) return Color.Lerp(good, normal, (t - 0.25f) * 4f);
            if (t < 0.75f) return Color.Lerp(normal, bad, (t - 0.5f) * 4f);
            return Color.Lerp(bad, worst, (t - 0.75f) * 4f);
        }

        // The floor keeps zero finite, since log(0) diverges.
        const double floor = 0.05;

        /// <summary>
        /// Worked example: a range of 0.5 to 2 where lower is better gives a = -0.693, b = 0.693,
        /// neutral 0 and sign -1. A value of 0.5 gives delta 0.693 over a span of 0.693, so it
        /// returns 0 (best); a value of 2 returns 1 (worst).
        /// </summary>
        static double position(double value, double low, double high, bool higherBetter)
        {
            double x = Math.Log(Math.Max(value, floor));
            double a = Math.Log(Math.Max(Math.Min(low, high), floor));
            double b = Math.Log(Math.Max(Math.Max(low, high), floor));
            double sign = higherBetter ? 1 : -1;
            double good = higherBetter ? b : a;
            double bad = higherBetter ? a : b;
            // A log of 0 is a multiplier of 1x, so a range that contains 1x centres on it. Any
            // other range centres on its geometric middle.
            double neutral = (a <= 0 && b >= 0) ? 0 : (a + b) / 2;

            double delta = (x - neutral) * sign;
            if (delta > 0)
            {
                double span = (good - neutral) * sign;
                // The span is near zero when the good end sits on the neutral point, for example
                // when both bounds are equal, and then the middle color is used.
                if (span <= 1e-9) return 0.5;
                return clamp(0.5 * (1 - delta / span));
            }
            if (delta < 0)
            {
                double span = (neutral - bad) * sign;
                if (span <= 1e-9) return 0.5;
                return clamp(0.5 + 0.5 * (-delta) / span);
            }
            return 0.5;
        }

        static double clamp(double value)
        {
            return Math.Max(0, Math.Min(1, value));
        }
    }
}
