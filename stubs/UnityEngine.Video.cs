// Stand-in for the Unity engine (UnityEngine.Video): the video player. Nothing is decoded: preparing
// opens the file and reads its length (an MP4's mvhd box); playing advances the playhead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Video;

/// <summary>Where the video comes from.</summary>
public enum VideoSource { VideoClip, Url }
/// <summary>Where the picture goes.</summary>
public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
/// <summary>Where the sound goes.</summary>
public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
/// <summary>How the picture fits its target.</summary>
public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

/// <summary>Plays a video file (url) into a texture, its sound through AudioSources.</summary>
public sealed class VideoPlayer : Behaviour
{
    public delegate void EventHandler(VideoPlayer source);
    public delegate void ErrorEventHandler(VideoPlayer source, string message);

    /// <summary>The frame after Prepare (or Play), when the file could be read.</summary>
    [field: NonSerialized] public event EventHandler prepareCompleted;
    /// <summary>At the end of the video.</summary>
    [field: NonSerialized] public event EventHandler loopPointReached;
    /// <summary>The frame after Prepare (or Play), when the file can't be read.</summary>
    [field: NonSerialized] public event ErrorEventHandler errorReceived;

    ushort tracks;
    List<bool> trackOn = new();
    List<AudioSource> targets = new();
    [NonSerialized] bool preparing, prepared, playing;
    [NonSerialized] double position, duration;

    public bool playOnAwake { get; set; } = true;
    public VideoSource source { get; set; }
    public VideoRenderMode renderMode { get; set; }
    public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
    public bool isLooping { get; set; }
    public bool skipOnDrop { get; set; } = true;
    public bool waitForFirstFrame { get; set; } = true;
    public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitVertically;
    public RenderTexture targetTexture { get; set; }
    public string url { get; set; }
    public bool isPrepared => prepared;
    public bool isPlaying => playing;
    /// <summary>Seconds, once prepared (0 when the file doesn't say).</summary>
    public double length => duration;
    public double time { get => position; set => position = Math.Max(0.0, value); }

    /// <summary>The audio tracks that EnableAudioTrack and SetTargetAudioSource may address.</summary>
    public ushort controlledAudioTrackCount
    {
        get => tracks;
        set
        {
            tracks = value;
            while (trackOn.Count < value)
            {
                trackOn.Add(true);
                targets.Add(null);
            }
            trackOn.RemoveRange(value, trackOn.Count - value);
            targets.RemoveRange(value, targets.Count - value);
        }
    }

    public void EnableAudioTrack(ushort trackIndex, bool enabled) => trackOn[Track(trackIndex)] = enabled;
    public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => targets[Track(trackIndex)] = source;

    int Track(ushort i) => i < tracks ? i : throw new ArgumentOutOfRangeException(nameof(i), $"Track {i} of controlledAudioTrackCount {tracks}.");

    /// <summary>Nothing on a disabled or inactive player.</summary>
    public void Prepare() => preparing |= isActiveAndEnabled && !prepared;

    /// <summary>Prepares first when needed; the target AudioSources play along.</summary>
    public void Play()
    {
        if (!isActiveAndEnabled) return;
        playing = true;
        if (prepared) Sound(true);
        else preparing = true;
    }

    /// <summary>Not playing, not prepared, time 0; the target AudioSources stop.</summary>
    public void Stop()
    {
        preparing = prepared = playing = false;
        position = 0;
        Sound(false);
    }

    internal override void Tick(float deltaTime)
    {
        if (preparing)
        {
            preparing = false;
            Open();
            if (prepared && playing) Sound(true);
            return;
        }
        if (!playing || !prepared) return;
        position += deltaTime;
        if (duration <= 0 || position < duration) return; // an unknown length just runs
        if (isLooping) position %= duration;
        else
        {
            (position, playing) = (duration, false);
            Sound(false);
        }
        loopPointReached?.Invoke(this);
    }

    void Open()
    {
        try { duration = Mp4Duration(url); }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
        {
            playing = false;
            errorReceived?.Invoke(this, $"Can't read '{url}': {e.Message}");
            return;
        }
        prepared = true;
        prepareCompleted?.Invoke(this);
    }

    void Sound(bool on)
    {
        for (var i = 0; i < targets.Count && audioOutputMode == VideoAudioOutputMode.AudioSource; i++)
            if (targets[i] && !on) targets[i].Stop();
            else if (targets[i] && trackOn[i]) targets[i].PlayFromVideo();
    }

    // The 'mvhd' box inside the top-level 'moov' box: version 0 holds 32-bit timescale and duration
    // after the creation and modification times, version 1 64-bit ones.
    static double Mp4Duration(string path)
    {
        using var s = File.OpenRead(path);
        var moov = FindBox(s, 0, s.Length, "moov");
        var mvhd = moov == null ? null : FindBox(s, moov.Value.start, moov.Value.end, "mvhd");
        if (mvhd == null) return 0;
        s.Position = mvhd.Value.start;
        var wide = Read(s, 4) >> 24 == 1 ? 8 : 4; // version, flags
        Read(s, 2 * wide);
        var timescale = Read(s, 4);
        var duration = Read(s, wide);
        return timescale == 0 ? 0 : (double)duration / timescale;
    }

    // The content of the first box of that type among the boxes in [pos, end).
    static (long start, long end)? FindBox(Stream s, long pos, long end, string type)
    {
        var name = new byte[4];
        while (pos + 8 <= end)
        {
            s.Position = pos;
            long size = (long)Read(s, 4), header = 8;
            s.Read(name, 0, 4);
            if (size == 1) (size, header) = ((long)Read(s, 8), 16);
            else if (size == 0) size = end - pos; // to the end
            if (size < header) return null;
            if (Encoding.ASCII.GetString(name) == type) return (pos + header, Math.Min(pos + size, end));
            pos += size;
        }
        return null;
    }

    static ulong Read(Stream s, int bytes)
    {
        ulong v = 0;
        for (var i = 0; i < bytes; i++)
        {
            var b = s.ReadByte();
            v = (v << 8) | (b < 0 ? throw new EndOfStreamException("The file ends inside its MP4 header.") : (uint)b);
        }
        return v;
    }
}
