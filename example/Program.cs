// The start: plays the host's part. It boots the stand-in game in the current folder (the game
// folder), loads the plug-in as BepInEx's chainloader does, then runs the game loop on the
// player's typed commands, one a line (see the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using RepoTV;
using UnityEngine;

// The game is booted before the plug-in loads, as the host does it, so the listings below can
// print what the plug-in registered into StatsManager and GameHost's prefab tables.
GameHost.Boot(Directory.GetCurrentDirectory());
Chainloader.LoadPlugin(typeof(Plugin));

foreach (var (name, prefab) in GameHost.ItemPrefabs)
{
    // An item's price range comes from the game's item dictionary, but its mass is read from the
    // prefab's Rigidbody; the :0 format rounds both price bounds to whole numbers.
    var item = StatsManager.instance.itemDictionary[name];
    Console.WriteLine($"Shop item: {name}, price {item.value.valueMin:0}-{item.value.valueMax:0}, volume {item.itemVolume}, mass {prefab.GetComponent<Rigidbody>().mass}");
}
foreach (var (name, prefab) in GameHost.ValuablePrefabs)
{
    // A valuable may have no value preset: the ?. then yields null, and interpolation prints
    // nothing for each price bound, so only the mass is shown.
    var value = prefab.GetComponent<ValuableObject>().valuePreset;
    Console.WriteLine($"Valuable: {name}, price {value?.valueMin:0}-{value?.valueMax:0}, mass {prefab.GetComponent<Rigidbody>().mass}");
}

// The last set spawned; aim, hold, equip and status act on it, and it stays null until a spawn
// succeeds.
GameObject current = null;
// Counts successful spawns only and sets each new set's x position: the third spawn stands at x =
// 6.
var spawned = 0;
// One frame at 60 per second, about 0.0167 s; every command that lets time pass advances it in
// steps of this size.
const float Frame = 1f / 60f;

string line;
while ((line = Console.ReadLine()) != null)
{
    // Splitting into at most two words keeps the argument whole, so "spawn Item 8K TV" gives the
    // command "spawn" and the name "Item 8K TV".
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    var arg = words.Length > 1 ? words[1].Trim() : "";
    // Unity's bool conversion on current is false for a destroyed object as well as for null; tv
    // stays null when the object has no TvController, so the guarded aim and status cases fall to
    // default.
    var tv = current ? current.GetComponent<TvController>() : null;
    switch (words[0])
    {
        case "spawn":
            // Each set stands 3 m beside the last, so aiming at one never reaches another.
            var go = GameHost.Spawn(arg, new Vector3(3f * spawned, 0f, 0f));
            // An unknown name leaves current and the spawn count unchanged, so the next set still
            // takes the next free spot.
            if (go == null) { Console.WriteLine($"No registered item or valuable is named \"{arg}\"."); break; }
            spawned++;
            current = go;
            Console.WriteLine($"Spawned {arg}.");
            break;
        case "aim" when tv != null:
            // Turning to look takes a frame.
            Aim(tv, arg);
            GameHost.Frame(Frame);
            break;
        case "press":
            // Any argument but "grab", including none, queues Interact; the frame that follows is
            // what lets the game read the queued key.
            InputManager.instance.keysDown.Add(arg == "grab" ? InputKey.Grab : InputKey.Interact);
            GameHost.Frame(Frame);
            break;
        case "scroll":
            // The invariant culture makes "0.5" parse the same on every system locale.
            InputManager.instance.scrollNotches = float.Parse(arg, CultureInfo.InvariantCulture);
            GameHost.Frame(Frame);
            break;
        case "hold" when current != null:
            // Only "on" holds the current object; any other argument releases whatever is held. No
            // frame runs here.
            if (arg == "on") PhysGrabber.instance.Hold(current.GetComponent<PhysGrabObject>());
            else PhysGrabber.instance.Release();
            break;
        case "equip" when current != null:
            var equippable = current.GetComponent<ItemEquippable>();
            // Only objects with an ItemEquippable can be equipped; "on" equips, anything else
            // unequips.
            if (equippable) equippable.SetEquipped(arg == "on");
            else Console.WriteLine("This object can't be equipped.");
            break;
        case "wait":
            // Seconds become whole frames: "wait 1.5" runs 90 frames. Math.Round rounds halves to
            // even, so 0.025 s (1.5 frames) gives 2.
            var frames = (int)Math.Round(double.Parse(arg, CultureInfo.InvariantCulture) * 60);
            for (var i = 0; i < frames; i++) GameHost.Frame(Frame);
            break;
        case "status" when tv != null:
            Status(tv);
            break;
        case "buy":
            var parts = arg.Split(' ');
            var count = 1;
            // A trailing number is a count: "buy Item 8K TV 3" buys 3 of "Item 8K TV". TryParse
            // sets count to 0 when it fails, so the else restores 1 for "buy Item Television"; a
            // single word such as "buy 5" is taken as the name.
            if (parts.Length > 1 && int.TryParse(parts[^1], out count)) arg = string.Join(" ", parts[..^1]);
            else count = 1;
            var purchased = StatsManager.instance.itemsPurchased;
            // Purchases add to any count already recorded, starting from 0 for a new name.
            purchased[arg] = purchased.GetValueOrDefault(arg) + count;
            Console.WriteLine($"Bought {count} x {arg}.");
            break;
        case "truck":
            GameHost.Truck();
            break;
        default:
            // The or-pattern binds before &&, so this hint shows only when nothing has been
            // spawned; aim or status on a spawned object without a TvController reports an unknown
            // command instead.
            Console.WriteLine(current == null && words[0] is "aim" or "hold" or "equip" or "status"
                ? "Spawn something first."
                : $"Unknown command \"{line.Trim()}\".");
            break;
    }
}

// The player stands 0.8 m in front of the part and looks straight at it.
static void Aim(TvController tv, string part)
{
    // The camera is moved and turned directly, with no frame run, so the caller decides when the
    // game sees the new view.
    var cam = GameHost.Camera.transform;
    var front = tv.tvRoot.forward;
    // "away" keeps the camera where it is and turns it to look along the set's front, away from
    // it.
    if (part == "away")
    {
        cam.rotation = Quaternion.LookRotation(front);
        return;
    }
    // Inactive children are searched too; the first part whose name matches exactly is used.
    var target = tv.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == part);
    if (target == null) { Console.WriteLine($"The set has no part named \"{part}\"."); return; }
    var point = target.position;
    if (part == "TV Mesh")
    {
        // The body's middle, seen from in front of its face.
        var b = target.GetComponent<MeshFilter>().sharedMesh.bounds;
        // The mesh bounds' centre plus half their depth on local z is the middle of the face: a
        // centre of (0, 0.3, 0) with depth 0.4 gives (0, 0.3, 0.2), then made world space.
        point = target.TransformPoint(b.center + new Vector3(0f, 0f, b.size.z / 2));
    }
    // The camera stands out along the set's front and looks back along its reverse, straight at
    // the point.
    cam.position = point + front * 0.8f;
    cam.rotation = Quaternion.LookRotation(front * -1f);
}

static void Status(TvController tv)
{
    // The second material slot of the body is read as the screen.
    var screen = tv.bodyRenderer.materials[1];
    var texture = screen.mainTexture;
    // A RenderTexture means a video picture, a texture named "RepoTV Static" means static, any
    // other texture means off, and none means nothing.
    var shows = texture == null ? "nothing"
        : texture is RenderTexture ? $"picture of {Path.GetFileName(tv.videoPlayer.url)}"
        : texture.name == "RepoTV Static" ? "static" : "off";
    // The LED counts as lit only when its shared material is the very on-material instance.
    Console.WriteLine($"LED: {(tv.ledRenderer.sharedMaterial == tv.ledOnMaterial ? "lit" : "dark")}");
    Console.WriteLine($"Screen: {shows}, tint {screen.GetColor("_Color").r:0.###}, playback {tv.videoPlayer.time:0.00} s");
    Console.WriteLine($"Sound: volume {tv.audioSource.volume:0.###}{(tv.audioSource.isPlaying ? ", playing" : "")}; static {(tv.staticSource.isPlaying ? $"hissing at {tv.staticSource.volume:0.###}" : "silent")}");
    // Both knob and lever angles come from the Angle helper; the brightness knob is reported by
    // its local x position instead.
    Console.WriteLine($"Volume knob {Angle(tv.volumeKnob.localRotation.z, tv.volumeKnob.localRotation.w):0} deg, brightness knob x {tv.brightnessKnob.localPosition.x:0.###}, switch lever {Angle(tv.shuffleLever.localRotation.x, tv.shuffleLever.localRotation.w):0} deg");
    Console.WriteLine($"Game input last frame: push/pull {PhysGrabber.instance.lastPullPushRead}, grab {PhysGrabber.instance.lastGrabRead}");
}

// The angle of a rotation about one axis, from that axis' quaternion component and w.
static float Angle(float axis, float w) => 2f * MathF.Atan2(axis, w) * 180f / MathF.PI;
