namespace RepoTV.Model
{
    /// <summary>
    /// The school AV cart under the TV Cart's CRT. Its own frame (CartPrefabBuilder turns it a
    /// quarter about y): x across 0.92, z along 0.64, y up with the floor at -0.5.
    /// </summary>
    public static class CartGeometry
    {
        /// <summary>
        /// Where the CRT stands: on the top shelf (0.36), moved 0.09 toward +z so that its depth,
        /// z -0.35..0.17, sits centred on the shelf at -0.26..0.26.
        /// </summary>
        public static readonly V3 TvOffset = new V3(0, 0.36f, 0.09f);

        const float HalfW = 0.46f, HalfD = 0.32f;

        /// <summary>The cart on the atlas: two shelves, lips round the bottom one, corner posts, casters, wheels and a strap over the TV.</summary>
        public static MeshData Build()
        {
            var m = new MeshData();
            // Shelves 0.025 thick with their tops at -0.3 and 0.36.
            m.AddBox(0, new V3(-HalfW, -0.325f, -HalfD), new V3(HalfW, -0.3f, HalfD), Atlas.Shelf);
            m.AddBox(0, new V3(-HalfW, 0.335f, -HalfD), new V3(HalfW, 0.36f, HalfD), Atlas.Shelf);
            // Lips 0.12 tall and 0.02 thick; the side ones fit between the front and back ones,
            // so no two outer faces lie in one plane.
            m.AddBox(0, new V3(-HalfW, -0.3f, HalfD - 0.02f), new V3(HalfW, -0.18f, HalfD), Atlas.Shelf);
            m.AddBox(0, new V3(-HalfW, -0.3f, -HalfD), new V3(HalfW, -0.18f, -HalfD + 0.02f), Atlas.Shelf);
            m.AddBox(0, new V3(HalfW - 0.02f, -0.3f, -HalfD + 0.02f), new V3(HalfW, -0.18f, HalfD - 0.02f), Atlas.Shelf);
            m.AddBox(0, new V3(-HalfW, -0.3f, -HalfD + 0.02f), new V3(-HalfW + 0.02f, -0.18f, HalfD - 0.02f), Atlas.Shelf);

            foreach (var sx in new[] { -1f, 1f })
            {
                foreach (var sz in new[] { -1f, 1f })
                {
                    float x = sx * 0.44f, z = sz * 0.30f;
                    // Post 0.03 square from the caster (-0.41) to under the top shelf (0.335).
                    m.AddBox(0, new V3(x - 0.015f, -0.41f, z - 0.015f), new V3(x + 0.015f, 0.335f, z + 0.015f), Atlas.Metal);
                    m.AddBox(0, new V3(x - 0.02f, -0.44f, z - 0.02f), new V3(x + 0.02f, -0.41f, z + 0.02f), Atlas.Metal);
                    // Wheel of radius 0.04 centred at -0.46, so it touches the floor at -0.5;
                    // its axle runs along z and it rolls along x.
                    m.AddCylinder(0, new V3(x, -0.46f, z - 0.01f), 0.04f, 0.02f, 16, Atlas.Rubber, Atlas.Rubber, backCap: true);
                }
            }

            // A strap 0.03 wide and 4 mm thick over the CRT's cabinet (0.72 wide, 0.505 high),
            // across the middle of its depth: cabinet z -0.15..0.17 centred at 0.01, so 0.10 here.
            var t = TvOffset;
            float z0 = t.z + 0.085f, z1 = t.z + 0.115f, top = t.y + TvGeometry.Height;
            m.AddBox(0, new V3(-0.364f, top, z0), new V3(0.364f, top + 0.004f, z1), Atlas.Rubber);
            m.AddBox(0, new V3(0.36f, t.y, z0), new V3(0.364f, top, z1), Atlas.Rubber);
            m.AddBox(0, new V3(-0.364f, t.y, z0), new V3(-0.36f, top, z1), Atlas.Rubber);
            return m;
        }
    }
}
