using System;
using Mirror;

namespace SBGItems
{
    // Where the use of a mod item replaces the base item's own behaviour: remembering what is used, skipping the
    // base effect, playing the right sound and starting the mod item's effect on the server.
    internal static class Use
    {
        public static ModItem Current = ModItem.None;

        // Normal TryUseItem on our own player: remembers which mod item, if any, the equipped slot holds.
        static void Pre_TryUseItem(PlayerInventory __instance)
        {
            // Reset on every use, so a mod item from an earlier use never carries over.
            Current = ModItem.None;
            if (Rt.Dead) return;
            try
            {
                if (!Rt.GateOn) return;
                InventorySlot slot = Game.EffectiveSlot(__instance, __instance.EquippedItemIndex);
                ModItem m = Marker.Decode(slot.validationSeed, true);
                // The mod item counts only if the slot still holds its base item type.
                if (m != ModItem.None && ItemDefs.Get(m).BaseType == (int)slot.itemType) Current = m;
            }
            catch (Exception e) { Safe.Fail("Use.Pre_TryUseItem", e); }
        }

        /// <summary>
        /// Returning false skips the game's own effect. On a failure the game's effect runs.
        /// </summary>
        static bool Pre_InformDrankCoffee() { if (Rt.Dead) return true; try { return !Swap(ItemDefs.Coffee); } catch (Exception e) { Safe.Fail("Use.Pre_InformDrankCoffee", e); return true; } }
        static bool Pre_ActivateJumboBurger() { if (Rt.Dead) return true; try { return !Swap(ItemDefs.JumboBurger); } catch (Exception e) { Safe.Fail("Use.Pre_ActivateJumboBurger", e); return true; } }

        // Puts the default animator back when the equipped item changes from the one type to the other.
        static void Post_EquippedItemChanged(PlayerAnimatorIo __instance, ItemType previousEquippedItem, ItemType currentEquippedItem)
        {
            if (Rt.Dead || Safe.Off("Use.Post_EquippedItemChanged")) return;
            try { if (Rt.GateOn && previousEquippedItem == ItemType.COFFEE && currentEquippedItem == ItemType.PUTTER && __instance != null) Game.DefaultAnimator(__instance); }
            catch (Exception e) { Safe.FailSoft("Use.Post_EquippedItemChanged", e); }
        }

        // The game plays the base item's sound, so play the held mod item's eat sound instead.
        static bool Pre_PlayItemUseLocalOnly(PlayerInfo ___playerInfo, ItemType itemType)
        {
            if (Rt.Dead) return true;
            try
            {
                // Only the jumbo burger's eat sound, the base type of every eaten mod item, is replaced. Everything else plays as usual.
                if (itemType != (ItemType)ItemDefs.JumboBurger || !Rt.GateOn || ___playerInfo == null) return true;
                ModItem m = Looks.Held(___playerInfo);
                if (m == ModItem.None) return true;
                Game.EatSound(m, ___playerInfo.transform.position);
                return false;
            }
            catch (Exception e) { Safe.FailSoft("Use.Pre_PlayItemUseLocalOnly", e); return true; }
        }

        static bool Swap(int baseType)
        {
            // Current is consumed, so one recorded use skips the base effect at most once.
            if (Current == ModItem.None || ItemDefs.Get(Current).BaseType != baseType) return false;
            Current = ModItem.None;
            return true;
        }

        // On the server, once a use is validated, a recorded mod use starts that item's effect.
        static void Post_ServerValidateAndConsumeItemUse(PlayerInventory __instance, ulong itemUseHash, bool __result)
        {
            // Only uses the game accepted start an effect.
            if (Rt.Dead || !__result) return;
            try
            {
                if (!Give.ModUses.TryGetValue(itemUseHash, out (PlayerInventory inv, ModItem m) mod)) return;
                // Removed first, so a hash acts once. It is dropped even when the gate is off or
                // this is not the server.
                Give.ModUses.Remove(itemUseHash);
                if (NetworkServer.active && Rt.GateOn) Effects.HostStart(mod.m, __instance.netId);
            }
            catch (Exception e) { Safe.Fail("Use.Post_ServerValidateAndConsumeItemUse", e); }
        }
    }
}
