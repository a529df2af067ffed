using System.Collections.Generic;
using UnityEngine;

namespace Cottage
{
    // Cubes are the enemy of photographs. A procedural replacement: the same box, but with a sliver
    // of bevel cut along every edge and every corner, so the light has something to catch.
    //
    // Six quads for the faces (explicit UVs, so texture scale stays as it was), twelve strips for
    // the bevelled edges, eight triangles for the corners. The bevel only ever *retreats* inside the box.
    public static class BevelBox
    {
        public static Mesh Mesh(Vector3 size, float bevel, bool unitUV = false)
        {
            // A mirrored (negative) scale yields the same mesh as the positive one.
            size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
            // Size and bevel are rounded to four decimals, so near-equal boxes share one mesh. A
            // cached mesh destroyed elsewhere compares equal to null and is built again.
            var key = (Round(size), Mathf.Round(bevel * 1e4f) / 1e4f, unitUV);
            if (cache.TryGetValue(key, out var cached) && cached != null)
            {
                return cached;
            }

            Vector3 h = size * 0.5f;
            // At most 45% of the smallest half-size, so the inner box keeps a width: a 1 × 0.2 × 1
            // box allows a bevel of 0.045. A negative bevel becomes 0.
            float b = Mathf.Clamp(bevel, 0f, Mathf.Min(h.x, h.y, h.z) * 0.45f);

            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();

            // A point on the inner box, pushed out to the full size along one axis.
            Vector3 P(int axis, Vector3 w)
            {
                // The inner box is the half-size less the bevel on every axis; only the chosen
                // axis reaches the full half-size.
                var point = new Vector3(w.x * (h.x - b), w.y * (h.y - b), w.z * (h.z - b));
                point[axis] = w[axis] * h[axis];
                return point;
            }

            // A convex polygon, corrected so its triangles always face outwards.
            void Poly(Vector3 normal, Vector3[] pts)
            {
                normal.Normalize();
                // Callers may list points in either winding. The order is reversed when their
                // cross product points against the normal.
                var n = Vector3.Cross(pts[1] - pts[0], pts[2] - pts[0]);
                if (Vector3.Dot(n, normal) < 0)
                {
                    System.Array.Reverse(pts);
                }
                // Each polygon gets its own vertices, so every face, strip and corner is
                // flat-shaded with hard edges.
                int first = verts.Count;
                foreach (var p in pts)
                {
                    verts.Add(p);
                    norms.Add(normal);
                    uvs.Add(UV(p, normal, size, unitUV));
                }
                // Fan triangulation, valid only for convex polygons: a quad gives two triangles, a
                // corner one.
                for (int i = 1; i < pts.Length - 1; i++)
                {
                    tris.Add(first);
                    tris.Add(first + i);
                    tris.Add(first + i + 1);
                }
            }

            // The six faces.
            for (int axis = 0; axis < 3; axis++)
            {
                int u = (axis + 1) % 3, v = (axis + 2) % 3;
                for (int s = -1; s <= 1; s += 2)
                {
                    var n = Vector3.zero;
                    n[axis] = s;
                    Vector3 Corner(int su, int sv) { var w = Vector3.zero; w[axis] = s; w[u] = su; w[v] = sv; return w; }
                    Poly(n, new[] { P(axis, Corner(-1, -1)), P(axis, Corner(1, -1)), P(axis, Corner(1, 1)), P(axis, Corner(-1, 1)) });
                }
            }

            // The twelve bevelled edges: a long thin quad joining two faces.
            if (b > 1e-4f)
            {
                // With a negligible bevel only the six faces are built, and they meet at the edges
                // like a plain cube.
                for (int e = 0; e < 3; e++)
                {
                    int a1 = (e + 1) % 3, a2 = (e + 2) % 3;
                    for (int s1 = -1; s1 <= 1; s1 += 2)
                    {
                        for (int s2 = -1; s2 <= 1; s2 += 2)
                        {
                            var n = Vector3.zero;
                            n[a1] = s1;
                            n[a2] = s2;
                            Vector3 Edge(int se) { var w = Vector3.zero; w[e] = se; w[a1] = s1; w[a2] = s2; return w; }
                            // Each strip runs along axis e, from the edge of face a1 to the
                            // matching edge of face a2.
                            Poly(n, new[] { P(a1, Edge(-1)), P(a1, Edge(1)),
                                            P(a2, Edge(1)), P(a2, Edge(-1)) });
                        }
                    }
                }
            }

            // The eight corners: a triangle facing out diagonally.
            if (b > 1e-4f)
            {
                for (int sx = -1; sx <= 1; sx += 2)
                {
                    for (int sy = -1; sy <= 1; sy += 2)
                    {
                        for (int sz = -1; sz <= 1; sz += 2)
                        {
                            var n = new Vector3(sx, sy, sz);
                            // Joins the corners of the three faces meeting here. With a bevel the
                            // mesh has 24 + 48 + 24 = 96 vertices and 44 triangles.
                            Poly(n, new[] { P(0, n), P(1, n), P(2, n) });
                        }
                    }
                }
            }

            var mesh = new Mesh { name = $"BevelBox {size.x:0.###}x{size.y:0.###}x{size.z:0.###} b{b:0.###}" };
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            // Tangents need the normals and UVs set first.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            // A cached mesh is shared by every box of that size and stays for the life of the
            // program.
            cache[key] = mesh;
            return mesh;
        }

        // Swaps the Cube mesh of a finished box for the bevelled one, in place.
        public static void ReplaceCube(GameObject go, float bevel, bool unitUV = false)
        {
            var tr = go.transform;
            // The scale is baked into the mesh and the transform set to one.
            var scale = tr.localScale;
            var mf = go.GetComponent<MeshFilter>();
            if (mf == null)
            {
                return;
            }
            // The box collider has to keep its size once the scale is reset to one; we rebuild it from the old.
            var oldCol = go.GetComponent<BoxCollider>();
            // Read before the scale reset. Collider values are local, so a size of 1 under scale
            // (2, 1, 0.5) becomes (2, 1, 0.5).
            var center = oldCol != null ? Vector3.Scale(oldCol.center, scale) : Vector3.zero;
            var size = oldCol != null ? Vector3.Scale(oldCol.size, scale) : Vector3.zero;

            tr.localScale = Vector3.one;
            mf.sharedMesh = Mesh(scale, bevel, unitUV);
            if (oldCol != null)
            {
                oldCol.center = center;
                oldCol.size = size;
            }
        }

        static readonly Dictionary<(Vector3, float, bool), Mesh> cache = new Dictionary<(Vector3, float, bool), Mesh>();

        // Texture coordinates on world dimensions – the texture keeps the scale it has on a cube.
        static Vector2 UV(Vector3 p, Vector3 n, Vector3 size, bool unit)
        {
            var an = new Vector3(Mathf.Abs(n.x), Mathf.Abs(n.y), Mathf.Abs(n.z));
            Vector2 uv;
            Vector2 dim;
            // The strongest normal component picks the projection. Ties go to x, then y, so corner
            // triangles use the x-facing projection.
            if (an.x >= an.y && an.x >= an.z)
            {
                // Sign flips keep the texture unmirrored on opposite faces.
                uv = new Vector2(n.x > 0 ? -p.z : p.z, p.y);
                dim = new Vector2(size.z, size.y);
            }
            else if (an.y >= an.z)
            {
                uv = new Vector2(p.x, n.y > 0 ? p.z : -p.z);
                dim = new Vector2(size.x, size.z);
            }
            else
            {
                uv = new Vector2(n.z > 0 ? p.x : -p.x, p.y);
                dim = new Vector2(size.x, size.y);
            }
            // Unit mode maps each face from −half to +half onto 0–1. The 1e-4 floor avoids
            // dividing by a zero size.
            return unit ? new Vector2(uv.x / Mathf.Max(1e-4f, dim.x) + 0.5f, uv.y / Mathf.Max(1e-4f, dim.y) + 0.5f) : uv;
        }

        static Vector3 Round(Vector3 v) => new Vector3(Mathf.Round(v.x * 1e4f), Mathf.Round(v.y * 1e4f), Mathf.Round(v.z * 1e4f)) / 1e4f;
    }
}
