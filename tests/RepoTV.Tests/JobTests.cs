/*
 * Plays each feature of the plug-in the way a player meets it, in one test per job. Every test
 * first calls Boot, optionally with config text, a video list or a hook run before the plug-in
 * loads, and then spawns sets and works them through the World helpers: pressing parts, aiming,
 * scrolling and waiting simulated time. The checks read what a player would notice: registered
 * items and prices, the LED, what the screen shows, sounds, tint and knob positions. A second Boot
 * within one test starts the game over, and GameHost.Multiplayer stays set for the rest of a test.
 */
using System.IO;
using System.Linq;
using Photon.Pun;
using RepoTV.Model;
using UnityEngine;
using Xunit;
using static RepoTV.Tests.World;

namespace RepoTV.Tests;

/// <summary>One short test a job of shared/DESIGN.md, as the player meets it.</summary>
public class JobTests
{
    [Fact]
    public void Load_WritesTheSettingsAndRegistersEveryItem()
    {
        // With no config text, the settings file is written with its defaults, which the
        // HearingDistance check below reads back.
        Boot();

        foreach (var line in new[] { "Registered the Television item.", "Registered the 8K TV item.", "Registered the 8K TV as loot", "Registered the TV Cart item." })
            Assert.Contains(line, Log.ToString());
        // Ordinal order compares character codes: "8" sorts before "T", and "TV Cart" before
        // "Television" because "V" comes before "e".
        Assert.Equal(new[] { "Item 8K TV", "Item TV Cart", "Item Television" }, GameHost.ItemPrefabs.Keys.Order(System.StringComparer.Ordinal));
        Assert.Contains("HearingDistance = 20", File.ReadAllText(Path.Combine(Folder, "BepInEx", "config", "tvmodder.repotv.cfg")));
    }

    [Fact]
    public void Television_IsTheTrackerRepricedAndWorks()
    {
        // Config text uses section headers and key = value lines; PriceMultiplier 2 should double
        // the tracker's top price, and Mass 3 gives mass 3 with angular damping 6 and linear
        // damping 1.5.
        Boot("[Item]\nPriceMultiplier = 2\nMass = 3\n");
        var tracker = Resources.Load<GameObject>("Items/Item Valuable Tracker").GetComponent<ItemAttributes>().item;
        var item = StatsManager.instance.itemDictionary["Item Television"];
        var body = GameHost.ItemPrefabs["Item Television"].GetComponent<Rigidbody>();

        Assert.Equal(tracker.value.valueMax * 2, item.value.valueMax);
        Assert.Equal((3f, 6f, 1.5f), (body.mass, body.angularDamping, body.linearDamping));
        Assert.Equal(SemiFunc.itemVolume.large, item.itemVolume);
        var tv = Spawn("Item Television");
        SwitchOn(tv);
        Assert.Equal("a.mp4", Shows(tv));

        // The set's own material copies go with it.
        var copies = tv.bodyRenderer.sharedMaterials;
        // Unity destroys objects at the end of the frame, so a frame must pass before the material
        // copies read as gone.
        Object.Destroy(tv.gameObject);
        Wait(Frame);
        Assert.All(copies, m => Assert.False(m));
    }

    [Fact]
    public void EightK_IsWideDoublePricedHeavyTurnedAndWorks()
    {
        Boot();
        var tracker = Resources.Load<GameObject>("Items/Item Valuable Tracker").GetComponent<ItemAttributes>().item;
        var item = StatsManager.instance.itemDictionary["Item 8K TV"];

        Assert.Equal(SemiFunc.itemVolume.large_wide, item.itemVolume);
        Assert.Equal(tracker.value.valueMin * 2, item.value.valueMin);
        Assert.Equal(4f, GameHost.ItemPrefabs["Item 8K TV"].GetComponent<Rigidbody>().mass);
        var tv = Spawn("Item 8K TV");
        // A difference of length 0 to three decimals means the spawned 8K set faces world +x.
        Assert.Equal(0f, (tv.transform.forward - Vector3.right).magnitude, 3);
        SwitchOn(tv);
        Assert.Equal("a.mp4", Shows(tv));
    }

    [Fact]
    public void Loot_IsAValuableWithItsOwnPower()
    {
        Boot();
        Assert.True(GameHost.ValuablePrefabs.ContainsKey("Valuable 8K TV"));

        var tv = Spawn("Valuable 8K TV");
        // The loot version has no ItemToggle, yet SwitchOn still lights it and plays the first
        // video.
        Assert.Null(tv.GetComponent<ItemToggle>());
        SwitchOn(tv);
        Assert.True(LedLit(tv));
        Assert.Equal("a.mp4", Shows(tv));
    }

    [Fact]
    public void Cart_IsTheMediumCartWithShelvesAndATv()
    {
        Boot();
        var cart = GameHost.ItemPrefabs["Item TV Cart"].transform;

        Assert.NotNull(cart.Find("AV Cart Mesh"));
        // Casting the transform enumerates only its direct children, so exactly seven wall
        // colliders must sit directly under the cart.
        Assert.Equal(7, cart.Cast<Transform>().Count(t => t.name.Contains("Cart Wall Collider")));
        // The handle's renderer is searched among inactive children as well and must be enabled.
        Assert.True(cart.Find("Cart Handle").GetComponentInChildren<Renderer>(true).enabled);
        var tv = Spawn("Item TV Cart");
        SwitchOn(tv);
        Assert.Equal("a.mp4", Shows(tv));
    }

    [Fact]
    public void Flags_LeaveTheirItemOut_AndAFailedBuildLeavesTheOthers()
    {
        // The hook destroys the wide cooler valuable before the plug-in loads, so building the 8K
        // loot fails; the two flags leave their items out, and the Television must still register.
        Boot("[Item]\nEnableTvCart = false\nEnable8KTV = false\n",
            beforeLoad: () => Object.DestroyImmediate(Resources.Load<GameObject>("Valuables/05 Wide/Valuable Arctic Sample Cooler Wide")));

        Assert.Equal(new[] { "Item Television" }, GameHost.ItemPrefabs.Keys);
        Assert.Contains("Failed to build the 8K TV loot", Log.ToString());
        Assert.Empty(GameHost.ValuablePrefabs);
    }

    [Fact]
    public void Power_LightsPlaysAfterTheLeadTurnsOffAndResumes()
    {
        Boot();
        var tv = Spawn("Item Television");

        Press(tv, "Power Button");
        // Three frames after the press the set is on but still showing static with hiss; by 0.6 s
        // the first video has replaced it and the hiss has stopped.
        Wait(3 * Frame);
        Assert.True(LedLit(tv));
        Assert.Equal("static", Shows(tv));
        Assert.True(tv.staticSource.isPlaying);
        Wait(0.6f);
        Assert.Equal("a.mp4", Shows(tv));
        Assert.False(tv.staticSource.isPlaying);

        Press(tv, "Channel Up");
        // The channel is stepped while on, then power goes off: LED dark, screen off and both
        // sound sources silent.
        Press(tv, "Power Button");
        Wait(Frame);
        Assert.False(LedLit(tv));
        Assert.Equal("off", Shows(tv));
        Assert.False(tv.audioSource.isPlaying || tv.staticSource.isPlaying);
        SwitchOn(tv);
        // Switching back on resumes on the channel stepped to before power went off.
        Assert.Equal("b.mp4", Shows(tv));
    }

    [Fact]
    public void Power_FirstOnIsRandomWhenStartOnRandomChannel()
    {
        Boot("StartOnRandomChannel = true\n");
        // Twelve sets stand 3 m apart so each one's first switch-on is a separate draw.
        var firsts = Enumerable.Range(0, 12).Select(i => Spawn("Item Television", 3f * i)).ToList()
            .Select(tv => { SwitchOn(tv); return Shows(tv); }).ToList();

        Assert.All(firsts, f => Assert.Contains(f, new[] { "a.mp4", "b.mp4", "c.mp4" }));
        // More than one distinct first video shows the start is drawn, not fixed.
        Assert.True(firsts.Distinct().Count() > 1);
    }

    [Fact]
    public void Channels_StepInNameOrderWrapAndOnlyClickWhileOff()
    {
        Boot();
        var tv = Spawn("Item Television");
        SwitchOn(tv);

        var seen = new[] { "Channel Up", "Channel Up", "Channel Up", "Channel Down" }
            .Select(b => { Press(tv, b); Wait(1f); return Shows(tv); });
        Assert.Equal(new[] { "b.mp4", "c.mp4", "a.mp4", "c.mp4" }, seen);

        Press(tv, "Power Button");
        var sounds = Sounds();
        Press(tv, "Channel Up");
        // While the set is off, Channel Up makes exactly one sound.
        Assert.Equal(sounds + 1, Sounds());
        SwitchOn(tv);
        // Power-on still shows c.mp4, so the press made while off did not change the channel.
        Assert.Equal("c.mp4", Shows(tv));
    }

    [Fact]
    public void RandomSwitch_FlipsTheLeverDrawsUnseenAndWalksBack()
    {
        // Six videos named 0.mp4 to 5.mp4, so the name order is also the digit order.
        var six = Enumerable.Range(0, 6).Select(i => ($"{i}.mp4", 9)).ToArray();
        Boot(videos: six);
        var tv = Spawn("Item Television");
        SwitchOn(tv);

        Press(tv, "Random Switch");
        Wait(0.2f);
        // Within 0.2 s of the press the lever stands at 32 degrees about its x axis.
        Assert.Equal(32f, Angle(tv.shuffleLever.localRotation.x, tv.shuffleLever.localRotation.w), 1);
        var walk = Enumerable.Range(0, 3).Select(_ => { Press(tv, "Channel Up"); Wait(1f); return Shows(tv); }).ToList();
        // Six videos keep a window of three: each draw differs from the three before it.
        Assert.Equal(4, walk.Prepend("0.mp4").Distinct().Count());

        Press(tv, "Channel Down");
        Wait(1f);
        // Channel Down walks the draws back in reverse: first walk[1], then walk[0].
        Assert.Equal(walk[1], Shows(tv));
        Press(tv, "Channel Down");
        Wait(1f);
        Assert.Equal(walk[0], Shows(tv));

        Press(tv, "Random Switch");
        Wait(0.2f);
        // Pressing the switch again turns the lever to -32 degrees.
        Assert.Equal(-32f, Angle(tv.shuffleLever.localRotation.x, tv.shuffleLever.localRotation.w), 1);
        Press(tv, "Channel Up");
        Wait(1f);
        // Back in order mode the next channel follows walk[0] by name: from "4.mp4" comes 5.mp4,
        // and from "5.mp4" (5 + 1) % 6 gives 0.mp4.
        Assert.Equal($"{(walk[0][0] - '0' + 1) % 6}.mp4", Shows(tv));
    }

    [Fact]
    public void VolumeKnob_StepsFivePercentAndHoldsThePushPull()
    {
        // MaxVolume 0.8 scales the set's volume: one notch from 0.5 to 0.55 gives 0.44, and the
        // static plays at 35 % of that, 0.154.
        Boot("[Audio]\nMaxVolume = 0.8\n");
        var tv = Spawn("Item Television");

        Aim(tv, "Volume Knob");
        Scroll(1);
        Assert.Equal(0.55f * 0.8f, tv.audioSource.volume, 4);
        Assert.Equal(0.55f * 0.8f * 0.35f, tv.staticSource.volume, 4);
        Assert.Equal(0.1f * 135f, Angle(tv.volumeKnob.localRotation.z, tv.volumeKnob.localRotation.w), 1);
        // While a control is aimed at, the scroll goes to the knob and the game reads no push or
        // pull.
        Assert.Equal(0f, PhysGrabber.instance.lastPullPushRead);

        Aim(tv, "away");
        // After aiming away and two frames, the scroll reaches the game as push/pull -1 and the
        // volume stays at 0.44.
        Wait(2 * Frame);
        Scroll(-1);
        Assert.Equal(-1f, PhysGrabber.instance.lastPullPushRead);
        Assert.Equal(0.55f * 0.8f, tv.audioSource.volume, 4);
    }

    [Fact]
    public void BrightnessSlider_StepsTheKnobAndTheTint()
    {
        Boot();
        var tv = Spawn("Item Television");
        SwitchOn(tv);
        var knob = tv.brightnessKnob.localPosition.x;

        Aim(tv, "Brightness Slider");
        Scroll(1);
        Scroll(1);
        // 0.5 + 2 notches is 0.6: 0.55 x Lerp(0.4, 1.6, 0.6) = 0.616.
        Assert.Equal(0.616f, Screen(tv).GetColor("_Color").r, 3);
        // Brightening moves the slider knob toward lower local x.
        Assert.True(tv.brightnessKnob.localPosition.x < knob);
    }

    [Fact]
    public void Grab_OverAControlPressesIt_UnlessSomethingIsHeld()
    {
        Boot();
        var tv = Spawn("Item Television");

        Aim(tv, "Power Button");
        Press(InputKey.Grab);
        Wait(Frame);
        Assert.True(LedLit(tv));
        // Grab over a control presses it and is kept from the game, which reads no grab.
        Assert.False(PhysGrabber.instance.lastGrabRead);

        Aim(tv, "Volume Knob");
        Press(InputKey.Grab);
        // Grab on the volume knob leaves the volume at its starting 0.5 and is still kept from the
        // game.
        Assert.Equal(0.5f, tv.audioSource.volume, 4);
        Assert.False(PhysGrabber.instance.lastGrabRead);

        // While another set, 3 m aside, is held, grab goes to the game; the LED staying lit after
        // the frame shows the power button was not pressed again.
        PhysGrabber.instance.Hold(Spawn("Item Television", 3f).GetComponent<PhysGrabObject>());
        Aim(tv, "Power Button");
        Press(InputKey.Grab);
        Assert.True(PhysGrabber.instance.lastGrabRead);
        Wait(Frame);
        Assert.True(LedLit(tv));
    }

    [Fact]
    public void HoldingTheSet_InteractOnItsBodySwitchesIt()
    {
        Boot();
        var tv = Spawn("Item Television");
        Aim(tv, "TV Mesh");
        // The set being held is the one aimed at, so Interact on its body toggles power: on, then
        // off.
        PhysGrabber.instance.Hold(tv.GetComponent<PhysGrabObject>());

        Press();
        Wait(Frame);
        Assert.True(LedLit(tv));
        Press();
        Wait(Frame);
        Assert.False(LedLit(tv));
    }

    [Fact]
    public void AtAVideosEnd_TheSetMovesToTheNext()
    {
        // Two videos of length 1 each, so the set reaches the end of the first within the test.
        Boot(videos: new[] { ("a.mp4", 1), ("b.mp4", 1) });
        var tv = Spawn("Item Television");
        SwitchOn(tv);

        // a.mp4 started 0.53 s after the press, so it ends 0.55 s from now; b.mp4 starts 0.53 s later.
        Assert.Equal("a.mp4", Shows(tv));
        Wait(0.6f);
        Assert.Equal("static", Shows(tv));
        Wait(0.6f);
        Assert.Equal("b.mp4", Shows(tv));
    }

    [Fact]
    public void NoVideos_NoLocalFileOrAFailingFile_ShowStaticAndHiss()
    {
        Boot(videos: new (string, int)[0]);
        var tv = Spawn("Item Television");
        SwitchOn(tv);
        Wait(1f);
        Assert.Equal("static", Shows(tv));
        Assert.True(tv.staticSource.isPlaying);
        // 80 % of the picture's 0.55 x Lerp(0.4, 1.6, 0.5).
        Assert.Equal(0.44f, Screen(tv).GetColor("_Color").r, 3);

        // A second Boot starts the game over; multiplayer is turned on only after the set is
        // already on.
        Boot();
        tv = Spawn("Item Television");
        SwitchOn(tv);
        GameHost.Multiplayer = true;
        // A play message naming a file the library doesn't have gives static and a log line.
        tv.GetComponent<PhotonView>().RPC("RepoTV_PlayRPC", RpcTarget.All, "nowhere.mp4", PhotonNetwork.Time);
        Wait(1f);
        Assert.Equal("static", Shows(tv));
        Assert.Contains("No local copy of \"nowhere.mp4\"", Log.ToString());

        // From a name it doesn't know, the channel steps to the first video, whose file is gone.
        File.Delete(Path.Combine(VideoFolder, "a.mp4"));
        // The file was deleted after the library was read, so the step still picks a.mp4, whose
        // playback then fails into static and hiss.
        Press(tv, "Channel Up");
        Wait(1f);
        Assert.Equal("static", Shows(tv));
        Assert.True(tv.staticSource.isPlaying);
        Assert.Contains("Video error on \"a.mp4\"", Log.ToString());
    }

    [Fact]
    public void SeveralPlayers_FollowEveryControlThroughTheView()
    {
        Boot();
        GameHost.Multiplayer = true;
        foreach (var name in new[] { "Item Television", "Valuable 8K TV" })
        {
            var mine = Spawn(name);
            var theirs = Spawn(name, 3f);
            // Sharing one ViewID makes the second set stand for another player's copy: every
            // message the first sends reaches it. It stands 3 m aside so aiming never hits it.
            theirs.GetComponent<PhotonView>().ViewID = mine.GetComponent<PhotonView>().ViewID;

            SwitchOn(mine);
            Press(mine, "Channel Up");
            Aim(mine, "Volume Knob");
            Scroll(1);
            Aim(mine, "Brightness Slider");
            Scroll(2);
            Press(mine, "Random Switch");
            Wait(1f);

            Assert.True(LedLit(theirs));
            Assert.Equal("b.mp4", Shows(theirs));
            // Playback positions must agree to three decimals, not just the video name.
            Assert.Equal(mine.videoPlayer.time, theirs.videoPlayer.time, 3);
            Assert.Equal(mine.audioSource.volume, theirs.audioSource.volume, 4);
            Assert.Equal(Screen(mine).GetColor("_Color").r, Screen(theirs).GetColor("_Color").r, 4);
            Assert.Equal(mine.shuffleLever.localRotation.x, theirs.shuffleLever.localRotation.x, 4);
            // Both sets go before the next pass so its spawns are the only sets left.
            Object.Destroy(mine.gameObject);
            Object.Destroy(theirs.gameObject);
        }
    }

    [Fact]
    public void StartWithTV_GivesTheRunOneFreeTelevision()
    {
        Boot("[Testing]\nStartWithTV = true\n");

        GameHost.Truck();
        // With StartWithTV, loading the truck adds exactly one Television to the purchased items.
        Assert.Single(ItemManager.instance.purchasedItems, i => i.name == "Item Television");
    }

    [Fact]
    public void Truck_LendsSpareSlotsToEightKTvs()
    {
        Boot();
        StatsManager.instance.itemsPurchased["Item 8K TV"] = 1;

        GameHost.Truck();
        // One 8K TV gets exactly one wide slot, lent from the large_plus spare, which is then
        // gone.
        Assert.Single(ItemManager.instance.itemVolumes, v => v.itemVolume == SemiFunc.itemVolume.large_wide);
        Assert.DoesNotContain(ItemManager.instance.itemVolumes, v => v.itemVolume == SemiFunc.itemVolume.large_plus);
    }

    [Fact]
    public void Equipping_TurnsTheSetOffAndHighlightsNothing()
    {
        Boot();
        var tv = Spawn("Item Television");
        SwitchOn(tv);
        Aim(tv, "Power Button");
        // Aiming at the power button scales it above 1.1 times its resting size; equipping turns
        // the set off and returns the button to exactly its resting scale.
        Assert.True(tv.powerButton.localScale.x > TvLayout.Crt.ControlScale * 1.1f);

        tv.GetComponent<ItemEquippable>().SetEquipped(true);
        Wait(0.2f);
        Assert.False(LedLit(tv));
        Assert.Equal("off", Shows(tv));
        Assert.Equal(TvLayout.Crt.ControlScale, tv.powerButton.localScale.x, 4);
    }
}
