using System;
using System.Collections.Generic;

namespace RepoTV.Model
{
    /// <summary>A point, direction or colour: x, y, z in metres in the set's frame (y up, z toward the set's front).</summary>
    public struct V3
    {
        /// <summary>Components.</summary>
        public float x, y, z;

        /// <summary>Makes a vector.</summary>
        public V3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        /// <summary>Sum.</summary>
        public static V3 operator +(V3 a, V3 b) => new V3(a.x + b.x, a.y + b.y, a.z + b.z);

        /// <summary>Difference.</summary>
        public static V3 operator -(V3 a, V3 b) => new V3(a.x - b.x, a.y - b.y, a.z - b.z);

        /// <summary>Scaled.</summary>
        public static V3 operator *(V3 a, float s) => new V3(a.x * s, a.y * s, a.z * s);

        internal static V3 Cross(V3 a, V3 b) => new V3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        internal static float Dot(V3 a, V3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        internal V3 Normalized() => this * (1 / (float)Math.Sqrt(Dot(this, this)));
    }

    /// <summary>A texture coordinate: (0, 0) is the texture's bottom-left, (1, 1) its top-right.</summary>
    public struct V2
    {
        /// <summary>Components.</summary>
        public float x, y;

        /// <summary>Makes a texture coordinate.</summary>
        public V2(float x, float y) => (this.x, this.y) = (x, y);
    }

    /// <summary>
    /// A mesh without Unity: one normal and one UV per position, and one triangle list per
    /// submesh (material slot). Triangles are wound for Unity: clockwise seen from the side they
    /// face, which in these raw coordinates means cross(b - a, c - a) points along the normal.
    /// </summary>
    public class MeshData
    {
        /// <summary>Vertex positions.</summary>
        public List<V3> Positions { get; } = new List<V3>();

        /// <summary>Vertex normals, one per position.</summary>
        public List<V3> Normals { get; } = new List<V3>();

        /// <summary>Vertex UVs, one per position.</summary>
        public List<V2> Uvs { get; } = new List<V2>();

        /// <summary>Triangle vertex indices, three per triangle, one list per submesh.</summary>
        public List<int>[] Submeshes { get; }

        /// <summary>An empty mesh with the given number of submeshes.</summary>
        public MeshData(int submeshCount = 1)
        {
            Submeshes = new List<int>[submeshCount];
            for (var i = 0; i < submeshCount; i++)
            {
                Submeshes[i] = new List<int>();
            }
        }

        int Vert(V3 p, V3 n, V2 uv)
        {
            Positions.Add(p);
            Normals.Add(n);
            Uvs.Add(uv);
            return Positions.Count - 1;
        }

        // Adds a triangle, turned if needed so that its front is the side n points to.
        void Tri(int sub, int a, int b, int c, V3 n)
        {
            var cross = V3.Cross(Positions[b] - Positions[a], Positions[c] - Positions[a]);
            Submeshes[sub].AddRange(V3.Dot(cross, n) >= 0 ? new[] { a, b, c } : new[] { a, c, b });
        }

        /// <summary>
        /// A rectangle around centre c with half-extent vectors right and up, as a viewer in front
        /// of it sees them; it faces cross(up, right). The tile's s runs s0..s1 from left to right
        /// and t runs t0..t1 from bottom to top, so text and pictures read the right way round.
        /// For a face toward +z, right is -x: the viewer stands at +z looking back at the set.
        /// </summary>
        internal void AddRect(int sub, V3 c, V3 right, V3 up, Tile tile, float s0 = 0, float s1 = 1, float t0 = 0, float t1 = 1)
        {
            var n = V3.Cross(up, right).Normalized();
            var bl = Vert(c - right - up, n, tile.Uv(s0, t0));
            var tl = Vert(c - right + up, n, tile.Uv(s0, t1));
            var tr = Vert(c + right + up, n, tile.Uv(s1, t1));
            var br = Vert(c + right - up, n, tile.Uv(s1, t0));
            Tri(sub, bl, tl, tr, n);
            Tri(sub, bl, tr, br, n);
        }

        /// <summary>
        /// A front-facing (+z) rectangle x0..x1, y0..y1 at depth z, textured as part of a larger
        /// face fx0..fx1, fy0..fy1 that the tile spans once, so neighbouring pieces line up.
        /// </summary>
        internal void AddFront(int sub, Tile tile, float x0, float x1, float y0, float y1, float z,
            float fx0, float fx1, float fy0, float fy1)
        {
            // Seen from the front +x is on the left, so s grows toward -x: x = fx1 gives s = 0.
            AddRect(sub, new V3((x0 + x1) / 2, (y0 + y1) / 2, z), new V3(-(x1 - x0) / 2, 0, 0), new V3(0, (y1 - y0) / 2, 0), tile,
                (fx1 - x1) / (fx1 - fx0), (fx1 - x0) / (fx1 - fx0), (y0 - fy0) / (fy1 - fy0), (y1 - fy0) / (fy1 - fy0));
        }

        /// <summary>An axis-aligned box from min to max; each face spans the whole tile. front: false leaves out the +z face.</summary>
        internal void AddBox(int sub, V3 min, V3 max, Tile tile, bool front = true)
        {
            var c = (min + max) * 0.5f;
            var h = (max - min) * 0.5f;
            if (front)
            {
                AddRect(sub, new V3(c.x, c.y, max.z), new V3(-h.x, 0, 0), new V3(0, h.y, 0), tile);
            }

            AddRect(sub, new V3(c.x, c.y, min.z), new V3(h.x, 0, 0), new V3(0, h.y, 0), tile);
            AddRect(sub, new V3(max.x, c.y, c.z), new V3(0, 0, h.z), new V3(0, h.y, 0), tile);
            AddRect(sub, new V3(min.x, c.y, c.z), new V3(0, 0, -h.z), new V3(0, h.y, 0), tile);
            AddRect(sub, new V3(c.x, max.y, c.z), new V3(-h.x, 0, 0), new V3(0, 0, -h.z), tile);
            AddRect(sub, new V3(c.x, min.y, c.z), new V3(-h.x, 0, 0), new V3(0, 0, h.z), tile);
        }

        /// <summary>
        /// A cylinder along +z from back to back + depth: smooth sides on the side tile and a
        /// front cap that shows the cap tile's inscribed circle (the tile's top toward +y).
        /// backCap also closes the back, for parts seen from both sides such as wheels.
        /// </summary>
        internal void AddCylinder(int sub, V3 back, float r, float depth, int segments, Tile cap, Tile side, bool backCap = false)
        {
            var d = new V3(0, 0, depth);
            V3 fwd = new V3(0, 0, 1), rev = new V3(0, 0, -1);
            var mid = Vert(back + d, fwd, cap.Uv(0.5f, 0.5f));
            var midBack = backCap ? Vert(back, rev, cap.Uv(0.5f, 0.5f)) : -1;
            for (var i = 0; i < segments; i++)
            {
                double a0 = 2 * Math.PI * i / segments, a1 = 2 * Math.PI * (i + 1) / segments;
                V3 d0 = new V3((float)Math.Cos(a0), (float)Math.Sin(a0), 0), d1 = new V3((float)Math.Cos(a1), (float)Math.Sin(a1), 0);
                float s0 = (float)i / segments, s1 = (float)(i + 1) / segments;
                V3 p0 = back + d0 * r, p1 = back + d1 * r;
                var n = (d0 + d1).Normalized();
                var e = Vert(p0, d0, side.Uv(s0, 0));
                var f = Vert(p0 + d, d0, side.Uv(s0, 1));
                var g = Vert(p1 + d, d1, side.Uv(s1, 1));
                var h = Vert(p1, d1, side.Uv(s1, 0));
                Tri(sub, e, f, g, n);
                Tri(sub, e, g, h, n);
                // Seen from the front +x is the viewer's left, so the cap's s is 0.5 - x / 2r; from
                // the back it is the other way round.
                Tri(sub, mid, Vert(p0 + d, fwd, cap.Uv(0.5f - d0.x / 2, 0.5f + d0.y / 2)), Vert(p1 + d, fwd, cap.Uv(0.5f - d1.x / 2, 0.5f + d1.y / 2)), fwd);
                if (backCap)
                {
                    Tri(sub, midBack, Vert(p0, rev, cap.Uv(0.5f + d0.x / 2, 0.5f + d0.y / 2)), Vert(p1, rev, cap.Uv(0.5f + d1.x / 2, 0.5f + d1.y / 2)), rev);
                }
            }
        }
    }
}
