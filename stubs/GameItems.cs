// Stand-in for the game's own item classes: item assets, their parts, valuables, and the toggle,
// equip and grab state that the plug-in reads and drives.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>A price range.</summary>
public class Value : ScriptableObject
{
    public float valueMin;
    public float valueMax;
}

/// <summary>An item asset: what the shop sells and the truck holds.</summary>
public class Item : ScriptableObject
{
    public string itemName;
    public string itemNameLocalized;
    public string description;
    public bool physicalItem;
    public Value value;
    public SemiFunc.itemVolume itemVolume;
    public Quaternion spawnRotationOffset = Quaternion.identity;
}

/// <summary>Physics settings that a prefab refers to.</summary>
public class PhysAttribute : ScriptableObject
{
    public float mass;
}

/// <summary>Ties a prefab to its Item asset.</summary>
public class ItemAttributes : MonoBehaviour
{
    public Item item;
}

/// <summary>An item slot (in the truck or the shop) of one volume.</summary>
public class ItemVolume : MonoBehaviour
{
    public SemiFunc.itemVolume itemVolume;
}

/// <summary>The item's highlight light and the renderers it applies to.</summary>
public class ItemLight : MonoBehaviour
{
    public List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
}

/// <summary>An object that is not loot; its physics preset.</summary>
public class NotValuableObject : MonoBehaviour
{
    public PhysAttribute physAttributePreset;
}

/// <summary>The Valuable Tracker's tracking part.</summary>
public class ItemTracker : MonoBehaviour { }

/// <summary>An item's battery.</summary>
public class ItemBattery : MonoBehaviour { }

/// <summary>Loot that a level spawns and the player sells; its price range.</summary>
public class ValuableObject : MonoBehaviour
{
    public Value valuePreset;
}

/// <summary>An object the player can pick up; whether the local player holds it.</summary>
public class PhysGrabObject : MonoBehaviour
{
    private bool heldByLocalPlayer;

    internal bool HeldByLocalPlayer => heldByLocalPlayer;

    internal void SetHeldByLocalPlayer(bool held) => heldByLocalPlayer = held;
}

/// <summary>An item the player can put in the inventory; whether it is there.</summary>
public class ItemEquippable : MonoBehaviour
{
    private bool isEquipped;

    internal bool IsEquipped => isEquipped;

    /// <summary>The host: the player equips or unequips it.</summary>
    public void SetEquipped(bool on) => isEquipped = on;
}

/// <summary>
/// An item's on/off state. The game toggles it when the local player holds it and presses
/// interact, unless disabled; an equipped item with autoTurnOffWhenEquipped turns itself off.
/// </summary>
public class ItemToggle : MonoBehaviour
{
    public bool toggleState;
    public bool autoTurnOffWhenEquipped;
    public bool playSound;
    private bool disabled = false;

    private PhotonView photonView;
    private ItemEquippable itemEquippable;
    private PhysGrabObject physGrabObject;

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
        itemEquippable = GetComponent<ItemEquippable>();
        physGrabObject = GetComponent<PhysGrabObject>();
    }

    private void Update()
    {
        if (toggleState && autoTurnOffWhenEquipped && itemEquippable && itemEquippable.IsEquipped)
            ToggleItem(false, SemiFunc.PhotonViewIDPlayerAvatarLocal());
        else if (!disabled && physGrabObject && physGrabObject.HeldByLocalPlayer && SemiFunc.InputDown(InputKey.Interact))
            ToggleItem(!toggleState, SemiFunc.PhotonViewIDPlayerAvatarLocal());
    }

    /// <summary>In multiplayer every player's copy, through the PhotonView.</summary>
    public void ToggleItem(bool toggle, int player = -1)
    {
        if (SemiFunc.IsMultiplayer() && photonView)
            photonView.RPC(nameof(ToggleItemRPC), RpcTarget.All, toggle, player);
        else
            ToggleItemRPC(toggle, player);
    }

    [PunRPC]
    private void ToggleItemRPC(bool toggle, int player)
    {
        toggleState = toggle;
        var assets = AssetManager.instance;
        if (playSound && assets)
            (toggle ? assets.soundDeviceTurnOn : assets.soundDeviceTurnOff).Play(transform.position);
    }
}
