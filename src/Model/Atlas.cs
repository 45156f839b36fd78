namespace RepoTV.Model
{
    /// <summary>
    /// A rectangle of the atlas in pixels, counted from the bottom-left corner: row 0 is the first
    /// row of bytes and v = 0, as Unity reads pixel data.
    /// </summary>
    internal readonly struct Tile
    {
        public readonly int X, Y, W, H, Pad;

        public Tile(int x, int y, int w, int h, int pad = 4)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
            Pad = pad;
        }

        /// <summary>
        /// The UV of (s, t) in 0..1 over the tile, kept Pad pixels inside its edge so filtering
        /// does not pick up the neighbour. For Wood (0, 0, 256, 256), s = 0 gives u = 4 / 1024.
        /// </summary>
        public V2 Uv(float s, float t) =>
            new V2((X + Pad + s * (W - 2 * Pad)) / Atlas.Size, (Y + Pad + t * (H - 2 * Pad)) / Atlas.Size);
    }

    /// <summary>Where each tile lies in TvTexture's atlas; the geometry builders take their UVs from here.</summary>
    internal static class Atlas
    {
        public const int Size = 1024;

        /// <summary>UVs 0..1 over the whole texture: the screen, whose material shows the video.</summary>
        public static readonly Tile Whole = new Tile(0, 0, Size, Size, 0);

        public static readonly Tile Wood = new Tile(0, 0, 256, 256);     // CRT cabinet
        public static readonly Tile Bezel = new Tile(256, 0, 256, 256);  // dark plastic: bezels, backs, the flat set
        public static readonly Tile Panel = new Tile(512, 0, 256, 256);  // brushed aluminium: control strip, stand
        public static readonly Tile Metal = new Tile(768, 0, 256, 256);  // cart posts and casters
        public static readonly Tile Shelf = new Tile(0, 256, 256, 256);  // cart shelves and lips
        public static readonly Tile Grille = new Tile(256, 256, 256, 256);
        public static readonly Tile Badge = new Tile(512, 256, 512, 128);
        public static readonly Tile Rubber = new Tile(512, 384, 128, 128);
        public static readonly Tile Knob = new Tile(640, 384, 128, 128);
        public static readonly Tile Slider = new Tile(768, 384, 128, 128);
        public static readonly Tile Switch = new Tile(896, 384, 128, 128);
        public static readonly Tile ButtonUp = new Tile(0, 512, 128, 128);
        public static readonly Tile ButtonDown = new Tile(128, 512, 128, 128);
        public static readonly Tile ButtonPower = new Tile(256, 512, 128, 128);
        public static readonly Tile Lever = new Tile(384, 512, 128, 128);
    }
}
