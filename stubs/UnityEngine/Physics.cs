// Stand-in for Unity's physics: colliders by their world-space bounds, the ray and overlap
// queries the game makes, trigger messages, and a character controller that walks on floors.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Whether a query reports trigger colliders.</summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>Which sides a character controller touched while moving.</summary>
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// <summary>What a ray struck.</summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider?.transform;
    }

    /// <summary>A set of layers, one bit a layer.</summary>
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        /// <summary>The engine's built-in layers; the game makes none of its own.</summary>
        public static int NameToLayer(string name)
            => name == "Default" ? 0 : name == "TransparentFX" ? 1 : name == "Ignore Raycast" ? 2 : name == "Water" ? 4 : name == "UI" ? 5 : -1;
    }

    /// <summary>A shape that rays and the player collide with, by its world-space bounds.</summary>
    public abstract class Collider : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set => enabledValue = value;
        }

        public bool isTrigger;

        /// <summary>The box in the world that the shape fills.</summary>
        public abstract Bounds bounds { get; }

        internal bool Live => !destroyed && enabledValue && gameObject.activeInHierarchy;

        /// <summary>The point of the bounds nearest to a point.</summary>
        public Vector3 ClosestPoint(Vector3 p)
        {
            var b = bounds;
            return new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y), Mathf.Clamp(p.z, b.min.z, b.max.z));
        }

        /// <summary>The box around a local box, through the transform.</summary>
        protected Bounds WorldBox(Vector3 localCenter, Vector3 localSize)
        {
            var h = localSize * 0.5f;
            var b = new Bounds(transform.TransformPoint(localCenter), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(localCenter + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => WorldBox(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds => WorldBox(center, Vector3.one * (radius * 2f));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>The long axis: 0 is x, 1 is y, 2 is z.</summary>
        public int direction = 1;

        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * (radius * 2f);
                size[direction] = Mathf.Max(height, radius * 2f);
                return WorldBox(center, size);
            }
        }
    }

    /// <summary>A collider shaped by a mesh: the stand-in uses the mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        public override Bounds bounds => sharedMesh == null ? new Bounds(transform.position, Vector3.zero) : WorldBox(sharedMesh.bounds.center, sharedMesh.bounds.size);
    }

    /// <summary>The player's capsule: Move walks it, stopped by solid colliders and held up by floors.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        public float slopeLimit = 45f;
        public float skinWidth = 0.08f;
        public float minMoveDistance;

        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        public override Bounds bounds => WorldBox(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        /// <summary>Moves across, then up or down: a solid in the way stops that part of the move, and a floor holds the feet up.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            Vector3 start = transform.position;
            var across = new Vector3(motion.x, 0f, motion.z);
            if (across.sqrMagnitude > 0f)
            {
                transform.position = start + across;
                if (Blocked()) { transform.position = start; flags |= CollisionFlags.Sides; }
            }
            isGrounded = false;
            if (motion.y != 0f)
            {
                Vector3 before = transform.position;
                float feet = bounds.min.y;
                float floor = Floor(feet + stepOffset);
                float target = feet + motion.y;
                if (motion.y < 0f && target <= floor)
                {
                    transform.position = before + Vector3.up * (floor - feet);
                    isGrounded = true;
                    flags |= CollisionFlags.Below;
                }
                else
                {
                    transform.position = before + Vector3.up * motion.y;
                    if (motion.y > 0f && Blocked()) { transform.position = before; flags |= CollisionFlags.Above; }
                }
            }
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }

        /// <summary>The top of the highest solid under the capsule, below the given height.</summary>
        float Floor(float below)
        {
            var b = bounds;
            float best = float.NegativeInfinity;
            foreach (var c in Physics.Solids(this))
            {
                var o = c.bounds;
                if (o.max.y > below || o.max.x <= b.min.x || o.min.x >= b.max.x || o.max.z <= b.min.z || o.min.z >= b.max.z) continue;
                best = Mathf.Max(best, o.max.y);
            }
            return best;
        }

        /// <summary>A solid overlaps the capsule above its step height.</summary>
        bool Blocked()
        {
            var b = bounds;
            foreach (var c in Physics.Solids(this))
            {
                var o = c.bounds;
                if (o.max.y <= b.min.y + stepOffset || o.min.y >= b.max.y) continue;
                if (o.max.x > b.min.x && o.min.x < b.max.x && o.max.z > b.min.z && o.min.z < b.max.z) return true;
            }
            return false;
        }
    }

    /// <summary>The queries of the physics world.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>Stops two colliders blocking each other; rays still see both.</summary>
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        /// <summary>The solid colliders that block a mover, less its own and those it ignores.</summary>
        internal static IEnumerable<Collider> Solids(Collider mover)
            => Engine.Colliders.Where(c => c != mover && c.Live && !c.isTrigger && !ignored.Contains((mover, c)) && !c.transform.IsChildOf(mover.transform));

        static bool Counts(Collider c, int mask, QueryTriggerInteraction q)
        {
            if (!c.Live || (mask & (1 << c.gameObject.layer)) == 0) return false;
            // As in the engine's default settings, only Ignore leaves triggers out.
            return q != QueryTriggerInteraction.Ignore || !c.isTrigger;
        }

        /// <summary>Every hit along the ray, nearest first; a collider that holds the ray's origin is not hit.</summary>
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            var ray = new Ray(origin, direction);
            foreach (var c in Engine.Colliders.ToArray())
            {
                if (!Counts(c, mask, q)) continue;
                var b = c.bounds;
                if (b.Contains(origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) continue;
                var point = ray.GetPoint(d);
                hits.Add(new RaycastHit { point = point, distance = d, collider = c, normal = Normal(b, point) });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>The outward normal of the face of the box the point lies on.</summary>
        static Vector3 Normal(Bounds b, Vector3 p)
        {
            var local = p - b.center;
            var e = b.extents;
            float dx = e.x > 0f ? Mathf.Abs(local.x) / e.x : 0f, dy = e.y > 0f ? Mathf.Abs(local.y) / e.y : 0f, dz = e.z > 0f ? Mathf.Abs(local.z) / e.z : 0f;
            if (dy >= dx && dy >= dz) return new Vector3(0f, Mathf.Sign(local.y), 0f);
            if (dx >= dz) return new Vector3(Mathf.Sign(local.x), 0f, 0f);
            return new Vector3(0f, 0f, Mathf.Sign(local.z));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        /// <summary>Fills the array with hits, as many as fit, and says how many.</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = Mathf.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        /// <summary>The colliders whose bounds come within the radius of the segment between the two points.</summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (var c in Engine.Colliders.ToArray())
            {
                if (!Counts(c, layerMask, queryTriggerInteraction)) continue;
                var b = c.bounds;
                // The segment is sampled finely enough for a person-sized capsule.
                for (int i = 0; i <= 8; i++)
                {
                    var p = Vector3.Lerp(point0, point1, i / 8f);
                    if ((c.ClosestPoint(p) - p).sqrMagnitude <= radius * radius) { found.Add(c); break; }
                }
            }
            return found.ToArray();
        }

        /// <summary>Sends trigger messages between trigger colliders and the character controllers inside them.</summary>
        internal static void StepTriggers(Action<Collider, Collider, string> send)
        {
            var now = new HashSet<(Collider, Collider)>();
            var movers = Engine.Colliders.OfType<CharacterController>().Where(c => c.Live).ToArray();
            foreach (var t in Engine.Colliders.ToArray())
            {
                if (!t.isTrigger || !t.Live) continue;
                foreach (var m in movers)
                    if (t.bounds.Intersects(m.bounds)) now.Add((t, m));
            }
            foreach (var pair in now)
                send(pair.Item1, pair.Item2, touching.Contains(pair) ? "Stay" : "Enter");
            foreach (var pair in touching.ToArray())
                if (!now.Contains(pair) && pair.Item1) send(pair.Item1, pair.Item2, "Exit");
            touching.Clear();
            touching.UnionWith(now);
        }
    }
}
