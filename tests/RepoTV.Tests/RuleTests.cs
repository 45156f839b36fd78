/*
 * Checks the rules under the player-facing jobs, including their branches and failure paths: how
 * the video library finds, orders, steps and draws files; what a missing plugins folder leaves;
 * how a timed channel message meets power-on; how truck slots are borrowed for 8K TVs and only by
 * the master client; when the free Television is given; and how out-of-range settings are clamped.
 * Each test calls Boot first, sometimes with a hook that alters the game folder or prefabs before
 * the plug-in loads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using static RepoTV.Tests.World;

namespace RepoTV.Tests;

/// <summary>The rules the jobs rest on: their branches and error paths.</summary>
public class RuleTests
{
    [Fact]
    public void VideoLibrary_OrdersByNameWrapsAndAvoids()
    {
        // The library folder holds B.mp4, a.mp4, c.webm and notes.txt, and another plug-in's
        // Television Videos folder holds a second a.mp4.
        Boot(videos: new[] { ("B.mp4", 1), ("a.mp4", 1), ("c.webm", 1), ("notes.txt", 1) }, beforeLoad: () =>
        {
            var other = Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "plugins", "other", "Television Videos")).FullName;
            File.WriteAllBytes(Path.Combine(other, "a.mp4"), Mp4(1));
        });

        // The text file is left out and the duplicate a.mp4 counts once, giving three videos.
        Assert.Equal(3, VideoLibrary.Count);
        // Names order without regard to case (a, B, c), and stepping up from the last wraps to the
        // first.
        Assert.Equal(new[] { "a.mp4", "B.mp4", "c.webm" }, new[] { "c.webm", "a.mp4", "B.mp4" }.Select(n => VideoLibrary.Step(n, 1)));
        Assert.Equal("c.webm", VideoLibrary.Step("a.mp4", -1));
        // Stepping from a name not in the library lands on the first video, even when stepping
        // down.
        Assert.Equal("a.mp4", VideoLibrary.Step("gone.mp4", -1));
        // The a.mp4 in the library's own folder is the one returned, not the other plug-in's copy.
        Assert.Equal(Path.Combine(VideoFolder, "a.mp4"), VideoLibrary.PathFor("a.mp4"));
        Assert.Null(VideoLibrary.PathFor("notes.txt"));
        Assert.Null(VideoLibrary.PathFor(null));
        Assert.Equal("c.webm", VideoLibrary.RandomAvoiding(new HashSet<string> { "a.mp4", "B.mp4" }));
        // With every video avoided, a draw still returns one of them rather than nothing.
        Assert.Contains(VideoLibrary.RandomAvoiding(new HashSet<string> { "a.mp4", "B.mp4", "c.webm" }), new[] { "a.mp4", "B.mp4", "c.webm" });
    }

    [Fact]
    public void VideoLibrary_WithoutAPluginsFolder_HasNothing()
    {
        // The whole plugins folder is deleted before load, so the library finds nothing and the
        // log names the missing folder.
        Boot(beforeLoad: () => Directory.Delete(Path.Combine(Folder, "BepInEx", "plugins"), true));

        Assert.Equal(0, VideoLibrary.Count);
        Assert.Null(VideoLibrary.First);
        Assert.Null(VideoLibrary.Random());
        Assert.Contains("Television Videos", Log.ToString());
    }

    [Fact]
    public void ChannelMessage_JustBeforePowerOnStartsThere_AnOldOneWaitsForTheHost()
    {
        Boot();
        GameHost.Multiplayer = true;
        var tv = Spawn("Item Television");
        var view = tv.GetComponent<PhotonView>();
        var toggle = tv.GetComponent<ItemToggle>();

        // The message is stamped 0.53 s ahead, and power-on follows at once, so playback begins on
        // b.mp4 instead of the first video.
        view.RPC("RepoTV_PlayRPC", RpcTarget.All, "b.mp4", PhotonNetwork.Time + 0.53);
        toggle.ToggleItem(true, 1);
        Wait(0.7f);
        Assert.Equal("b.mp4", Shows(tv));

        toggle.ToggleItem(false, 1);
        Wait(0.1f);
        // This message arrives while the set is off, and is 3 s old by the time power returns.
        view.RPC("RepoTV_PlayRPC", RpcTarget.All, "c.mp4", PhotonNetwork.Time);
        Wait(3f);
        toggle.ToggleItem(true, 1);
        Wait(0.7f);
        // After power-on the set shows static for at least 0.7 s, and c.mp4 plays within the next
        // second.
        Assert.Equal("static", Shows(tv));
        Wait(1f);
        Assert.Equal("c.mp4", Shows(tv));
    }

    [Fact]
    public void TruckSlots_BorrowLargestSparesFirstAndWarnWhenFull()
    {
        Boot();
        var bought = StatsManager.instance.itemsPurchased;
        bought["Item Television"] = 2;
        bought["Item 8K TV"] = 3;

        // Three missing wide slots: the large_plus, no large (both hold Televisions), the
        // large_high, then one medium.
        GameHost.Truck();
        // Counts every truck slot by size so each size's total can be checked.
        var slots = ItemManager.instance.itemVolumes.GroupBy(v => v.itemVolume).ToDictionary(g => g.Key, g => g.Count());
        Assert.Equal(3, slots[SemiFunc.itemVolume.large_wide]);
        Assert.Equal(2, slots[SemiFunc.itemVolume.large]);
        Assert.Equal(2, slots[SemiFunc.itemVolume.medium]);
        Assert.DoesNotContain("The truck is full", Log.ToString());

        bought["Item 8K TV"] = 10;
        GameHost.Truck();
        // 7 more wanted; 2 medium and 3 small spares give 5, so 2 sets find no slot.
        Assert.Contains("The truck is full: 2 8K TV(s)", Log.ToString());
    }

    [Fact]
    public void TruckSlots_AreLeftToTheMasterClient()
    {
        Boot();
        GameHost.Multiplayer = true;
        // This player is not the master client, so loading the truck adds no wide slot for the
        // bought 8K TV.
        PhotonNetwork.IsMasterClient = false;
        StatsManager.instance.itemsPurchased["Item 8K TV"] = 1;

        GameHost.Truck();
        Assert.DoesNotContain(ItemManager.instance.itemVolumes, v => v.itemVolume == SemiFunc.itemVolume.large_wide);
    }

    [Fact]
    public void FreeTelevision_NeverLowersACount_AndNeedsARegisteredTelevision()
    {
        Boot("[Testing]\nStartWithTV = true\n");
        StatsManager.instance.itemsPurchased["Item Television"] = 3;
        GameHost.Truck();
        // Three Televisions already bought stay three: the free one neither lowers the count nor
        // adds a fourth.
        Assert.Equal(3, ItemManager.instance.purchasedItems.Count(i => i.name == "Item Television"));

        // The tracker prefab is destroyed before load, so no Television is registered and the free
        // one is never added.
        Boot("[Testing]\nStartWithTV = true\n",
            beforeLoad: () => Object.DestroyImmediate(Resources.Load<GameObject>("Items/Item Valuable Tracker")));
        GameHost.Truck();
        Assert.False(StatsManager.instance.itemsPurchased.ContainsKey("Item Television"));
    }

    [Fact]
    public void Settings_AreClampedIntoTheirRanges()
    {
        Boot("[Audio]\nMaxVolume = 3\nHearingDistance = 1\n[Item]\nFlatMass = 99\n");

        // Out-of-range values are pulled to the nearest bound: MaxVolume 3 to 1, HearingDistance 1
        // to 5, FlatMass 99 to 15.
        Assert.Equal((1f, 5f, 15f), (Plugin.MaxVolume.Value, Plugin.HearingDistance.Value, Plugin.FlatMass.Value));
        Assert.Contains("MaxVolume = 1", File.ReadAllText(Path.Combine(Folder, "BepInEx", "config", "tvmodder.repotv.cfg")));
        // The clamped hearing distance is what a spawned set's audio uses as its maximum distance.
        Assert.Equal(5f, Spawn("Item Television").audioSource.maxDistance);
    }
}
