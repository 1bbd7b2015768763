using System;
using System.IO;
using BepInEx;
using SBGItems;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One plug-in start per test run, as the game loads it once: BepInEx's part, Awake, then a hosted match.</summary>
static class World
{
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "sbgitems-" + Guid.NewGuid().ToString("N"));
    public static readonly StringWriter Log = new();
    public static PlayerInfo Me { get; private set; }
    static bool started;

    public static void Start()
    {
        if (started) return;
        started = true;
        Console.SetOut(Log);
        BaseUnityPlugin.Load(Dir, typeof(Plugin).Assembly.Location);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Me = Match.Host();
        Frames(5);
    }

    public static void Frames(int n) { for (int i = 0; i < n; i++) { GUI.Drawn.Clear(); Match.Refresh(); Engine.Frame(); } }

    /// Empties the inventory and ends every effect, so each test starts from a plain match.
    public static void Reset()
    {
        Start();
        Me.Inventory.EquippedItemIndex = 0;
        foreach (var fx in Effects.All.ToArray()) Effects.HostEnd(fx.Item, fx.Player);
        foreach (var it in UnityEngine.Object.FindObjectsByType<PhysicalItem>(FindObjectsSortMode.None)) UnityEngine.Object.Destroy(it.gameObject);
        Cfg.GiveKeys.Value = true;
        Frames(2);
        while (Me.Movement.IsKnockedOutOrRecovering || (guest != null && guest.Movement.IsKnockedOutOrRecovering)) Frames(10);
        int i = 0;
        foreach (var p in GameManager.AllPlayers())
        {
            for (int k = 0; k < p.Inventory.slots.Count; k++) p.Inventory.slots[k] = default;
            p.transform.position = new Vector3(3f * i++, 0f, 0f);
            SBGItems.Game.SetVelocity(p.Movement, Vector3.zero);
            p.AsGolfer.OwnBall.transform.position = p.transform.position + Vector3.forward;
            p.AsGolfer.OwnBall.AsEntity.Rigidbody.linearVelocity = Vector3.zero;
        }
        Frames(2);
    }

    static PlayerInfo guest;

    /// A second player with the host's own build, 3 m to the host's side.
    public static PlayerInfo Guest { get { if (guest == null) { guest = Match.Join(Rt.Tag); Frames(40); } return guest; } }

    /// Puts a mod item into a player's inventory as the server's give does after a box roll.
    public static void GiveTo(PlayerInfo p, ModItem item)
    {
        Give.Offer(item, p);
        p.Inventory.ServerTryAddItem((ItemType)ItemDefs.Get(item).BaseType, 1);
    }
}
