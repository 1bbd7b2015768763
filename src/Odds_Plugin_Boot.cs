/*
 * Adds mod items to the pause menu's item odds list, starts the plugin and runs its per-frame
 * work. Awake sets up logging and config, tags the build from the dll's SHA-256 and checks the
 * hooks. Boot.Start then checks the pinned game version, initialises, patches and creates a hidden
 * Runner object that survives scene loads. Each frame, Runner calls Gate.Tick first, then runs
 * each item's tick through Safe.Run; once Rt.Dead is set it aborts the running effects instead.
 * LateUpdate and OnGUI wrap each of their passes in a separate try.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace SBGItems;

// ---- Odds tiles: a mod item has its own InventoryItems slot, so it needs a tile too ----

internal static class Odds
{
    private const string TileName = "SBGItemsOdds";
    /// <summary>
    /// Keyed by the PauseMenu's instance ID; each array is indexed by ModItem value, and slot 0
    /// stays empty.
    /// </summary>
    private static readonly Dictionary<int, GameObject[]> tiles = new Dictionary<int, GameObject[]>();

    private static void Post_UpdateItemProbabilites(PauseMenu __instance)
    {
        if (Rt.Dead) return;
        try
        {
            if (__instance == null || __instance.itemProbabilityTemplate == null) return;
            int key = __instance.GetInstanceID();
            // Tiles are rebuilt when this menu has none yet, or when the first tile is gone (a
            // destroyed Unity object compares equal to null).
            if (!tiles.TryGetValue(key, out GameObject[]? made) || made[1] == null) tiles[key] = made = Make(__instance.itemProbabilityTemplate);
            var weights = new float[ItemDefs.All.Length];
            // Item i reads its weight from Num.ItemWeightA + i - 1, so item 1 uses ItemWeightA
            // itself; weights[0] stays 0, and Percent never reads it.
            for (int i = 1; i < weights.Length; i++) weights[i] = Rt.N(Num.ItemWeightA + i - 1);
            float chance = Rt.N(Num.OddsChance);
            for (int i = 1; i < made.Length; i++)
            {
                var tile = made[i];
                if (tile == null) continue;
                float percent = ItemDefs.Percent(chance, weights, i);
                // With chance 0.1 and eight equal weights, each tile shows 1.25%, formatted as
                // "1", and the other odds read x0.90; a closed gate or a zero share hides the
                // tile.
                bool show = Rt.GateOn && percent > 0f;
                tile.SetActive(show);
                if (show && __instance.itemProbabilityTooltip != null)
                    __instance.itemProbabilityTooltip.RegisterTooltip((RectTransform)tile.transform,
                        $"<color=#b05d39>{ItemDefs.All[i].Name}</color>\n<color=#312F2F>{percent.ToString(percent < 1f ? "0.0" : "0")}% from any item box</color>\n<color=#96928F>SBGItems mod item: {Mathf.Clamp01(chance) * 100f:0}% of boxes give one, so the other odds are x{1f - Mathf.Clamp01(chance):0.00}</color>", null);
            }
        }
        catch (Exception e) { Safe.Fail("Odds.Post_UpdateItemProbabilites", e); }
    }

    private static GameObject[] Make(GameObject template)
    {
        var made = new GameObject[ItemDefs.All.Length];
        for (int i = 1; i < made.Length; i++)
        {
            // Each clone goes under the template's parent and is moved to the end, so it follows
            // the vanilla tiles.
            var tile = UnityEngine.Object.Instantiate(template, template.transform.parent);
            tile.name = TileName + i;
            tile.transform.SetAsLastSibling();
            // Child 1's Image gets the mod item's icon, and child 2 is hidden; tiles with fewer
            // children keep what they have.
            if (tile.transform.childCount > 1 && tile.transform.GetChild(1).TryGetComponent<Image>(out var icon)) icon.sprite = Looks.Icon((ModItem)i);
            if (tile.transform.childCount > 2) tile.transform.GetChild(2).gameObject.SetActive(false);
            // Navigation mode None leaves the tile out of selection navigation.
            if (tile.TryGetComponent<Button>(out var button)) button.navigation = new Navigation { mode = Navigation.Mode.None };
            tile.SetActive(false);
            made[i] = tile;
        }
        return made;
    }
}

// ---- entry point ----

[BepInPlugin(Rt.Guid, Rt.Name, Rt.Version)]
public class Plugin : BaseUnityPlugin
{
    private static string Fingerprint(string path)
    {
        // Any failure to open or hash the dll falls back to the "+nohash" tag, so startup goes on.
        try { using var sha = SHA256.Create(); using var stream = System.IO.File.OpenRead(path); return GateLogic.MakeTag(Rt.Version, sha.ComputeHash(stream)); }
        catch (Exception) { return GateLogic.MakeTag(Rt.Version, null); }
    }

    private void Awake()
    {
        // Any exception here sets Rt.Dead and logs it, so the mod stays idle.
        try
        {
            Rt.Log = Logger;
            Cfg.Bind(Config);
            Rt.Tag = Fingerprint(Info.Location);
            // If the hook check fails, Awake returns here and nothing is patched or started.
            if (!HookGuard.Verify()) return;
            Boot.Start(new Harmony(Rt.Guid));
        }
        catch (Exception e) { Rt.Dead = true; Logger.LogError("SBGItems startup failed, mod idle: " + e.GetType().Name + ": " + e.Message); }
    }
}

internal static class Boot
{
    /// <summary>
    /// Keeping Start a separate call means the game types it uses are resolved when Start is
    /// compiled, so any failure lands in Awake's catch.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Start(Harmony harmony)
    {
        string version = GameVersionLabel.GetVersion(false);
        Rt.Log.LogInfo("SBGItems " + Rt.Tag + ": game version '" + version + "', Application.version '" + Application.version + "'");
        // On a version mismatch the mod is killed before any init, patching or runner creation.
        if (version != Rt.GameVersion) { Rt.Kill("game version is '" + version + "', this build is pinned to '" + Rt.GameVersion + "'"); return; }
        Gate.SetGameVersionOk(true);
        Game.Init();
        Net.Init();
        if (!HookGuard.Patch(harmony)) return;
        var host = new GameObject("SBGItems.Runner");
        // The runner is hidden and never saved, and DontDestroyOnLoad keeps it across scene loads.
        host.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(host);
        host.AddComponent<Runner>();
        Ripple.Preload();
        Rt.Log.LogInfo("SBGItems ready");
    }
}

// ---- runner: one cheap tick, switching itself off on any crash ----

internal class Runner : MonoBehaviour
{
    // Built once, the per-frame updates always use the same delegates.
    private static readonly Action effects = Effects.Tick;
    private static readonly Action curry = Curry.Tick;
    private static readonly Action headphones = Headphones.Tick;
    private static readonly Action gum = Gum.Tick;
    private static readonly Action brianJr = BrianJr.Tick;
    private static readonly Action world = TheWorld.Tick;
    private static readonly Action insight = Insight.Tick;
    private static readonly Action skate = Skate.Tick;
    private static readonly Action skateLate = Skate.Late;
    private static readonly Action looks = Looks.SafeTick;
    private static readonly Action ripple = Ripple.SafeTick;

    private void Update()
    {
        // Gate.Tick runs before the Dead check, so the gate still updates on the frame the mod
        // dies.
        Gate.Tick();
        // On the dead path, each effect is aborted every frame and looks still runs.
        if (Rt.Dead) { TheWorld.Abort(); Insight.Abort(); Skate.Abort(); Gum.Abort(); Ripple.Off(); Juice.Abort(); looks(); return; }
        // Every pass below is its own failure's problem: one broken pass stops
        // running, and nothing else notices.
        Safe.Run("Effects.Tick", effects);
        Safe.Run("Curry.Tick", curry);
        Safe.Run("Headphones.Tick", headphones);
        Safe.Run("Gum.Tick", gum);
        Safe.Run("BrianJr.Tick", brianJr);
        Safe.Run("TheWorld.Tick", world);
        Safe.Run("Insight.Tick", insight);
        Safe.Run("Skate.Tick", skate);
        looks();
        ripple();
    }

    private void LateUpdate()
    {
        if (Rt.Dead) return;
        // Its own pass: it must not be switched off by an unrelated Juice failure.
        try { skateLate(); }
        catch (Exception e) { Safe.FailSoft("Skate.Late", e); }
        // Once Safe.Off reports Juice.Late off, it is skipped; a failure for which FailSoft
        // returns true also aborts Juice.
        if (Safe.Off("Juice.Late")) return;
        try { Juice.Late(); }
        catch (Exception e) { if (Safe.FailSoft("Juice.Late", e)) Juice.Abort(); }
    }

    /// <summary>
    /// The same aborts as the dead path, without the looks pass.
    /// </summary>
    private void OnDestroy() { Skate.Abort(); TheWorld.Abort(); Insight.Abort(); Gum.Abort(); Ripple.Off(); Juice.Abort(); }

    private void OnGUI()
    {
        // Hud and Juice each have their own catch, so a Hud failure does not skip Juice's GUI.
        try { Hud.OnGui(); }
        catch (Exception e) { Safe.FailSoft("Hud.OnGui", e); }
        try { Juice.OnGui(); }
        catch (Exception e) { Safe.FailSoft("Juice.Cam", e); }
    }
}
