using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace SBGItems;

// Throwing a held mod item back into the course. The game's drop sends the slot's item type and
// nothing else, so the host keeps a list of the mod items it put on the course and recognises
// them again on pickup.
internal static class Drop
{
    // The items the host has put on the course, to recognise them again on pickup.
    private static readonly Dictionary<PhysicalItem, ModItem> items = new();
    /// <summary>
    /// Scratch list for Prune, reused each time. Keys can't be removed while the dictionary is
    /// being enumerated, so they are collected here first.
    /// </summary>
    private static readonly List<PhysicalItem> gone = new();
    /// <summary>
    /// Hand-off from the drop command's prefix to the spawn postfix: the mod item, the frame and
    /// the inventory it came from. A spawned item is tagged only if all three match.
    /// </summary>
    private static ModItem pending;
    private static int pendingFrame;
    private static PlayerInventory pendingInv;

    public static void Clear()
    {
        items.Clear();
        pending = ModItem.None;
        pendingInv = null;
    }

    // Destroyed course items are dropped from the list, so the dictionary does not grow over a
    // long match.
    public static void Prune()
    {
        if (items.Count == 0) return;
        gone.Clear();
        // Unity's == null is true for destroyed objects, which still sit in the dictionary as
        // keys.
        foreach (var p in items.Keys) if (p == null) gone.Add(p);
        foreach (var p in gone) items.Remove(p);
    }

    // ---- patches ----

    private static void Pre_CmdDropItemAt(PlayerInventory __instance, int index)
    {
        // Cleared first so an early return never leaves a value from an earlier drop.
        pending = ModItem.None;
        if (Rt.Dead) return;
        try
        {
            if (!NetworkServer.active || !Rt.GateOn || index < 0 || index >= __instance.slots.Count) return;
            var slot = __instance.slots[index];
            var m = Marker.Decode(slot.validationSeed, true);
            // The marker only counts while the slot still holds the mod item's base type.
            if (m == ModItem.None || ItemDefs.Get(m).BaseType != (int)slot.itemType) return;
            Give.ModUses.Remove(slot.GetUsageValidationHash(1));
            pending = m;
            pendingFrame = Time.frameCount;
            pendingInv = __instance;
        }
        catch (System.Exception e) { pending = ModItem.None; Safe.Fail("Drop.Pre_CmdDropItemAt", e); }
    }

    private static void Post_CmdDropItemAt()
    {
        // Cleared after the command, so a spawn outside it is never tagged as a mod item.
        pending = ModItem.None;
        pendingInv = null;
        _ = Rt.Dead;
    }

    private static void Post_ServerSpawnItem(PlayerInventory spawner, PhysicalItem __result)
    {
        if (Rt.Dead) return;
        try
        {
            if (pending == ModItem.None) return;
            if (__result != null && spawner == pendingInv && Time.frameCount == pendingFrame
                && ItemDefs.Get(pending).BaseType == (int)__result.ItemType)
            {
                // Dropped gum goes to Gum instead of this list, so picking it up is not offered
                // here.
                if (pending == ModItem.Gum) Gum.HostDropped(__result); else items[__result] = pending;
            }
            // Cleared after the first spawn, so only one item takes the tag.
            pending = ModItem.None;
        }
        catch (System.Exception e) { pending = ModItem.None; Safe.Fail("Drop.Post_ServerSpawnItem", e); }
    }

    private static void Pre_CmdGiveToPlayer(PhysicalItem __instance, PlayerInventory player)
    {
        if (Rt.Dead) return;
        try
        {
            if (!NetworkServer.active || !Rt.GateOn || player == null || items.Count == 0) return;
            // The offer is made before the game's give runs, and Post_CmdGiveToPlayer cancels it
            // afterwards.
            if (items.TryGetValue(__instance, out var m)) Give.Offer(m, player.PlayerInfo);
        }
        catch (System.Exception e) { Safe.Fail("Drop.Pre_CmdGiveToPlayer", e); }
    }

    // The offer is cleared after every command, so one the game did not carry out is not left behind.
    private static void Post_CmdGiveToPlayer()
    {
        if (Rt.Dead) return;
        try { Give.Cancel(); }
        catch (System.Exception e) { Safe.Fail("Drop.Post_CmdGiveToPlayer", e); }
    }
}
