// Stand-in for Unity's Color32: only the members the game calls.
using System;

namespace UnityEngine
{
    /// <summary>A colour with one byte each for red, green, blue and alpha.</summary>
    public struct Color32
    {
        /// <summary>Red.</summary>
        public byte r;

        /// <summary>Green.</summary>
        public byte g;

        /// <summary>Blue.</summary>
        public byte b;

        /// <summary>Alpha (255 is opaque).</summary>
        public byte a;

        /// <summary>A colour from its four bytes.</summary>
        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>Each byte divided by 255.</summary>
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        /// <summary>Each component clamped to [0, 1], times 255, rounded.</summary>
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        static byte ToByte(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255f);

        /// <summary>"RGBA(r, g, b, a)".</summary>
        public override string ToString() => "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
    }
}
