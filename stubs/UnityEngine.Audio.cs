// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): audio clips, sources and mixers. Nothing is heard.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>How a 3D sound fades with distance.</summary>
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>Sound samples made by script.</summary>
    public sealed class AudioClip : Object
    {
        float[] data;

        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            lengthSamples <= 0 || channels <= 0 || frequency <= 0 ? throw new ArgumentException($"AudioClip.Create: {lengthSamples} samples, {channels} channels, {frequency} Hz.")
            : new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        /// <summary>Interleaved samples from offsetSamples on, wrapping round to the start.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (offsetSamples < 0 || offsetSamples >= samples) throw new ArgumentOutOfRangeException(nameof(offsetSamples));
            if (data.Length > this.data.Length) throw new ArgumentException($"AudioClip.SetData: {data.Length} values for {this.data.Length}.");
            for (var i = 0; i < data.Length; i++) this.data[(offsetSamples * channels + i) % this.data.Length] = data[i];
            return true;
        }
    }

    /// <summary>Plays a clip, or a video's sound, at its object's place.</summary>
    public class AudioSource : Behaviour
    {
        float vol = 1f;
        [NonSerialized] float position;
        [NonSerialized] bool playing;

        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        /// <summary>The playhead in seconds; Play starts from it.</summary>
        public float time { get => position; set => position = Math.Max(0f, value); }
        public bool isPlaying => playing;

        /// <summary>Nothing without a clip, or on a disabled or inactive source.</summary>
        public void Play() => playing |= clip && isActiveAndEnabled;
        public void Stop() => (playing, position) = (false, 0f);
        internal void PlayFromVideo() => playing |= isActiveAndEnabled;
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer: a "Master" group and the named groups.</summary>
    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups;

        /// <summary>Stand-in only.</summary>
        public AudioMixer(string name, params string[] groupNames)
        {
            this.name = name;
            groups = new[] { "Master" }.Concat(groupNames).Select(n => new AudioMixerGroup { name = n, audioMixer = this }).ToList();
        }

        /// <summary>The groups whose name contains subPath (ignoring case), Master first.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            groups.Where(g => g.name.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
    }

    /// <summary>A group of a mixer that sources send their sound to.</summary>
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
        public AudioMixer audioMixer { get; internal set; }
    }
}
