using System;

namespace SBGItems;

// ---- the item database: IDs, probabilities and how each effect works ----

/// <summary>One mod item: its id, names, the vanilla box it uses, its tint and its weight.</summary>
public sealed class ItemDef
{
    public ModItem Id;
    public string Name = "";
    public string Label = "";
    public string Toast = "";
    public int BaseType;             // the vanilla type whose box it opens, 0 for none: the shrink item is a jumbo burger
    public uint Tint;                // colour as 0xRRGGBB
    public float Weight;
    public bool Implemented;
}

public static class ItemDefs
{
    /// <summary>
    /// Vanilla item type numbers used as BaseType.
    /// </summary>
    public const int Coffee = 1;
    public const int DuelingPistol = 2;
    public const int GolfCart = 6;
    public const int Landmine = 8;
    public const int JumboBurger = 17;

    /// <summary>
    /// Each entry's position must equal (int)Id: Get indexes by id, and the loops run by position
    /// from 1.
    /// </summary>
    public static readonly ItemDef[] All =
    {
        new ItemDef { Id = ModItem.None },
        new ItemDef { Id = ModItem.Headphones, Implemented = true, BaseType = JumboBurger, Tint = 0x5a5a66, Weight = 1f,
            Name = "Rowan's Headset", Label = "ROWAN", Toast = "Rowan's Headset: put it on, it blocks your next knockout" },
        new ItemDef { Id = ModItem.Curry, Implemented = true, BaseType = JumboBurger, Tint = 0x7bd64a, Weight = 1f,
            Name = "Tamsin's Fish Egg Curry", Label = "CURRY", Toast = "Tamsin's Fish Egg Curry: eat it, everyone near you gets knocked out" },
        new ItemDef { Id = ModItem.Gum, Implemented = true, BaseType = Landmine, Tint = 0xff7fc8, Weight = 1f,
            Name = "Juno's Chewing Gum", Label = "GUM", Toast = "Juno's Chewing Gum: throw it on the floor" },
        new ItemDef { Id = ModItem.BrianJr, Implemented = true, BaseType = JumboBurger, Tint = 0xffb347, Weight = 1f,
            Name = "Milo Jr.", Label = "MILO", Toast = "Milo Jr.: eat it to shrink" },
        new ItemDef { Id = ModItem.TheWorld, Implemented = true, BaseType = JumboBurger, Tint = 0xe8d44d, Weight = 0.5f,
            Name = "The World", Label = "WORLD", Toast = "The World: eat it to stop time" },
        new ItemDef { Id = ModItem.Insight, Implemented = true, BaseType = JumboBurger, Tint = 0x4dc3e8, Weight = 1f,
            Name = "Insight", Label = "INSIGHT", Toast = "Insight: eat it, then aim to see where your ball lands" },
        new ItemDef { Id = ModItem.SilencedPistol, Implemented = true, BaseType = DuelingPistol, Tint = 0x50535a, Weight = 1f,
            Name = "Silenced Pistol", Label = "SILENCED", Toast = "Silenced Pistol: never misses, barely pushes, nobody hears who shot" },
        new ItemDef { Id = ModItem.Skateboard, Implemented = true, BaseType = GolfCart, Tint = 0xc0392b, Weight = 1f,
            Name = "Skateboard", Label = "SKATE", Toast = "Skateboard: hop on and roll; downhill is fast, uphill is hard. Use again to step off" },
    };

    /// <summary>
    /// An id outside All throws.
    /// </summary>
    public static ItemDef Get(ModItem i) => All[(int)i];

    /// <summary>Weighted pick, uniform against the value via rng.NextDouble.
    /// A box triggers mod items only if chance hits; otherwise the game keeps its table.</summary>
    public static ModItem Pick(Random rng, float chance, bool[] enabled, float[] weights)
    {
        // NextDouble is below 1, so a chance of 1 or more always hits and 0 or less never does.
        if (chance <= 0f || rng.NextDouble() >= chance) return ModItem.None;
        double total = 0d;
        // enabled and weights must be at least All.Length long.
        for (int i = 1; i < All.Length; i++) total += Eligible(i, enabled, weights) ? weights[i] : 0f;
        if (total <= 0d) return ModItem.None;
        // With eligible weights 1, 1 and 0.5 the total is 2.5. A pick of 1.7 falls to 0.7, then
        // -0.3, so the second item wins.
        double pick = rng.NextDouble() * total;
        ModItem last = ModItem.None;
        for (int i = 1; i < All.Length; i++)
        {
            if (!Eligible(i, enabled, weights)) continue;
            last = (ModItem)i;
            pick -= weights[i];
            if (pick < 0d) return last;
        }
        return last;          // rounding kept the pick past the end
    }

    /// <summary>The player-facing consequence of chance and weights: each eligible mod item's
    /// share of ALL boxes, weight's share of the total times chance. The rest stays vanilla.</summary>
    public static float Percent(float chance, float[] weights, int item)
    {
        chance = Math.Min(1f, Math.Max(0f, chance));
        double total = 0d;
        // Negative weights count as zero here.
        for (int i = 1; i < weights.Length; i++) total += Math.Max(0f, weights[i]);
        if (total <= 0d || item <= 0 || item >= weights.Length) return 0f;
        return (float)(100d * chance * Math.Max(0f, weights[item]) / total);
    }

    private static bool Eligible(int i, bool[] enabled, float[] weights) => All[i].Implemented && enabled[i] && weights[i] > 0f;
}
