using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Random = System.Random;

namespace SBGItems;

// Putting a mod item in a player's inventory, server only: the random item roll is turned
// into the item's base type, the offer is pinned to that frame and player, and the new slot
// is marked right after it is added.
internal static class Give
{
    /// <summary>
    /// Shared by the roll and the marker salt.
    /// </summary>
    private static readonly Random rng = new();
    private static ModItem pending;
    private static int pendingFrame;
    private static PlayerInfo pendingPlayer;

    // Keyed by the usage validation hash of the marked slot.
    public static readonly Dictionary<ulong, (PlayerInventory inventory, ModItem item)> ModUses = new();

    /// <summary>
    /// pending is reset first, so an offer from an earlier roll never carries over. The roll result
    /// becomes the item's base type, which the game can add.
    /// </summary>
    private static void Post_GetRandomItemFor(PlayerInfo player, ref ItemType __result)
    {
        if (Rt.Dead) return;
        try
        {
            pending = ModItem.None;
            if (!NetworkServer.active || !Rt.GateOn) return;
            var id = ItemDefs.Pick(rng, Cfg.ModItemChance.Value, Cfg.EnabledArr, Cfg.WeightArr);
            if (id == ModItem.None) return;
            __result = (ItemType)ItemDefs.Get(id).BaseType;
            Offer(id, player);
        }
        catch (Exception e) { pending = ModItem.None; Safe.Fail("Give.Post_GetRandomItemFor", e); }
    }

    public static void Offer(ModItem item, PlayerInfo player) { pending = item; pendingFrame = Time.frameCount; pendingPlayer = player; }
    public static void Cancel() => pending = ModItem.None;

    /// <summary>
    /// Records the slot the add will use, or -1 when not the server or no slot is free. The postfix
    /// reads it.
    /// </summary>
    private static void Pre_ServerTryAddItem(PlayerInventory __instance, out int __state)
    {
        __state = -1;
        if (Rt.Dead) return;
        try { if (NetworkServer.active && __instance.HasSpaceForItem(out var slot)) __state = slot; }
        catch (Exception e) { Safe.Fail("Give.Pre_ServerTryAddItem", e); }
    }

    private static void Post_ServerTryAddItem(PlayerInventory __instance, ItemType itemToAdd, int remainingUses, int __state, bool __result)
    {
        if (Rt.Dead) return;
        try
        {
            var item = pending;
            // An offer counts only in the same frame, for the same player, with a matching base
            // type and the gate on. pending is cleared either way, so one offer marks at most one
            // slot.
            bool ours = item != ModItem.None && Time.frameCount == pendingFrame
                && pendingPlayer == __instance.PlayerInfo
                && ItemDefs.Get(item).BaseType == (int)itemToAdd && Rt.GateOn;
            pending = ModItem.None;
            if (!__result || __state < 0) return;
            var slot = __instance.slots[__state];
            if (slot.itemType != itemToAdd) return;

            if (ours)
            {
                // The marker rides in the slot's validation seed.
                slot.validationSeed = Marker.Encode(item, rng.Next(32768));
                slot.remainingUses = 1;
            }
            else if (Marker.Decode(slot.validationSeed) != ModItem.None)
            {
                // Not offered by us but carrying a marker: clear it.
                slot.validationSeed = Marker.Unmark(slot.validationSeed);
            }
            else return;

            // RemoveUses gets the slot as it was, and AddUses gets the changed one, so the
            // registered uses follow the new seed.
            Game.RemoveUses(__instance, __instance.slots[__state]);
            __instance.slots[__state] = slot;
            Game.AddUses(__instance, slot);
            if (ours)
            {
                // The key is taken from the final slot with the marker applied.
                ModUses[slot.GetUsageValidationHash(1)] = (__instance, item);
                Safe.Verbose("gave " + item + " to player " + __instance.netId);
            }
        }
        catch (Exception e) { Safe.Fail("Give.Post_ServerTryAddItem", e); }
    }

    // Debug keys only: give the next mod item to yourself.
    private static int debugNext;
    public static void DebugGive()
    {
        if (!Cfg.GiveKeys.Value || !NetworkServer.active || !Rt.GateOn) return;
        var inv = GameManager.LocalPlayerInventory;
        if (inv == null) return;
        for (int n = 0; n < ItemDefs.All.Length; n++)
        {
            // Skips entry 0 and cycles from 1 to Length-1. With Length 5, debugNext 0..3 gives
            // 1,2,3,4, then 1 again. The loop is bounded at Length, so unimplemented items cannot
            // spin it forever.
            var d = ItemDefs.All[1 + debugNext++ % (ItemDefs.All.Length - 1)];
            if (!d.Implemented) continue;
            Offer(d.Id, inv.PlayerInfo);
            inv.ServerTryAddItem((ItemType)d.BaseType, 1);
            return;
        }
    }
}
