namespace SBGItems;

/// <summary>Encodes an item into a box seed: the 4-bit id sits in the low four bits, the rest of
/// the low 16 bits is a check value derived from the high part, so only seeds made by Encode
/// decode to a mod item.</summary>
public static class Marker
{
    public static int Encode(ModItem id, int r)
    {
        // Only 15 bits of r are kept, so the seed stays non-negative.
        r &= 0x7fff;
        return (r << 16) | (((r * 40503 + 23319) & 0xfff0) | (byte)id);
    }
    public static ModItem Decode(int seed, bool gateOn) => gateOn ? Decode(seed) : ModItem.None;

    public static ModItem Decode(int seed)
    {
        int low = seed & 0xffff;
        int high = (seed >> 16) & 0x7fff;
        int id = low & 0xf;
        if (seed < 0 || id < (int)ModItem.Headphones || id > (int)ModItem.Skateboard) return ModItem.None;
        // A seed not made by Encode still decodes when its 12 check bits happen to match. Unmark
        // steps past such seeds.
        if ((low & 0xfff0) != ((high * 40503 + 23319) & 0xfff0)) return ModItem.None;
        return (ModItem)id;
    }

    /// <summary>The next seed after seed that carries none of the mod's own marks.</summary>
    public static int Unmark(int seed)
    {
        // Past int.MaxValue the increment wraps to a negative seed, which never decodes.
        do seed++; while (Decode(seed) != ModItem.None);
        return seed;
    }
}
