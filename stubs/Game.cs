// Stand-in for the game's own classes: input, game mode, player, sound and managers (global
// namespace). The methods the plug-in patches are NoInlining, so a patch reaches every caller.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>The game's input actions.</summary>
public enum InputKey { Grab, Interact }

/// <summary>
/// The game's input. It reads a state that the host sets before each frame: keys that went down
/// this frame, keys held, wheel notches and the analog push/pull axis.
/// </summary>
public class InputManager : MonoBehaviour
{
    public static InputManager instance;

    public readonly HashSet<InputKey> keysDown = new HashSet<InputKey>();
    public readonly HashSet<InputKey> keysHeld = new HashSet<InputKey>();
    /// <summary>The wheel this frame; also what the game's push/pull reads.</summary>
    public float scrollNotches;
    public float analogAxis;

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyDown(InputKey key) => keysDown.Contains(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyHold(InputKey key) => keysHeld.Contains(key) || keysDown.Contains(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float KeyPullAndPush() => scrollNotches;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyPullAndPushAnalog(out float axis)
    {
        axis = analogAxis;
        return axis != 0f;
    }

    public float GetScrollY() => scrollNotches;
}

/// <summary>The game's helper functions, over the game mode that the host sets.</summary>
public static class SemiFunc
{
    public enum itemVolume { small, medium, large, large_wide, large_high, large_plus }

    public static bool IsMultiplayer() => GameHost.Multiplayer;
    public static bool IsNotMasterClient() => IsMultiplayer() && !PhotonNetwork.IsMasterClient;
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;

    public static bool InputDown(InputKey key) => InputManager.instance && InputManager.instance.KeyDown(key);

    public static int PhotonViewIDPlayerAvatarLocal()
    {
        var view = PlayerController.instance ? PlayerController.instance.GetComponent<PhotonView>() : null;
        return view ? view.ViewID : 0;
    }
}

/// <summary>The local player.</summary>
public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;

    /// <summary>Above 0 while the player's input is disabled; the plug-in reads it by reflection.</summary>
#pragma warning disable CS0414
    private float InputDisableTimer = 0f;
#pragma warning restore CS0414

    private void Awake() => instance = this;
}

/// <summary>
/// The player's hand. Each frame it reads the grab key and push/pull as the game does, and keeps
/// what it read. The host grabs (the player then holds the grab key) and releases.
/// </summary>
public class PhysGrabber : MonoBehaviour
{
    public static PhysGrabber instance;

    public bool grabbed;
    public bool lastGrabRead;
    public float lastPullPushRead;

    private PhysGrabObject held;

    private void Awake() => instance = this;

    private void Update()
    {
        var input = InputManager.instance;
        if (!input) return;
        lastGrabRead = input.KeyDown(InputKey.Grab) || input.KeyHold(InputKey.Grab);
        lastPullPushRead = input.KeyPullAndPush();
    }

    public void Hold(PhysGrabObject o)
    {
        Release();
        grabbed = true;
        held = o;
        o.SetHeldByLocalPlayer(true);
        InputManager.instance.keysHeld.Add(InputKey.Grab);
    }

    public void Release()
    {
        if (held) held.SetHeldByLocalPlayer(false);
        if (grabbed) InputManager.instance.keysHeld.Remove(InputKey.Grab);
        held = null;
        grabbed = false;
    }
}

/// <summary>A sound of the game's; playing it writes a console line.</summary>
public class Sound
{
    public string name;

    public Sound(string name)
    {
        this.name = name;
    }

    public void Play(Vector3 position, float volumeMultiplier = 1f)
    {
        Console.Out.WriteLine(string.Format(CultureInfo.InvariantCulture,
            "[Sound] {0} at ({1:0.00}, {2:0.00}, {3:0.00}) x{4}", name, position.x, position.y, position.z, volumeMultiplier));
    }
}

/// <summary>The game's audio: its mixer's sound master group.</summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public AudioMixerGroup SoundMasterGroup;

    private void Awake()
    {
        instance = this;
        SoundMasterGroup = new AudioMixer("Game Mixer", "Sound Master", "Sound Effects", "Music")
            .FindMatchingGroups("Sound Master")[0];
    }
}

/// <summary>Shared assets of the game, such as the devices' on and off sounds.</summary>
public class AssetManager : MonoBehaviour
{
    public static AssetManager instance;

    public Sound soundDeviceTurnOn = new Sound("Device Turn On");
    public Sound soundDeviceTurnOff = new Sound("Device Turn Off");

    private void Awake() => instance = this;
}

/// <summary>The run's stats: what was bought, and every item the game knows by name.</summary>
public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;

    public Dictionary<string, int> itemsPurchased = new Dictionary<string, int>();
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();

    private void Awake() => instance = this;
}

/// <summary>The level's items: this run's purchases and the truck's slots.</summary>
public class ItemManager : MonoBehaviour
{
    public static ItemManager instance;

    public List<Item> purchasedItems = new List<Item>();
    public List<ItemVolume> itemVolumes = new List<ItemVolume>();

    private void Awake() => instance = this;

    /// <summary>Each bought item, as often as it was bought.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetPurchasedItems()
    {
        purchasedItems.Clear();
        foreach (var bought in StatsManager.instance.itemsPurchased)
        {
            if (!StatsManager.instance.itemDictionary.TryGetValue(bought.Key, out var item)) continue;
            for (int i = 0; i < bought.Value; i++) purchasedItems.Add(item);
        }
    }
}

/// <summary>The game's networked level set-up.</summary>
public class PunManager : MonoBehaviour
{
    public static PunManager instance;

    private void Awake() => instance = this;

    /// <summary>Spawns each purchased item at a free slot of its volume; one console line per item.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TruckPopulateItemVolumes(ItemManager itemManager)
    {
        var free = itemManager.itemVolumes.Where(v => v).ToList();
        foreach (var item in itemManager.purchasedItems.Where(i => i))
        {
            var slot = free.FirstOrDefault(v => v.itemVolume == item.itemVolume);
            if (slot == null)
            {
                Console.Out.WriteLine($"[Truck] No free {item.itemVolume} slot for {item.name}.");
                continue;
            }
            free.Remove(slot);
            var p = slot.transform.position;
            var spawned = GameHost.Spawn(item.name, p);
            Console.Out.WriteLine(spawned
                ? string.Format(CultureInfo.InvariantCulture, "[Truck] {0} placed in a {1} slot at ({2:0.00}, {3:0.00}, {4:0.00}).", item.name, slot.itemVolume, p.x, p.y, p.z)
                : $"[Truck] {item.name} has no prefab to spawn.");
        }
    }
}
