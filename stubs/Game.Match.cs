// Stand-in for the golf game build 1.4.1-823: what its menus do to start a match. The local player
// hosts a lobby over EOS, the course is built (a ground, an item box, a ball, the pause menu and the
// hotkey bar), and more players can join in the same process.
using System.Collections.Generic;
using Epic.OnlineServices;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public static class Match
{
    public static ItemSpawner Box { get; private set; }
    public static PauseMenu Pause { get; private set; }
    public static Hotkeys Bar { get; private set; }
    static int players;

    /// Hosts a match: the server and its local client, an EOS lobby in the given mode with the local user as owner, the course and the local player.
    public static PlayerInfo Host(LobbyMode mode = LobbyMode.FriendsOnly)
    {
        var net = new GameObject("NetworkManager").AddComponent<BNetworkManager>();
        BNetworkManager.LobbyMode = mode;
        NetworkServer.Listen(8);
        var owner = ProductUserId.FromString("0002local");
        var lobby = new BEosLobby { Id = "lobby-" + Random.Range(1000, 9999), OwnerId = owner, LocalUserId = owner };
        lobby.Join(owner);
        BEosLobbyManager.CurrentLobby = lobby;
        net.PlayerIds[NetworkServer.localConnection.connectionId] = owner;

        new GameObject("Course").AddComponent<CourseManager>();
        CourseManager.MatchState = MatchState.Ongoing;
        var ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        GolfHoleManager.MainHole = new GameObject("Hole").AddComponent<GolfHole>();
        GolfHoleManager.MainHole.transform.position = new Vector3(0f, 0f, 60f);
        var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        GameManager.Camera = cam;
        Box = new GameObject("ItemBox").AddComponent<ItemSpawner>();
        Pause = MakePause();
        Bar = MakeBar();

        var me = Player("Host", NetworkServer.localConnection);
        GameManager.LocalPlayerInfo = me;
        cam.transform.SetParent(me.transform, false);
        cam.transform.localPosition = new Vector3(0f, 2f, -4f);
        return me;
    }

    /// A second player joins in this process: a connection the server sees, a lobby member and a player object.
    public static PlayerInfo Join(string tag = null)
    {
        var c = NetworkServer.AddClient();
        var user = ProductUserId.FromString("0002guest" + c.connectionId);
        var m = BEosLobbyManager.CurrentLobby.Join(user);
        if (tag != null) m.Attributes["SBGITEMS"] = new BEosAttribute("SBGITEMS", tag, Epic.OnlineServices.Lobby.LobbyAttributeVisibility.Public);
        BNetworkManager.singleton.PlayerIds[c.connectionId] = user;
        var p = Player("Guest" + c.connectionId, c);
        GameManager.RemotePlayers.Add(p);
        return p;
    }

    /// A joined player leaves as the game's disconnect does: its connection leaves the server, its user the
    /// EOS lobby, and its player the game's player lists and the scene.
    public static void Leave(PlayerInfo p)
    {
        var c = p.connectionToClient;
        if (BNetworkManager.singleton.PlayerIds.Remove(c.connectionId, out var user)) BEosLobbyManager.CurrentLobby.Members.Remove(user);
        GameManager.RemotePlayers.Remove(p);
        c.Disconnect();
    }

    static PlayerInfo Player(string name, NetworkConnectionToClient conn)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(3f * players++, 0f, 0f);
        go.AddComponent<Rigidbody>().isKinematic = true;
        go.AddComponent<Entity>();
        go.AddComponent<Hittable>();
        go.AddComponent<LockOnTarget>();
        var info = go.AddComponent<PlayerInfo>();
        info.PlayerId.PlayerNameNoRichText = name;
        go.AddComponent<PlayerMovement>();
        go.AddComponent<PlayerInventory>();
        go.AddComponent<PlayerAnimatorIo>();
        go.AddComponent<PlayerAudio>();
        var golfer = go.AddComponent<PlayerGolfer>();
        var bones = new GameObject("Bones"); bones.transform.SetParent(go.transform, false);
        info.BonesParent = bones.transform;
        var head = new GameObject("Head"); head.transform.SetParent(bones.transform, false);
        head.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        info.HeadBone = head.transform;
        var headMesh = new GameObject("HeadMesh"); headMesh.transform.SetParent(head.transform, false);
        var skin = headMesh.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = new Mesh { vertices = new[] { new Vector3(-0.1f, -0.12f, -0.1f), new Vector3(0.1f, 0.12f, 0.1f) } };
        skin.sharedMesh.RecalculateBounds();
        var cos = go.AddComponent<PlayerCosmetics>();
        cos.Switcher = go.AddComponent<PlayerCosmeticsSwitcher>();
        cos.Switcher.Set(head.transform, skin);
        info.RightHandEquipmentSwitcher = new GameObject("RightHand").AddComponent<EquipmentSwitcher>();
        info.RightHandEquipmentSwitcher.transform.SetParent(go.transform, false);
        info.LeftHandEquipmentSwitcher = new GameObject("LeftHand").AddComponent<EquipmentSwitcher>();
        info.LeftHandEquipmentSwitcher.transform.SetParent(go.transform, false);
        var shield = new GameObject("Shield"); shield.transform.SetParent(go.transform, false);
        info.ElectromagnetShieldCollider = shield.AddComponent<SphereCollider>();
        NetworkServer.Spawn(go, conn);

        var ball = new GameObject(name + "Ball");
        ball.transform.position = go.transform.position + new Vector3(0f, 0f, 1f);
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<Entity>();
        ball.AddComponent<Hittable>();
        ball.AddComponent<GolfBall>();
        NetworkServer.Spawn(ball);
        golfer.OwnBall = ball.GetComponent<GolfBall>();
        return info;
    }

    static PauseMenu MakePause()
    {
        var menu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
        var panel = new GameObject("ItemProbabilities", typeof(RectTransform));
        panel.transform.SetParent(menu.transform, false);
        var tile = new GameObject("ItemTile", typeof(RectTransform));
        tile.transform.SetParent(panel.transform, false);
        tile.AddComponent<Button>();
        for (int i = 0; i < 3; i++) { var k = new GameObject("Part" + i, typeof(RectTransform)); k.transform.SetParent(tile.transform, false); k.AddComponent<Image>(); }
        menu.itemProbabilityTemplate = tile;
        menu.itemProbabilityTooltip = menu.gameObject.AddComponent<UiTooltip>();
        menu.gameObject.SetActive(false);
        return menu;
    }

    static Hotkeys MakeBar()
    {
        var bar = new GameObject("Hotkeys").AddComponent<Hotkeys>();
        var uis = new List<HotkeyUi>();
        for (int i = 0; i < 4; i++)
        {
            var go = new GameObject("Hotkey" + i, typeof(RectTransform));
            go.transform.SetParent(bar.transform, false);
            var icon = new GameObject("Icon", typeof(RectTransform)); icon.transform.SetParent(go.transform, false);
            var label = new GameObject("Name", typeof(RectTransform)); label.transform.SetParent(go.transform, false);
            var ui = go.AddComponent<HotkeyUi>();
            ui.Set(icon.AddComponent<Image>(), label.AddComponent<LocalizeStringEvent>());
            label.AddComponent<TMPro.TextMeshProUGUI>();
            uis.Add(ui);
        }
        bar.Set(uis.ToArray());
        return bar;
    }

    /// Opens the pause menu, which refreshes its odds tiles.
    public static void OpenPause() { Pause.gameObject.SetActive(true); Pause.UpdateItemProbabilites(); }

    /// Per frame, as the game's UI does: the hotkey bar shows the local inventory.
    public static void Refresh() { if (GameManager.LocalPlayerInventory != null) { Bar.Refresh(GameManager.LocalPlayerInventory); Bar.Select(GameManager.LocalPlayerInventory.EquippedItemIndex + 1); } }
}
