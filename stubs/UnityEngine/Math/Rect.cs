// Stand-in for Unity's Rect: only the members the game and the GUI stand-in use.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 2D rectangle: x, y is its top-left corner in GUI space (Y grows downwards).</summary>
    public struct Rect : IEquatable<Rect>
    {
        float m_x, m_y, m_width, m_height;

        /// <summary>A rectangle from its corner and size.</summary>
        public Rect(float x, float y, float width, float height)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
        }

        /// <summary>Left edge.</summary>
        public float x { get => m_x; set => m_x = value; }

        /// <summary>Top edge (GUI space).</summary>
        public float y { get => m_y; set => m_y = value; }

        /// <summary>Width.</summary>
        public float width { get => m_width; set => m_width = value; }

        /// <summary>Height.</summary>
        public float height { get => m_height; set => m_height = value; }

        /// <summary>Left edge; setting it keeps the right edge where it is.</summary>
        public float xMin
        {
            get => m_x;
            set { float max = xMax; m_x = value; m_width = max - m_x; }
        }

        /// <summary>Top edge; setting it keeps the bottom edge where it is.</summary>
        public float yMin
        {
            get => m_y;
            set { float max = yMax; m_y = value; m_height = max - m_y; }
        }

        /// <summary>Right edge, x + width; setting it changes the width.</summary>
        public float xMax
        {
            get => m_x + m_width;
            set => m_width = value - m_x;
        }

        /// <summary>Bottom edge, y + height; setting it changes the height.</summary>
        public float yMax
        {
            get => m_y + m_height;
            set => m_height = value - m_y;
        }

        /// <summary>Top-left corner.</summary>
        public Vector2 position
        {
            get => new Vector2(m_x, m_y);
            set { m_x = value.x; m_y = value.y; }
        }

        /// <summary>Width and height.</summary>
        public Vector2 size
        {
            get => new Vector2(m_width, m_height);
            set { m_width = value.x; m_height = value.y; }
        }

        /// <summary>Middle point; setting it moves the rectangle, keeping its size.</summary>
        public Vector2 center
        {
            get => new Vector2(m_x + m_width / 2f, m_y + m_height / 2f);
            set { m_x = value.x - m_width / 2f; m_y = value.y - m_height / 2f; }
        }

        /// <summary>True when point is inside: the left and top edges count, the right and
        /// bottom edges do not.</summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        /// <summary>A rectangle from its edges.</summary>
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        /// <summary>True when the two rectangles share some area.</summary>
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;

        /// <summary>Exact equality of corner and size.</summary>
        public static bool operator ==(Rect a, Rect b) => a.Equals(b);

        /// <summary>Inequality of corner or size.</summary>
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);

        /// <summary>Exact equality of corner and size.</summary>
        public bool Equals(Rect other)
        {
            return m_x.Equals(other.m_x) && m_y.Equals(other.m_y) && m_width.Equals(other.m_width) && m_height.Equals(other.m_height);
        }

        /// <summary>Exact equality of corner and size.</summary>
        public override bool Equals(object other) => other is Rect r && Equals(r);

        /// <summary>Hash of corner and size.</summary>
        public override int GetHashCode() => HashCode.Combine(m_x, m_y, m_width, m_height);

        /// <summary>"(x:…, y:…, width:…, height:…)" with two decimals.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_width, m_height);
        }
    }
}
