using System;
using System.Collections.Generic;

namespace RepoTV.Model
{
    /// <summary>The sets' textures, drawn in code: the shared atlas and the dark screen of a set that is off.</summary>
    public static class TvTexture
    {
        const int S = Atlas.Size;

        // A 5 x 7 font holding only the letters of "VIDEOMATIC": seven rows from the top, the
        // five low bits of each row from left (bit 4) to right (bit 0).
        static readonly Dictionary<char, byte[]> Font = new Dictionary<char, byte[]>
        {
            ['V'] = new byte[] { 0b10001, 0b10001, 0b10001, 0b10001, 0b10001, 0b01010, 0b00100 },
            ['I'] = new byte[] { 0b01110, 0b00100, 0b00100, 0b00100, 0b00100, 0b00100, 0b01110 },
            ['D'] = new byte[] { 0b11110, 0b10001, 0b10001, 0b10001, 0b10001, 0b10001, 0b11110 },
            ['E'] = new byte[] { 0b11111, 0b10000, 0b10000, 0b11110, 0b10000, 0b10000, 0b11111 },
            ['O'] = new byte[] { 0b01110, 0b10001, 0b10001, 0b10001, 0b10001, 0b10001, 0b01110 },
            ['M'] = new byte[] { 0b10001, 0b11011, 0b10101, 0b10101, 0b10001, 0b10001, 0b10001 },
            ['A'] = new byte[] { 0b01110, 0b10001, 0b10001, 0b11111, 0b10001, 0b10001, 0b10001 },
            ['T'] = new byte[] { 0b11111, 0b00100, 0b00100, 0b00100, 0b00100, 0b00100, 0b00100 },
            ['C'] = new byte[] { 0b01110, 0b10001, 0b10000, 0b10000, 0b10000, 0b10001, 0b01110 },
        };

        /// <summary>
        /// The 1024 x 1024 RGBA atlas (4,194,304 bytes, rows from the bottom up as Unity's
        /// SetPixelData reads them) with the tiles listed in Atlas, and brand on the badge.
        /// Letters the font lacks are left as gaps.
        /// </summary>
        public static byte[] Build(string brand)
        {
            var px = new byte[S * S * 4];
            Paint(px, Atlas.Whole, (x, y) => new V3(128, 128, 128));
            Paint(px, Atlas.Wood, (x, y) =>
            {
                // Wavy horizontal grain bands about 11 px apart, each starting with a dark line.
                var ring = y / 11f + Smooth(x / 70f, y / 9f) * 2.2f;
                var dark = ring - (float)Math.Floor(ring) < 0.22f ? 0.78f : 1f;
                return new V3(118, 76, 44) * (dark * (0.88f + 0.2f * Smooth(x / 23f, y / 3f))) + Grain(x, y, 8);
            });
            Paint(px, Atlas.Bezel, (x, y) => new V3(36, 36, 39) + Grain(x, y, 4));
            Paint(px, Atlas.Panel, (x, y) => Brushed(new V3(172, 174, 179), x, y));
            Paint(px, Atlas.Metal, (x, y) => new V3(92, 98, 108) + Grey((Smooth(x / 16f, y / 16f) - 0.5f) * 10) + Grain(x, y, 5));
            Paint(px, Atlas.Shelf, (x, y) => new V3(58, 60, 64) + Grain(x, y, 10));
            Paint(px, Atlas.Grille, (x, y) =>
            {
                // Round holes on a 16 px grid: the centre is at 7.5, and 20 is a radius of ~4.5 px.
                float dx = x % 16 - 7.5f, dy = y % 16 - 7.5f;
                return dx * dx + dy * dy < 20 ? new V3(12, 12, 12) : new V3(52, 52, 55) + Grain(x, y, 3);
            });
            Paint(px, Atlas.Badge, (x, y) =>
            {
                // A silver frame 6 to 11 px in from the edge, just inside the 4 px pad.
                var edge = Math.Min(Math.Min(x, y), Math.Min(Atlas.Badge.W - 1 - x, Atlas.Badge.H - 1 - y));
                return edge >= 6 && edge < 12 ? new V3(200, 200, 206) : new V3(24, 24, 28) + Grain(x, y, 3);
            });
            Paint(px, Atlas.Rubber, (x, y) => new V3(24, 24, 25) + Grain(x, y, 4));
            PaintDisc(px, Atlas.Knob, (s, t, r) =>
                Math.Abs(s - 0.5f) < 0.035f && t > 0.62f && t < 0.92f ? new V3(235, 235, 235)
                : r > 0.40f && r < 0.46f ? new V3(62, 62, 66) : new V3(34, 34, 36));
            PaintDisc(px, Atlas.Slider, (s, t, r) => Math.Abs(s - 0.5f) < 0.08f ? new V3(60, 60, 60) : new V3(205, 205, 208));
            PaintDisc(px, Atlas.Switch, (s, t, r) =>
                Math.Abs(s - 0.5f) < 0.12f && Math.Abs(t - 0.5f) < 0.32f ? new V3(20, 20, 20) : new V3(178, 180, 186));
            // Arrow: a triangle 0.36 of the tile high whose half-width grows 0.6 per unit of t.
            PaintDisc(px, Atlas.ButtonUp, (s, t, r) => Arrow(s, t));
            PaintDisc(px, Atlas.ButtonDown, (s, t, r) => Arrow(s, 1 - t));
            PaintDisc(px, Atlas.ButtonPower, (s, t, r) =>
            {
                var gap = t > 0.5f && Math.Abs(s - 0.5f) < 0.1f;
                var ring = r > 0.22f && r < 0.30f && !gap;
                var bar = Math.Abs(s - 0.5f) < 0.04f && t > 0.5f && t < 0.84f;
                return ring || bar ? new V3(230, 230, 230) : new V3(150, 36, 30);
            });
            Paint(px, Atlas.Lever, (x, y) => Brushed(new V3(205, 206, 210), x, y));
            DrawText(px, Atlas.Badge, brand ?? "", new V3(215, 215, 220));
            return px;
        }

        /// <summary>A size x size RGBA picture of dark, switched-off glass with a faint sheen toward the top left.</summary>
        public static byte[] BuildScreenOff(int size)
        {
            var px = new byte[size * size * 4];
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    float s = (x + 0.5f) / size, t = (y + 0.5f) / size;
                    var d = (float)Math.Sqrt((s - 0.3f) * (s - 0.3f) + (t - 0.75f) * (t - 0.75f));
                    var sheen = Math.Max(0, 1 - d / 0.6f);
                    // Darker toward the edges: at a corner edge = 1, so the level drops by 35 %.
                    var edge = Math.Max(Math.Abs(s - 0.5f), Math.Abs(t - 0.5f)) * 2;
                    var g = (14 + 16 * sheen * sheen) * (1 - 0.35f * edge * edge * edge * edge);
                    Put(px, (y * size + x) * 4, new V3(g, g + 3, g + 5));
                }
            }

            return px;
        }

        static V3 Arrow(float s, float t) =>
            t > 0.32f && t < 0.68f && Math.Abs(s - 0.5f) < (0.68f - t) * 0.6f ? new V3(30, 30, 32) : new V3(150, 152, 158);

        static V3 Brushed(V3 c, int x, int y) => c + Grey((Smooth(x / 60f, y) - 0.5f) * 22) + Grain(x, y, 4);

        static V3 Grey(float g) => new V3(g, g, g);

        static V3 Grain(int x, int y, float amount) => Grey((Hash(x, y) - 0.5f) * amount);

        static float Hash(int x, int y)
        {
            unchecked
            {
                var h = (uint)(x * 374761393 + y * 668265263);
                h = (h ^ (h >> 13)) * 1274126177u;
                return ((h ^ (h >> 16)) & 0xFFFF) / 65535f;
            }
        }

        // Value noise: hashes at whole coordinates, blended smoothly in between.
        static float Smooth(float x, float y)
        {
            int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
            float fx = x - ix, fy = y - iy;
            fx = fx * fx * (3 - 2 * fx);
            fy = fy * fy * (3 - 2 * fy);
            var a = Hash(ix, iy) + (Hash(ix + 1, iy) - Hash(ix, iy)) * fx;
            var b = Hash(ix, iy + 1) + (Hash(ix + 1, iy + 1) - Hash(ix, iy + 1)) * fx;
            return a + (b - a) * fy;
        }

        // Fills a tile pixel by pixel; f gets the pixel's place inside the tile.
        static void Paint(byte[] px, Tile t, Func<int, int, V3> f)
        {
            for (var y = 0; y < t.H; y++)
            {
                for (var x = 0; x < t.W; x++)
                {
                    Put(px, ((t.Y + y) * S + t.X + x) * 4, f(x, y));
                }
            }
        }

        // For round caps: f gets s, t in 0..1 and the distance r from the tile's centre.
        static void PaintDisc(byte[] px, Tile t, Func<float, float, float, V3> f)
        {
            Paint(px, t, (x, y) =>
            {
                float s = (x + 0.5f) / t.W, u = (y + 0.5f) / t.H;
                var r = (float)Math.Sqrt((s - 0.5f) * (s - 0.5f) + (u - 0.5f) * (u - 0.5f));
                return f(s, u, r) + Grain(x, y, 4);
            });
        }

        static void Put(byte[] px, int i, V3 c)
        {
            byte B(float v) => (byte)Math.Max(0, Math.Min(255, v));
            (px[i], px[i + 1], px[i + 2], px[i + 3]) = (B(c.x), B(c.y), B(c.z), 255);
        }

        // Centres the text in the tile with square dots as big as fit a 20 px margin:
        // "VIDEOMATIC" is 10 letters of 6 columns less the last gap, 59 columns, so
        // (512 - 40) / 59 = 8 px dots and a 472 x 56 px line.
        static void DrawText(byte[] px, Tile t, string text, V3 colour)
        {
            text = text.ToUpperInvariant();
            if (text.Length == 0)
            {
                return;
            }

            var cols = text.Length * 6 - 1;
            var dot = Math.Max(1, Math.Min((t.W - 40) / cols, (t.H - 40) / 7));
            var left = t.X + (t.W - cols * dot) / 2;
            var top = t.Y + (t.H + 7 * dot) / 2 - 1;
            // Text too long for the badge is cut off at the tile's edge.
            for (var y = 0; y < 7 * dot && top - y >= t.Y; y++)
            {
                for (var x = 0; x < cols * dot && left + x < t.X + t.W; x++)
                {
                    int col = x / dot, bit = col % 6;
                    if (left + x >= t.X && bit < 5 && Font.TryGetValue(text[col / 6], out var rows) && (rows[y / dot] >> (4 - bit) & 1) == 1)
                    {
                        Put(px, ((top - y) * S + left + x) * 4, colour);
                    }
                }
            }
        }
    }
}
