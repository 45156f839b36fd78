namespace RepoTV.Model
{
    /// <summary>
    /// The 105 inch flat set: a 16:9 picture 2.32 x 1.305 m in a black panel 0.08 deep, a back
    /// housing and a stand, as FlatPrefabBuilder's colliders.
    /// </summary>
    public static class FlatGeometry
    {
        /// <summary>The panel's width: the picture's 2.32 plus a 0.03 bezel each side.</summary>
        public const float PanelW = 2.38f;

        /// <summary>
        /// The panel's top: its bottom at 0.14, a 0.10 bottom bezel that holds the controls,
        /// the 1.305 picture and a 0.035 top bezel: 0.14 + 0.10 + 1.305 + 0.035 = 1.58.
        /// </summary>
        public const float PanelTop = 1.58f;

        /// <summary>The picture's centre height: 0.24 + 1.305 / 2 = 0.8925.</summary>
        public const float ScreenCy = 0.8925f;

        internal const float FrontZ = 0.04f, Bottom = 0.14f, ScreenW = 2.32f, ScreenH = 1.305f;

        // The controls' row, in the middle of the bottom bezel (0.14..0.24).
        internal const float ControlY = 0.19f;

        /// <summary>
        /// The set: submesh 0 the body on the atlas, submesh 1 the picture with UVs 0..1.
        /// wallMounted leaves out the stand; false stands it on its base and neck.
        /// </summary>
        public static MeshData Build(bool wallMounted)
        {
            var m = new MeshData(2);
            var half = PanelW / 2;
            m.AddBox(0, new V3(-half, Bottom, -FrontZ), new V3(half, PanelTop, FrontZ), Atlas.Bezel, front: false);
            TvGeometry.AddFramedScreen(m, Atlas.Bezel, -half, half, Bottom, PanelTop, FrontZ,
                -ScreenW / 2, ScreenW / 2, ScreenCy - ScreenH / 2, ScreenCy + ScreenH / 2, 0.004f);
            // The CRT's badge at control scale, mid bezel: 0.224 x 0.056.
            m.AddBox(0, new V3(-0.112f, ControlY - 0.028f, FrontZ), new V3(0.112f, ControlY + 0.028f, FrontZ + 0.003f), Atlas.Badge);
            TvGeometry.AddSliderTrack(m, TvLayout.Flat);
            // The back housing, as its collider: (0.9, 0.56, 0.06) x 1.4 = 1.26 x 0.784 x 0.084,
            // centred at y ScreenCy - 0.07 and z -0.07.
            m.AddBox(0, new V3(-0.63f, ScreenCy - 0.07f - 0.392f, -0.112f), new V3(0.63f, ScreenCy - 0.07f + 0.392f, -0.028f), Atlas.Bezel);
            if (!wallMounted)
            {
                // Base 0.924 x 0.0336 x 0.364 on the floor; the neck 0.14 wide and 0.042 deep
                // rises from it to 0.224, into the panel's back.
                m.AddBox(0, new V3(-0.462f, 0, -0.182f), new V3(0.462f, 0.0336f, 0.182f), Atlas.Panel);
                m.AddBox(0, new V3(-0.07f, 0.0336f, -0.07f), new V3(0.07f, 0.224f, -0.028f), Atlas.Panel);
            }

            return m;
        }
    }
}
