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
        for (int i = 0; i < Me.Inventory.slots.Count; i++) Me.Inventory.slots[i] = default;
        Me.Inventory.EquippedItemIndex = 0;
        foreach (var fx in Effects.All.ToArray()) Effects.HostEnd(fx.Item, fx.Player);
        Cfg.GiveKeys.Value = true;
        Frames(2);
    }

    /// The next mod item the host's F7 gives, until it is the wanted one.
    public static void Give(ModItem item)
    {
        for (int n = 0; n < 9; n++)
        {
            Engine.Press(KeyCode.F7);
            Frames(1);
            var s = Me.Inventory.slots[0];
            if (Marker.Decode(s.validationSeed) == item) return;
            Me.Inventory.slots[0] = default;
        }
        throw new InvalidOperationException("F7 never gave " + item);
    }
}
