using System;

namespace RepoTV.Model
{
    /// <summary>
    /// Where a set's controls, LED and speaker are, in the set's frame, and how big its controls
    /// and picture are. One layout per kind of set: the CRT and the flat 8K set.
    /// </summary>
    public sealed class TvLayout
    {
        // Aim radii at control scale 1, by Control: a bit wider than the parts (the buttons are
        // 0.013 to 0.015 in radius, the knob 0.026), so aiming needs no precision.
        static readonly float[] BaseHitRadius = { 0.022f, 0.022f, 0.032f, 0.022f, 0.02f, 0.026f };

        readonly V3[] pos;

        /// <summary>The CRT: controls in a column on the strip right of the screen (seen from the front).</summary>
        public static readonly TvLayout Crt = new TvLayout(0, 1f, 0.045f, 640, 480,
            new V3(-0.225f, 0.45f, TvGeometry.FrontZ),
            new V3(TvGeometry.ControlX, 0.065f, TvGeometry.FrontZ - 0.02f),
            // ChannelUp and ChannelDown side by side 0.08 apart, the power button above them,
            // then volume, brightness and the random switch down the strip, 0.065 to 0.075 apart.
            new V3(-0.30f, 0.385f, TvGeometry.FrontZ),
            new V3(-0.22f, 0.385f, TvGeometry.FrontZ),
            new V3(TvGeometry.ControlX, 0.31f, TvGeometry.FrontZ),
            new V3(-0.30f, 0.45f, TvGeometry.FrontZ),
            new V3(TvGeometry.ControlX, 0.235f, TvGeometry.FrontZ),
            new V3(TvGeometry.ControlX, 0.165f, TvGeometry.FrontZ));

        /// <summary>
        /// The flat set: controls at 1.4 times size in a row along its bottom bezel, right of
        /// centre (seen from the front), 0.19 above the floor.
        /// </summary>
        public static readonly TvLayout Flat = new TvLayout(1, 1.4f, 0.063f, 1280, 720,
            new V3(-0.35f, FlatGeometry.ControlY, FlatGeometry.FrontZ),
            new V3(0, FlatGeometry.ControlY, 0),
            // Gaps between aim circles of at least 0.018; for example volume (radius 0.0448) and
            // ChannelDown (0.0308) are 0.10 apart, 0.0244 more than they need.
            new V3(-0.48f, FlatGeometry.ControlY, FlatGeometry.FrontZ),
            new V3(-0.56f, FlatGeometry.ControlY, FlatGeometry.FrontZ),
            new V3(-0.66f, FlatGeometry.ControlY, FlatGeometry.FrontZ),
            new V3(-0.40f, FlatGeometry.ControlY, FlatGeometry.FrontZ),
            new V3(-0.84f, FlatGeometry.ControlY, FlatGeometry.FrontZ),
            new V3(-1.00f, FlatGeometry.ControlY, FlatGeometry.FrontZ));

        TvLayout(int id, float controlScale, float sliderHalfTravel, int renderWidth, int renderHeight, V3 led, V3 speaker,
            V3 channelUp, V3 channelDown, V3 volume, V3 power, V3 brightness, V3 shuffle)
        {
            Id = id;
            ControlScale = controlScale;
            SliderHalfTravel = sliderHalfTravel;
            RenderWidth = renderWidth;
            RenderHeight = renderHeight;
            LedPos = led;
            SpeakerPos = speaker;
            pos = new[] { channelUp, channelDown, volume, power, brightness, shuffle };
        }

        /// <summary>The layout with this Id.</summary>
        public static TvLayout Get(int id) =>
            id == Crt.Id ? Crt : id == Flat.Id ? Flat : throw new ArgumentOutOfRangeException(nameof(id), id, "No TV layout has this id.");

        /// <summary>The layout's number, kept by TvController: 0 the CRT, 1 the flat set.</summary>
        public int Id { get; }

        /// <summary>How much larger than unit scale this set's controls, LED and lever are.</summary>
        public float ControlScale { get; }

        /// <summary>How far the brightness knob moves either side of the slider's centre, in the set's frame.</summary>
        public float SliderHalfTravel { get; }

        /// <summary>The power LED's place on the front face.</summary>
        public V3 LedPos { get; }

        /// <summary>Where the sound comes from: just behind the front.</summary>
        public V3 SpeakerPos { get; }

        /// <summary>The picture's width in pixels.</summary>
        public int RenderWidth { get; }

        /// <summary>The picture's height in pixels.</summary>
        public int RenderHeight { get; }

        /// <summary>Where a control is mounted on the front face; for Brightness the slider's centre.</summary>
        public V3 Pos(TvGeometry.Control c) => pos[(int)c];

        /// <summary>How close the view ray must pass to the control's aim point, in the set's frame.</summary>
        public float HitRadius(TvGeometry.Control c) => BaseHitRadius[(int)c] * ControlScale;

        /// <summary>
        /// The control's mesh at unit scale around its mount point, facing +z: the buttons, the
        /// volume knob, the brightness slider's knob, the random switch's plate.
        /// </summary>
        public MeshData BuildControl(TvGeometry.Control c) => TvGeometry.BuildControl(c);
    }
}
