using System.Linq;
using SBGItems;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

/// Each item from the give to its end, through the plug-in's start and the game stand-in.
public class ItemTests
{
    static bool Knocked(PlayerInfo p) => p.Movement.IsKnockedOutOrRecovering;
    static void Use(PlayerInfo p) { p.Inventory.TryUseItem(false, true); World.Frames(1); }
    static void Swing(PlayerInfo p) { p.AsGolfer.StartSwingCharge(); World.Frames(45); p.AsGolfer.ReleaseSwing(); World.Frames(1); }

    [Fact]
    public void CurryKnocksOutOthersNearTheEater()
    {
        World.Reset();
        var guest = World.Guest;
        World.GiveTo(guest, ModItem.Curry);
        PlayerAudio.Played.Clear();
        Use(guest);
        // The mod's own eat clip (curry_eat, at its level) plays instead of the game's burger sound.
        Assert.Empty(PlayerAudio.Played);
        Assert.Equal(0.158f, FMOD.System.Played[^1].Volume, 3);
        World.Frames(20);
        Assert.False(Knocked(World.Me));
        World.Frames(40);
        Assert.True(Knocked(World.Me));
        Assert.False(Knocked(guest));
        guest.Inventory.ServerTryAddItem(ItemType.JumboBurger, 1);
        Use(guest);
        Assert.Contains("use JumboBurger", PlayerAudio.Played);
    }

    [Fact]
    public void HeadsetBlocksTheFirstKnockoutThenBreaks()
    {
        World.Reset();
        var guest = World.Guest;
        World.GiveTo(World.Me, ModItem.Headphones);
        Use(World.Me);
        Assert.Contains(Effects.All, fx => fx.Item == ModItem.Headphones);
        World.Frames(1);
        Assert.True(GameObject.Find("SBGItemsHeadset").transform.IsChildOf(World.Me.HeadBone));
        World.GiveTo(guest, ModItem.Curry);
        Use(guest);
        World.Frames(60);
        Assert.False(Knocked(World.Me));
        Assert.DoesNotContain(Effects.All, fx => fx.Item == ModItem.Headphones);
        Assert.Null(GameObject.Find("SBGItemsHeadset"));
        World.Frames(120);
        Assert.True(Knocked(World.Me));

        // A guest's airhorn blast is ignored and uses the headset up; the next one knocks out.
        World.Reset();
        World.GiveTo(World.Me, ModItem.Headphones);
        Use(World.Me);
        guest.Inventory.EquippedItemIndex = 0;
        guest.Inventory.ServerTryAddItem(ItemType.Airhorn, 1);
        Use(guest);
        Assert.False(Knocked(World.Me));
        Assert.DoesNotContain(Effects.All, fx => fx.Item == ModItem.Headphones);
        World.Frames(120);
        guest.Inventory.ServerTryAddItem(ItemType.Airhorn, 1);
        Use(guest);
        Assert.True(Knocked(World.Me));
    }

    [Fact]
    public void GumCatchesAndSlingsBack()
    {
        World.Reset();
        World.GiveTo(World.Me, ModItem.Gum);
        Use(World.Me);
        World.Frames(120);
        var splat = Object.FindObjectsByType<Landmine>(FindObjectsSortMode.None).Single().transform.position;
        Assert.True(splat.z > 5f);
        // A player who comes near sets off the armed gum, which catches it and never explodes.
        Landmine.Explosions.Clear();
        World.Guest.transform.position = splat;
        World.Frames(60);
        Assert.Empty(Landmine.Explosions);
        World.Me.transform.position = splat + Vector3.back * 1.5f;
        World.Frames(480);
        Assert.True(World.Me.transform.position.z < splat.z - 10f);

        // A dropped gum lies where it fell until a swing sends it at the golfer ahead, who is caught.
        World.Reset();
        World.Guest.transform.position = new Vector3(2.5f, 0f, 6f);
        World.GiveTo(World.Me, ModItem.Gum);
        World.Me.Inventory.CmdDropItemAt(0);
        World.Frames(120);
        Assert.Equal(new Vector3(0f, 0f, 1f), Object.FindObjectsByType<Landmine>(FindObjectsSortMode.None).Single().transform.position);
        Swing(World.Me);
        World.Frames(120);
        Assert.Empty(Object.FindObjectsByType<Landmine>(FindObjectsSortMode.None));

        // With nobody ahead, the golfer the gumball strikes (the game's collision) is the one caught, and is not pushed.
        World.Reset();
        World.GiveTo(World.Me, ModItem.Gum);
        World.Me.Inventory.CmdDropItemAt(0);
        World.Frames(2);
        Swing(World.Me);
        var gum = Object.FindObjectsByType<Landmine>(FindObjectsSortMode.None).Single();
        World.Guest.AsHittable.HitWithSwingProjectile(Vector3.zero, Vector3.forward, 1f, gum.AsEntity.AsHittable, false, SwingType.Regular, World.Me);
        Assert.Equal(Vector3.zero, World.Guest.Movement.Velocity);
        World.Frames(120);
        Assert.Empty(Object.FindObjectsByType<Landmine>(FindObjectsSortMode.None));
    }

    [Fact]
    public void MiloJrShrinksAndCannotBeLockedOnForItsDuration()
    {
        World.Reset();
        var guest = World.Guest;
        World.GiveTo(guest, ModItem.BrianJr);
        Use(guest);
        World.GiveTo(World.Me, ModItem.BrianJr);
        Use(World.Me);
        World.Frames(60);
        // Each player's own client scales its body.
        Assert.Equal(Cfg.BrianJrScale.Value, World.Me.Movement.NetworkcharacterScale, 2);
        // A swing at the shrunken guest does not lock on to it, so it stays standing.
        guest.transform.position = new Vector3(0f, 0f, 1.2f);
        Swing(World.Me);
        Assert.False(Knocked(guest));
        World.Frames((int)(Cfg.BrianJrDuration.Value * 60f) + 60);
        Assert.Equal(1f, World.Me.Movement.NetworkcharacterScale, 2);
        guest.transform.position = new Vector3(0f, 0f, 1.2f);
        Swing(World.Me);
        Assert.True(Knocked(guest));
    }

    [Fact]
    public void TheWorldFreezesOthersAndHoldsBallsUntilItEnds()
    {
        World.Reset();
        VfxManager.Played.Clear();
        var guest = World.Guest;
        // The guest fires a rocket at the host from 15 m; it is held where it is for the window.
        guest.Movement.MoveInput = Vector3.back;
        World.Frames(1);
        guest.Movement.MoveInput = Vector3.zero;
        guest.transform.position = new Vector3(0f, 0f, 15f);
        guest.Inventory.EquippedItemIndex = 0;
        guest.Inventory.ServerTryAddItem(ItemType.RocketLauncher, 1);
        Use(guest);
        World.GiveTo(World.Me, ModItem.Curry);
        World.Me.Inventory.CmdDropItemAt(0);
        var item = Object.FindObjectsByType<PhysicalItem>(FindObjectsSortMode.None).Single().AsEntity.Rigidbody;
        World.GiveTo(World.Me, ModItem.TheWorld);
        Use(World.Me);
        var rocket = Object.FindObjectsByType<Rocket>(FindObjectsSortMode.None).Single().transform;
        var heldAt = rocket.position;
        World.Frames(5);
        Assert.Equal(heldAt, rocket.position);
        Assert.Equal(FrozenState.Frozen, guest.AsHittable.FrozenState);
        var ice = guest.AsHittable.IceBlock;
        Assert.False(ice.GetComponent<Renderer>().enabled);
        Assert.True(guest.AsGolfer.OwnBall.AsEntity.Rigidbody.isKinematic);
        var at = guest.transform.position;
        guest.Movement.MoveInput = Vector3.forward;
        World.Frames(30);
        guest.Movement.MoveInput = Vector3.zero;
        Assert.Equal(at, guest.transform.position);
        // A held item the user strikes is let go, and stays free for the rest of the window.
        Assert.True(item.isKinematic);
        Swing(World.Me);
        World.Frames(30);
        Assert.False(item.isKinematic);
        World.Frames((int)(Cfg.WorldDuration.Value * 60f));
        Assert.NotEqual(FrozenState.Frozen, guest.AsHittable.FrozenState);
        Assert.False(guest.AsGolfer.OwnBall.AsEntity.Rigidbody.isKinematic);
        // The ice is shown again as it goes back to the pool, with no break effect; the rocket flies on.
        Assert.Null(guest.AsHittable.IceBlock);
        Assert.True(ice.GetComponent<Renderer>().enabled);
        Assert.DoesNotContain(VfxManager.Played, v => v.type == VfxType.IceFrozenEntityBreak);
        Assert.True(rocket.position.z < heldAt.z);
        World.Frames(60);
        Assert.True(Knocked(World.Me));
    }

    [Fact]
    public void InsightEndsOnTheNextSwing()
    {
        World.Reset();
        World.GiveTo(World.Me, ModItem.Insight);
        Use(World.Me);
        Assert.Contains(Effects.All, fx => fx.Item == ModItem.Insight);
        World.Me.AsGolfer.StartSwingCharge();
        World.Frames(30);
        var landing = Draw.LandingAt(World.Me, World.Me.AsGolfer.SwingPitch, World.Me.AsGolfer.SwingNormalizedPower);
        Assert.True(landing.Value.z > World.Me.AsGolfer.OwnBall.transform.position.z + 1f);
        World.Me.AsGolfer.ReleaseSwing();
        World.Frames(2);
        Assert.DoesNotContain(Effects.All, fx => fx.Item == ModItem.Insight);
    }

    [Fact]
    public void SilencedPistolHitsThePlayerInFront()
    {
        World.Reset();
        var guest = World.Guest;
        guest.transform.position = new Vector3(0f, 0f, 6f);
        World.GiveTo(World.Me, ModItem.SilencedPistol);
        Hittable.Hits.Clear();
        Use(World.Me);
        World.Frames(2);
        Assert.True(Knocked(guest));
        Assert.Contains(Hittable.Hits, h => h.StartsWith(guest.name + " hit by DuelingPistol"));
    }

    [Fact]
    public void SkateboardHopsOnRollsAndOff()
    {
        World.Reset();
        World.GiveTo(World.Me, ModItem.Skateboard);
        Use(World.Me);
        World.Frames(30);
        Assert.Contains(Effects.All, fx => fx.Item == ModItem.Skateboard);
        // Two pushes roll the rider on well past where walking as long would stop.
        for (int i = 0; i < 2; i++) { World.Me.Movement.MoveInput = Vector3.forward; World.Frames(10); World.Me.Movement.MoveInput = Vector3.zero; World.Frames(10); }
        World.Frames(60);
        Assert.True(World.Me.transform.position.z > 5f);
        // The legs show a kick as full forward input and no walking between kicks; walking shows again once off.
        World.Me.Movement.MoveInput = Vector3.forward;
        World.Frames(3);
        Assert.Equal(1f, World.Me.AnimatorIo.NetworkrawMovementInputMagnitude);
        World.Frames(35);
        Assert.Equal(0f, World.Me.AnimatorIo.NetworkrawMovementInputMagnitude);
        Use(World.Me);
        World.Frames(5);
        Assert.DoesNotContain(Effects.All, fx => fx.Item == ModItem.Skateboard);
        Assert.Equal(1f, World.Me.AnimatorIo.NetworkrawMovementInputMagnitude);
        World.Me.Movement.MoveInput = Vector3.zero;
    }

    [Fact]
    public void F7GivesTheNextItemsInTurnOnlyWithGiveKeys()
    {
        World.Reset();
        for (int i = 0; i < 3; i++) { Engine.Press(KeyCode.F7); World.Frames(1); }
        var got = World.Me.Inventory.slots.Select(s => (int)Marker.Decode(s.validationSeed)).ToArray();
        Assert.DoesNotContain((int)ModItem.None, got);
        Assert.Equal(got[0] % 8 + 1, got[1]);
        Assert.Equal(got[1] % 8 + 1, got[2]);

        World.Reset();
        Cfg.GiveKeys.Value = false;
        Engine.Press(KeyCode.F7);
        World.Frames(1);
        Assert.All(World.Me.Inventory.slots, s => Assert.Equal(ItemType.None, s.itemType));
    }

    [Fact]
    public void ScreenEffectsFollowTheirSetting()
    {
        World.Start();
        try
        {
            Cfg.Verbose.Value = true;
            foreach (bool on in new[] { true, false })
            {
                World.Reset();
                World.Frames(20); // an earlier kick settles
                Cfg.ScreenEffects.Value = on;
                int n = World.Log.ToString().Length;
                World.GiveTo(World.Me, ModItem.TheWorld);
                Use(World.Me);
                // Seen after the kick's own callback: the camera off its place while it renders.
                bool kicked = false;
                System.Action<ScriptableRenderContext, Camera> look = (c, cam) => kicked |= cam.transform.localPosition != new Vector3(0f, 2f, -4f);
                RenderPipelineManager.beginCameraRendering += look;
                World.Frames(5);
                RenderPipelineManager.beginCameraRendering -= look;
                var log = World.Log.ToString().Substring(n);
                Assert.Equal(on, log.Contains("juice: flash"));
                Assert.Equal(on, kicked);
                // Only Ripple's camera callback asks the camera for its renderer.
                Assert.NotNull(GameManager.Camera.GetComponent<UniversalAdditionalCameraData>());
                Assert.DoesNotContain("failed", log);
            }
        }
        finally { Cfg.ScreenEffects.Value = true; Cfg.Verbose.Value = false; }
    }

    [Fact]
    public void GateGoesOffInAPublicLobbyOrWithAnotherVersion()
    {
        World.Reset();
        var guest = World.Guest;
        var user = BNetworkManager.singleton.PlayerIds[guest.connectionToClient.connectionId];
        var attributes = BEosLobbyManager.CurrentLobby.Members[user].Attributes;
        var tag = attributes["SBGITEMS"];
        try
        {
            BNetworkManager.LobbyMode = LobbyMode.Public;
            World.Frames(60);
            Assert.Equal(GateReason.PublicLobby, Rt.Reason);
            BNetworkManager.LobbyMode = LobbyMode.FriendsOnly;
            attributes["SBGITEMS"] = new BEosAttribute("SBGITEMS", "0.0.1+other", Epic.OnlineServices.Lobby.LobbyAttributeVisibility.Public);
            World.Frames(60);
            Assert.Equal(GateReason.MemberVersion, Rt.Reason);
            World.Frames(1);
            Assert.Contains(GUI.Drawn, l => l.Contains("SBGItems off") && l.Contains("0.0.1+other"));
        }
        finally { BNetworkManager.LobbyMode = LobbyMode.FriendsOnly; attributes["SBGITEMS"] = tag; World.Frames(60); }
        Assert.True(Rt.GateOn);
        // A player without SBGItems turns the gate off until it leaves.
        var plain = Match.Join();
        World.Frames(60);
        Assert.Equal(GateReason.MemberMissing, Rt.Reason);
        Match.Leave(plain);
        World.Frames(60);
        Assert.True(Rt.GateOn);
    }
}
