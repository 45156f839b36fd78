namespace RepoTV.Model
{
    /// <summary>
    /// The CRT set and the parts every set shares. Frame: metres, y up from the floor, +z out of
    /// the screen; seen from the front, +x is on the viewer's left.
    /// </summary>
    public static class TvGeometry
    {
        /// <summary>The picture tube's centre height; the screen is centred on it.</summary>
        public const float BodyCenterY = 0.28f;

        /// <summary>The controls a player can aim at and use.</summary>
        public enum Control
        {
            /// <summary>Next video.</summary>
            ChannelUp,
            /// <summary>Previous video.</summary>
            ChannelDown,
            /// <summary>Volume knob, turned with the scroll wheel.</summary>
            Volume,
            /// <summary>Power button.</summary>
            Power,
            /// <summary>Brightness slider, moved with the scroll wheel.</summary>
            Brightness,
            /// <summary>Random switch with its lever.</summary>
            Shuffle,
        }

        // The cabinet, as TvPrefabBuilder's body collider: 0.72 x 0.505 x 0.32, z -0.15..0.17.
        internal const float HalfW = 0.36f, Height = 0.505f, FrontZ = 0.17f, BackZ = -0.15f;

        // A 4:3 screen of 0.44 x 0.33 centred at x 0.085 and BodyCenterY: x -0.135..0.305,
        // y 0.115..0.445, leaving a 0.055 bezel on the viewer's left.
        internal const float ScreenCx = 0.085f, ScreenW = 0.44f, ScreenH = 0.33f;

        // The aluminium control strip on the viewer's right, x -0.36..-0.155; its controls
        // line up on x = -0.26.
        internal const float PanelX = -0.155f, ControlX = -0.26f;

        /// <summary>
        /// The CRT cabinet: submesh 0 the body on the atlas (wood shell, tube housing, bezel,
        /// control strip, badge, grille, slider slot), submesh 1 the screen with UVs 0..1.
        /// </summary>
        public static MeshData Build()
        {
            var m = new MeshData(2);
            m.AddBox(0, new V3(-HalfW, 0, BackZ), new V3(HalfW, Height, FrontZ), Atlas.Wood, front: false);
            // As the back collider: 0.48 x 0.36 x 0.20 centred at y BodyCenterY - 0.02 = 0.26,
            // so y 0.08..0.44 and z -0.35..-0.15.
            m.AddBox(0, new V3(-0.24f, BodyCenterY - 0.2f, BackZ - 0.2f), new V3(0.24f, BodyCenterY + 0.16f, BackZ), Atlas.Bezel);
            m.AddFront(0, Atlas.Panel, -HalfW, PanelX, 0, Height, FrontZ, -HalfW, PanelX, 0, Height);
            AddFramedScreen(m, Atlas.Bezel, PanelX, HalfW, 0, Height, FrontZ,
                ScreenCx - ScreenW / 2, ScreenCx + ScreenW / 2, BodyCenterY - ScreenH / 2, BodyCenterY + ScreenH / 2, 0.012f);
            // Under the screen: 0.16 x 0.04, the badge tile's 4:1, 3 mm proud.
            m.AddBox(0, new V3(ScreenCx - 0.08f, 0.04f, FrontZ), new V3(ScreenCx + 0.08f, 0.08f, FrontZ + 0.003f), Atlas.Badge);
            // At the foot of the control strip, in front of the speaker.
            m.AddBox(0, new V3(ControlX - 0.075f, 0.02f, FrontZ), new V3(ControlX + 0.075f, 0.11f, FrontZ + 0.002f), Atlas.Grille);
            AddSliderTrack(m, TvLayout.Crt);
            return m;
        }

        /// <summary>The power LED at unit scale: a small lens standing out of its face toward +z.</summary>
        public static MeshData BuildLed()
        {
            var m = new MeshData();
            m.AddCylinder(0, new V3(0, 0, 0), 0.006f, 0.004f, 12, Atlas.Rubber, Atlas.Rubber);
            return m;
        }

        /// <summary>
        /// The random switch's lever at unit scale: a stick out of the pivot at the origin toward
        /// +z with a round tip; the controller tilts it about x.
        /// </summary>
        public static MeshData BuildShuffleLever()
        {
            var m = new MeshData();
            // Starts 2 mm behind the pivot, so no gap opens at the plate when it tilts.
            m.AddBox(0, new V3(-0.003f, -0.003f, -0.002f), new V3(0.003f, 0.003f, 0.02f), Atlas.Lever);
            m.AddCylinder(0, new V3(0, 0, 0.02f), 0.005f, 0.01f, 12, Atlas.Lever, Atlas.Lever, backCap: true);
            return m;
        }

        // Each control at unit scale, mounted at the origin on a face toward +z.
        internal static MeshData BuildControl(Control c)
        {
            var m = new MeshData();
            var o = new V3(0, 0, 0);
            switch (c)
            {
                case Control.ChannelUp:
                    m.AddCylinder(0, o, 0.013f, 0.01f, 20, Atlas.ButtonUp, Atlas.Panel);
                    break;
                case Control.ChannelDown:
                    m.AddCylinder(0, o, 0.013f, 0.01f, 20, Atlas.ButtonDown, Atlas.Panel);
                    break;
                case Control.Power:
                    m.AddCylinder(0, o, 0.015f, 0.012f, 20, Atlas.ButtonPower, Atlas.Panel);
                    break;
                case Control.Volume:
                    m.AddCylinder(0, o, 0.026f, 0.018f, 24, Atlas.Knob, Atlas.Rubber);
                    break;
                case Control.Brightness:
                    // The slider's knob; the slot it runs in is part of the body.
                    m.AddBox(0, new V3(-0.006f, -0.012f, 0), new V3(0.006f, 0.012f, 0.014f), Atlas.Slider);
                    break;
                default:
                    // The random switch's plate; the lever stands 0.004 in front of it.
                    m.AddBox(0, new V3(-0.018f, -0.025f, 0), new V3(0.018f, 0.025f, 0.004f), Atlas.Switch);
                    break;
            }

            return m;
        }

        // A front face fx0..fx1 x fy0..fy1 at depth z around a screen hole sx0..sx1 x sy0..sy1:
        // four frame pieces, the hole's walls depth deep, and the picture (submesh 1) at its bottom.
        internal static void AddFramedScreen(MeshData m, Tile tile, float fx0, float fx1, float fy0, float fy1, float z,
            float sx0, float sx1, float sy0, float sy1, float depth)
        {
            m.AddFront(0, tile, fx0, fx1, fy0, sy0, z, fx0, fx1, fy0, fy1);
            m.AddFront(0, tile, fx0, fx1, sy1, fy1, z, fx0, fx1, fy0, fy1);
            m.AddFront(0, tile, fx0, sx0, sy0, sy1, z, fx0, fx1, fy0, fy1);
            m.AddFront(0, tile, sx1, fx1, sy0, sy1, z, fx0, fx1, fy0, fy1);

            float cx = (sx0 + sx1) / 2, cy = (sy0 + sy1) / 2, hw = (sx1 - sx0) / 2, hh = (sy1 - sy0) / 2, hd = depth / 2;
            var zc = z - hd;
            m.AddRect(0, new V3(cx, sy0, zc), new V3(-hw, 0, 0), new V3(0, 0, -hd), tile);
            m.AddRect(0, new V3(cx, sy1, zc), new V3(-hw, 0, 0), new V3(0, 0, hd), tile);
            m.AddRect(0, new V3(sx0, cy, zc), new V3(0, 0, hd), new V3(0, hh, 0), tile);
            m.AddRect(0, new V3(sx1, cy, zc), new V3(0, 0, -hd), new V3(0, hh, 0), tile);
            m.AddRect(1, new V3(cx, cy, z - depth), new V3(-hw, 0, 0), new V3(0, hh, 0), Atlas.Whole);
        }

        // The dark slot the brightness knob runs in, 1 cm (times the control scale) longer than
        // its travel at each end: on the CRT x -0.26 +- 0.055.
        internal static void AddSliderTrack(MeshData m, TvLayout l)
        {
            var p = l.Pos(Control.Brightness);
            var cs = l.ControlScale;
            var h = new V3(l.SliderHalfTravel + 0.01f * cs, 0.003f * cs, 0);
            m.AddBox(0, p - h, p + h + new V3(0, 0, 0.002f * cs), Atlas.Rubber);
        }
    }
}
