// Stand-in for Unity's Bounds: the members the game calls, and the tests the physics stand-in needs.
using System;

namespace UnityEngine
{
    /// <summary>An axis-aligned box, kept as its centre and half-size.</summary>
    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 m_center, m_extents;

        /// <summary>A box from its centre and full size.</summary>
        public Bounds(Vector3 center, Vector3 size)
        {
            m_center = center;
            m_extents = size * 0.5f;
        }

        /// <summary>Middle of the box.</summary>
        public Vector3 center { get => m_center; set => m_center = value; }

        /// <summary>Full size, twice the extents.</summary>
        public Vector3 size { get => m_extents * 2f; set => m_extents = value * 0.5f; }

        /// <summary>Half the size.</summary>
        public Vector3 extents { get => m_extents; set => m_extents = value; }

        /// <summary>Lowest corner, center − extents; setting it keeps max.</summary>
        public Vector3 min
        {
            get => m_center - m_extents;
            set => SetMinMax(value, max);
        }

        /// <summary>Highest corner, center + extents; setting it keeps min.</summary>
        public Vector3 max
        {
            get => m_center + m_extents;
            set => SetMinMax(min, value);
        }

        /// <summary>Makes the box span from min to max.</summary>
        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_extents = (max - min) * 0.5f;
            m_center = min + m_extents;
        }

        /// <summary>Grows the box just enough to hold point.</summary>
        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            SetMinMax(
                new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
                new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
        }

        /// <summary>Grows the box just enough to hold the other box.</summary>
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        /// <summary>Adds amount to the size on every axis (amount / 2 on each side).</summary>
        public void Expand(float amount)
        {
            float h = amount * 0.5f;
            m_extents += new Vector3(h, h, h);
        }

        /// <summary>True when point is inside or on the surface.</summary>
        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y
                && point.z >= lo.z && point.z <= hi.z;
        }

        /// <summary>True when the boxes overlap or touch.</summary>
        public bool Intersects(Bounds bounds)
        {
            Vector3 lo = min, hi = max, olo = bounds.min, ohi = bounds.max;
            return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y
                && lo.z <= ohi.z && hi.z >= olo.z;
        }

        /// <summary>The point of the box nearest to point (point itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(
                Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
        }

        /// <summary>True when the ray's line meets the box ahead of its origin or around it.
        /// distance is where the ray enters the box, measured along its (unit) direction:
        /// negative when the origin is already inside; 0 when it misses.</summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            // Slab test: the ray is inside the box between the largest entry and the smallest
            // exit over the three axes.
            Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = o[axis], da = d[axis], la = lo[axis], ha = hi[axis];
                if (Math.Abs(da) < 1e-12f)
                {
                    // Parallel to this slab: it is inside for all t or for none.
                    if (oa < la || oa > ha) return false;
                    continue;
                }
                float t1 = (la - oa) / da, t2 = (ha - oa) / da;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear) tNear = t1;
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar || tFar < 0f) return false;
            }
            distance = tNear;
            return true;
        }

        /// <summary>True when centre and extents are equal (Vector3's approximate ==).</summary>
        public static bool operator ==(Bounds a, Bounds b) => a.m_center == b.m_center && a.m_extents == b.m_extents;

        /// <summary>False when centre and extents are equal.</summary>
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);

        /// <summary>Exact equality of centre and extents.</summary>
        public bool Equals(Bounds other) => m_center.Equals(other.m_center) && m_extents.Equals(other.m_extents);

        /// <summary>Exact equality of centre and extents.</summary>
        public override bool Equals(object other) => other is Bounds b && Equals(b);

        /// <summary>Hash of centre and extents.</summary>
        public override int GetHashCode() => HashCode.Combine(m_center, m_extents);

        /// <summary>"Center: (…), Extents: (…)".</summary>
        public override string ToString() => "Center: " + m_center + ", Extents: " + m_extents;
    }
}
