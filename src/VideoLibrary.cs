using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;

namespace RepoTV;

/// <summary>
/// The user's videos: every file in a "Television Videos" folder anywhere under BepInEx's plugins
/// folder. A video is known by its file name, so every player plays the same file by name.
/// </summary>
static class VideoLibrary
{
    private const string FolderName = "Television Videos";

    private static readonly string[] Extensions = { ".mp4", ".m4v", ".mov", ".webm", ".ogv" };

    private static readonly System.Random Rng = new System.Random();

    /// <summary>File names in case-insensitive order.</summary>
    private static List<string> names = new List<string>();

    private static Dictionary<string, string> paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public static int Count => names.Count;

    /// <summary>The first name, or null when there are none.</summary>
    public static string First => names.Count > 0 ? names[0] : null;

    public static void Scan()
    {
        names = new List<string>();
        paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var folders = Directory.Exists(Paths.PluginPath)
            ? Directory.GetDirectories(Paths.PluginPath, FolderName, SearchOption.AllDirectories).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).ToList()
            : new List<string>();

        foreach (var file in folders.SelectMany(d => Directory.GetFiles(d).OrderBy(f => f, StringComparer.OrdinalIgnoreCase)))
        {
            var name = Path.GetFileName(file);
            // Of two files with the same name, the first folder's is kept.
            if (Extensions.Contains(Path.GetExtension(file).ToLowerInvariant()) && !paths.ContainsKey(name))
            {
                paths[name] = file;
                names.Add(name);
            }
        }

        names.Sort(StringComparer.OrdinalIgnoreCase);
        Plugin.Log.LogInfo($"Found {names.Count} video(s) in {folders.Count} \"{FolderName}\" folder(s).");
        if (names.Count == 0)
        {
            Plugin.Log.LogInfo($"Put videos in a folder named \"{FolderName}\" under {Paths.PluginPath}.");
        }
    }

    /// <summary>
    /// The next (dir > 0) or previous name, wrapping at both ends: with a, b, c, Step(c, 1) is a
    /// and Step(a, -1) is c. From a name it doesn't know, First.
    /// </summary>
    public static string Step(string current, int dir)
    {
        var i = current == null ? -1 : names.FindIndex(n => string.Equals(n, current, StringComparison.OrdinalIgnoreCase));
        if (i < 0)
        {
            return First;
        }

        return names[(i + (dir > 0 ? 1 : -1) + names.Count) % names.Count];
    }

    /// <summary>Any name, or null when there are none.</summary>
    public static string Random()
    {
        return names.Count > 0 ? names[Rng.Next(names.Count)] : null;
    }

    /// <summary>A name not in avoid, or any name when all are avoided.</summary>
    public static string RandomAvoiding(ICollection<string> avoid)
    {
        var left = names.Where(n => !avoid.Contains(n)).ToList();
        return left.Count > 0 ? left[Rng.Next(left.Count)] : Random();
    }

    /// <summary>The file's full path, or null for null or a name it doesn't know.</summary>
    public static string PathFor(string name)
    {
        return name != null && paths.TryGetValue(name, out var path) ? path : null;
    }
}
