// Stand-in for Unity's Ray: an origin and a unit direction, for the physics stand-in.
namespace UnityEngine
{
    /// <summary>A half-line from origin along direction (always kept at length 1).</summary>
    public struct Ray
    {
        Vector3 m_origin, m_direction;

        /// <summary>A ray from origin along direction; direction is normalised.</summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            m_origin = origin;
            m_direction = direction.normalized;
        }

        /// <summary>Start point.</summary>
        public Vector3 origin { get => m_origin; set => m_origin = value; }

        /// <summary>Unit direction; a set value is normalised.</summary>
        public Vector3 direction { get => m_direction; set => m_direction = value.normalized; }

        /// <summary>The point distance units along the ray.</summary>
        public Vector3 GetPoint(float distance) => m_origin + m_direction * distance;

        /// <summary>"Origin: (…), Dir: (…)".</summary>
        public override string ToString() => "Origin: " + m_origin + ", Dir: " + m_direction;
    }
}
