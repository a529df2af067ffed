// Stand-in for Unity's Color: only the members the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A colour with float red, green, blue and alpha, normally each in [0, 1].</summary>
    public struct Color : IEquatable<Color>
    {
        /// <summary>Red.</summary>
        public float r;

        /// <summary>Green.</summary>
        public float g;

        /// <summary>Blue.</summary>
        public float b;

        /// <summary>Alpha (1 is opaque).</summary>
        public float a;

        /// <summary>A colour from its four components.</summary>
        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>An opaque colour.</summary>
        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        /// <summary>Opaque white (1, 1, 1, 1).</summary>
        public static Color white => new Color(1f, 1f, 1f, 1f);

        /// <summary>Opaque black (0, 0, 0, 1).</summary>
        public static Color black => new Color(0f, 0f, 0f, 1f);

        /// <summary>From a to b by t, with t clamped to [0, 1]; alpha too.</summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        /// <summary>Component-wise sum, alpha included.</summary>
        public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);

        /// <summary>Component-wise difference, alpha included.</summary>
        public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);

        /// <summary>Component-wise product (a tint), alpha included.</summary>
        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);

        /// <summary>Every component, alpha included, scaled by d.</summary>
        public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);

        /// <summary>Every component, alpha included, scaled by d.</summary>
        public static Color operator *(float d, Color a) => a * d;

        /// <summary>Every component, alpha included, divided by d.</summary>
        public static Color operator /(Color a, float d) => new Color(a.r / d, a.g / d, a.b / d, a.a / d);

        /// <summary>True when the colours differ by less than 1e-5 (as a four-component vector).</summary>
        public static bool operator ==(Color a, Color b)
        {
            float dr = a.r - b.r, dg = a.g - b.g, db = a.b - b.b, da = a.a - b.a;
            return dr * dr + dg * dg + db * db + da * da < 1e-5f * 1e-5f;
        }

        /// <summary>False when the colours differ by less than 1e-5.</summary>
        public static bool operator !=(Color a, Color b) => !(a == b);

        /// <summary>Exact component-wise equality.</summary>
        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);

        /// <summary>Exact component-wise equality.</summary>
        public override bool Equals(object other) => other is Color c && Equals(c);

        /// <summary>Hash of the components.</summary>
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        /// <summary>"RGBA(r, g, b, a)" with three decimals.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }
}
