// Stand-in for Unity's Vector2Int: only the members the game calls.
using System;

namespace UnityEngine
{
    /// <summary>A pair of ints, used by the game as an inclusive min/max range.</summary>
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        /// <summary>X component.</summary>
        public int x;

        /// <summary>Y component.</summary>
        public int y;

        /// <summary>A vector from its two components.</summary>
        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>Component-wise equality.</summary>
        public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;

        /// <summary>Component-wise inequality.</summary>
        public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);

        /// <summary>Component-wise equality.</summary>
        public bool Equals(Vector2Int other) => this == other;

        /// <summary>Component-wise equality.</summary>
        public override bool Equals(object other) => other is Vector2Int v && this == v;

        /// <summary>Hash of the components.</summary>
        public override int GetHashCode() => HashCode.Combine(x, y);

        /// <summary>"(x, y)".</summary>
        public override string ToString() => "(" + x + ", " + y + ")";
    }
}
