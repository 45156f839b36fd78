using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

// The engine and the game are one per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RepoTV.Tests;

/// <summary>
/// Plays the host's part as the example does: a game folder of its own with tiny videos, the
/// stand-in game booted in it, the plug-in loaded, and a player who aims, presses and waits.
/// </summary>
static class World
{
    public const float Frame = 1f / 60f;

    /// <summary>Three 2 second videos, listed out of name order.</summary>
    public static readonly (string Name, int Seconds)[] Abc = { ("c.mp4", 2), ("a.mp4", 2), ("b.mp4", 2) };

    public static string Folder;
    public static StringWriter Log;

    public static string VideoFolder => Path.Combine(Folder, "BepInEx", "plugins", "mine", "Television Videos");

    /// <summary>
    /// Boots with the given settings file text (the first power-on is not random unless it says
    /// so) and videos; beforeLoad runs between the game's boot and the plug-in's load.
    /// </summary>
    public static void Boot(string config = "", (string Name, int Seconds)[] videos = null, Action beforeLoad = null)
    {
        Folder = Directory.CreateTempSubdirectory("repotv").FullName;
        Directory.CreateDirectory(VideoFolder);
        foreach (var (name, seconds) in videos ?? Abc)
        {
            File.WriteAllBytes(Path.Combine(VideoFolder, name), Mp4(seconds));
        }

        var configDir = Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config")).FullName;
        File.WriteAllText(Path.Combine(configDir, "tvmodder.repotv.cfg"), "[Videos]\nStartOnRandomChannel = false\n" + config);

        Log = new StringWriter();
        Console.SetOut(Log);
        GameHost.Boot(Folder);
        beforeLoad?.Invoke();
        Chainloader.LoadPlugin(typeof(Plugin));
    }

    /// <summary>The smallest MP4 the player reads: an ftyp box and a moov box with an mvhd duration.</summary>
    public static byte[] Mp4(int seconds)
    {
        var mvhd = new byte[108];
        Box(mvhd, "mvhd");
        BigEndian(mvhd, 20, 1000); // timescale: 1000 units a second
        BigEndian(mvhd, 24, seconds * 1000);
        var moov = new byte[8 + mvhd.Length];
        Box(moov, "moov");
        mvhd.CopyTo(moov, 8);
        var ftyp = new byte[16];
        Box(ftyp, "ftyp");
        "isom"u8.ToArray().CopyTo(ftyp, 8);
        return ftyp.Concat(moov).ToArray();

        static void Box(byte[] b, string type)
        {
            BigEndian(b, 0, b.Length);
            System.Text.Encoding.ASCII.GetBytes(type).CopyTo(b, 4);
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            for (var i = 0; i < 4; i++) b[at + i] = (byte)(v >> (24 - 8 * i));
        }
    }

    /// <summary>Spawns a set a further 3 m along x, so aiming at one never reaches another.</summary>
    public static TvController Spawn(string name, float x = 0f)
    {
        var go = GameHost.Spawn(name, new Vector3(x, 0f, 0f));
        Assert.NotNull(go);
        Wait(Frame);
        return go.GetComponent<TvController>();
    }

    /// <summary>The player stands 0.8 m in front of the part and looks straight at it.</summary>
    public static void Aim(TvController tv, string part)
    {
        var front = tv.tvRoot.forward;
        if (part == "away")
        {
            GameHost.Camera.transform.rotation = Quaternion.LookRotation(front);
            Wait(Frame);
            return;
        }

        var target = tv.GetComponentsInChildren<Transform>(true).First(t => t.name == part);
        var point = target.position;
        if (part == "TV Mesh")
        {
            var b = target.GetComponent<MeshFilter>().sharedMesh.bounds;
            point = target.TransformPoint(b.center + new Vector3(0f, 0f, b.size.z / 2));
        }

        GameHost.Camera.transform.position = point + front * 0.8f;
        GameHost.Camera.transform.rotation = Quaternion.LookRotation(front * -1f);
        Wait(Frame);
    }

    public static void Wait(float seconds)
    {
        for (var t = 0f; t < seconds - 0.001f; t += Frame) GameHost.Frame(Frame);
    }

    /// <summary>The key goes down for one frame.</summary>
    public static void Press(InputKey key = InputKey.Interact)
    {
        InputManager.instance.keysDown.Add(key);
        GameHost.Frame(Frame);
    }

    public static void Press(TvController tv, string part)
    {
        Aim(tv, part);
        Press();
    }

    public static void Scroll(int notches)
    {
        InputManager.instance.scrollNotches = notches;
        GameHost.Frame(Frame);
    }

    /// <summary>Powers the set on and waits past the start lead, so the picture shows.</summary>
    public static void SwitchOn(TvController tv)
    {
        Press(tv, "Power Button");
        Wait(1f);
    }

    public static Material Screen(TvController tv) => tv.bodyRenderer.materials[1];

    /// <summary>The file the screen shows, "static", or "off".</summary>
    public static string Shows(TvController tv)
    {
        var texture = Screen(tv).mainTexture;
        return texture is RenderTexture ? Path.GetFileName(tv.videoPlayer.url)
            : texture == TvPrefabBuilder.Static ? "static"
            : texture == TvPrefabBuilder.ScreenOff ? "off" : "?";
    }

    /// <summary>The angle in degrees of a rotation about one axis, from that axis' component and w.</summary>
    public static float Angle(float axis, float w) => 2f * MathF.Atan2(axis, w) * 180f / MathF.PI;

    /// <summary>How many sounds the game has played.</summary>
    public static int Sounds() => Log.ToString().Split("[Sound]").Length - 1;

    public static bool LedLit(TvController tv) => tv.ledRenderer.sharedMaterial == tv.ledOnMaterial;
}
