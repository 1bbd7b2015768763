/*
 * Exercises the config file, the Enabled switch, item-box rolls with drop and pick-up, the
 * pause-menu odds tiles and the HUD toast, each against the one match World starts. The tests
 * change static Cfg values shared by every test and then wait frames so that the runtime picks the
 * change up before they assert. Most of them put the values back in a finally block, so later
 * tests see the defaults.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using SBGItems;
using UnityEngine;
using Xunit;

public class JobTests
{
    [Fact]
    public void ConfigIsWrittenReadBackAndClamped()
    {
        var path = Path.Combine(World.Dir, "clamp.cfg");
        Directory.CreateDirectory(World.Dir);
        // The file holds a chance of 7, which is outside the allowed range; binding must clamp it
        // to 1 and write the clamped value back with its default.
        File.WriteAllText(path, "[General]\nModItemChance = 7\n");
        var f = new ConfigFile(path, true);
        // Bind points these entries at the temporary file, so the originals are kept here and put
        // back in the finally block.
        var was = (Cfg.ModItemChance, Cfg.Enabled);
        try
        {
            Cfg.Bind(f);
            Assert.Equal(1f, Cfg.ModItemChance.Value);
            var text = File.ReadAllText(path);
            Assert.Contains("ModItemChance = 1", text);
            Assert.Contains("# Default value: 0.25", text);
            // A value changed while running reaches the box odds once the debounce has passed.
            World.Frames(40);
            // Gum's share is read before its weight is zeroed; one frame later it must still be
            // the same, and only after 40 more frames may it read 0.
            float share = ItemDefs.Percent(1f, Cfg.WeightArr, (int)ModItem.Gum);
            Cfg.GumWeight.Value = 0f;
            World.Frames(1);
            Assert.Equal(share, ItemDefs.Percent(1f, Cfg.WeightArr, (int)ModItem.Gum));
            World.Frames(40);
            Assert.Equal(0f, ItemDefs.Percent(1f, Cfg.WeightArr, (int)ModItem.Gum));
        }
        finally { (Cfg.ModItemChance, Cfg.Enabled) = was; Cfg.GumWeight.Value = 1f; World.Frames(40); }
    }

    [Fact]
    public void DisabledKeepsItemsOff()
    {
        World.Reset();
        Cfg.Enabled.Value = false;
        // The 40 frames let the gate see the new value before Rt.Reason is checked.
        World.Frames(40);
        Assert.False(Rt.GateOn);
        Assert.Equal(GateReason.Disabled, Rt.Reason);
        Cfg.Enabled.Value = true;
        World.Frames(40);
        Assert.True(Rt.GateOn);
    }

    [Fact]
    public void BoxGivesModItemThatDropAndPickupKeep()
    {
        World.Reset();
        // With a sure chance the box roll must give a mod item, so the assertions below do not
        // depend on the random number generator.
        Cfg.ModItemChance.Value = 1f;
        World.Frames(40);
        try
        {
            Assert.True(Match.Box.ServerGiveItem(World.Me));
            var slot = World.Me.Inventory.slots[0];
            // The mod item travels in the slot's validation seed, while itemType holds that item's
            // base game type.
            var item = Marker.Decode(slot.validationSeed);
            Assert.NotEqual(ModItem.None, item);
            Assert.Equal(ItemDefs.Get(item).BaseType, (int)slot.itemType);

            // Dropped gum lands as a splat (Gum.HostDropped), so the pick-up path is taken with curry.
            World.Me.Inventory.slots[0] = default;
            World.GiveTo(World.Me, item = ModItem.Curry);
            World.Me.Inventory.CmdDropItemAt(0);
            var dropped = Object.FindObjectsByType<PhysicalItem>(FindObjectsSortMode.None).Single();
            // Picking the dropped item up again must bring the same marker back into the slot.
            dropped.CmdGiveToPlayer(World.Me.Inventory);
            Assert.Equal(item, Marker.Decode(World.Me.Inventory.slots[0].validationSeed));
        }
        finally { Cfg.ModItemChance.Value = 0.25f; }
    }

    [Fact]
    public void PauseMenuShowsOneOddsTilePerItem()
    {
        World.Reset();
        Match.OpenPause();
        var tips = Match.Pause.itemProbabilityTooltip.Tips;
        // There is one tile for each entry of ItemDefs.All except index 0, which never carries
        // weight.
        Assert.Equal(ItemDefs.All.Length - 1, tips.Count);
        Assert.Contains(tips.Values, t => t.Contains("Skateboard") && t.Contains("3% from any item box"));
    }

    [Fact]
    public void HudToastsANewItemAndShowsItsEffect()
    {
        World.Reset();
        World.GiveTo(World.Me, ModItem.Headphones);
        World.Frames(2);
        Assert.Contains(GUI.Drawn, l => l.Contains(ItemDefs.Get(ModItem.Headphones).Toast));
        // The held item's model stands in the hand, and its icon on the slot until it is used up.
        Assert.NotNull(Looks.ModelOf(World.Me));
        var icon = SBGItems.Game.HotkeyIcon(SBGItems.Game.HotkeyUis(Match.Bar)[1]);
        Assert.Same(Looks.Icon(ModItem.Headphones), icon.sprite);
        // Using the headset must remove both its hand model and the slot icon.
        World.Me.Inventory.TryUseItem(false, true);
        World.Frames(1);
        Assert.Contains(GUI.Drawn, l => l.Contains("shield up"));
        Assert.Null(Looks.ModelOf(World.Me));
        Assert.Null(icon.sprite);
    }
}
