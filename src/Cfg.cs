/*
 * Binds every user setting to the BepInEx config file, mirrors the per-item switches and weights
 * into flat arrays, and packs the values the host sends into one float array. Bind must run first,
 * because every ConfigEntry field is null until then, and both Refresh and HostNums read them.
 * Bind ends by filling the arrays once and hooking the file's change event. That event only raises
 * the Changed flag; nothing here runs Refresh again, so the arrays show edited values only after
 * Refresh is called. HostNums takes the weights and switches from the arrays, not from the
 * entries, so it sees whatever the last Refresh stored.
 */
using System;
using BepInEx.Configuration;

namespace SBGItems;

// What the user sets. The host's settings win for everything that runs on the host, and the
// effective values are sent to everyone when the handshake goes through, so we don't have to
// hope that two configs happen to look alike.
internal static class Cfg
{
    /// <summary>
    /// BepInEx stores each entry under its section and key, so renaming a section or key string
    /// leaves a user's saved value behind and the entry starts again from its default.
    /// </summary>
    private const string GeneralSection = "General";
    private const string ItemsSection = "Items";
    private const string HeadphonesSection = "Headphones";
    private const string CurrySection = "Curry";
    private const string GumSection = "Gum";
    private const string BrianJrSection = "BrianJr";
    private const string WorldSection = "World";
    private const string InsightSection = "Insight";
    private const string PistolSection = "SilencedPistol";
    private const string DebugSection = "Debug";

    public static ConfigEntry<bool> Enabled;
    public static ConfigEntry<bool> HeadphonesEnabled;
    public static ConfigEntry<bool> CurryEnabled;
    public static ConfigEntry<bool> GumEnabled;
    public static ConfigEntry<bool> BrianJrEnabled;
    public static ConfigEntry<bool> HeadphonesAirhornConsumes;
    public static ConfigEntry<bool> GiveKeys, Verbose;
    public static ConfigEntry<bool> ScreenEffects;
    public static ConfigEntry<bool> TheWorldEnabled, WorldFreezeBalls;
    public static ConfigEntry<bool> InsightEnabled, PistolEnabled, SkateEnabled;

    public static ConfigEntry<float> ModItemChance;
    public static ConfigEntry<float> HeadphonesWeight, CurryWeight;
    public static ConfigEntry<float> HeadphonesGraceSeconds;
    public static ConfigEntry<float> CurryDelay, CurryDuration, CurryRadius;
    public static ConfigEntry<float> GumWeight, BrianJrWeight;
    public static ConfigEntry<float> GumRadius, GumStretch, GumSlingSpeed, GumSlingUp;
    public static ConfigEntry<float> BrianJrDuration, BrianJrScale, BrianJrPower, BrianJrKnockback;
    public static ConfigEntry<float> TheWorldWeight, WorldDuration;
    public static ConfigEntry<float> InsightWeight, InsightSeconds, PistolWeight, PistolKnockback;
    public static ConfigEntry<float> SkateWeight;

    // Per-item switches and weights, indexed by ModItem and kept in step with the entries by Refresh.
    public static readonly bool[] EnabledArr = new bool[ItemDefs.All.Length];
    /// <summary>
    /// Both arrays are sized from ItemDefs.All and indexed by (int)ModItem; slots that Refresh
    /// never writes keep false and 0, which HostNums sends as weight 0.
    /// </summary>
    public static readonly float[] WeightArr = new float[ItemDefs.All.Length];

    /// <summary>
    /// Public and volatile so code on another thread can poll it and see the change event's write;
    /// nothing in this class clears it.
    /// </summary>
    public static volatile bool Changed;

    public static void Bind(ConfigFile f)
    {
        Enabled = f.Bind(GeneralSection, "Enabled", true,
            "Master switch. Off: the mod does nothing and everyone plays vanilla.");
        ScreenEffects = f.Bind(GeneralSection, "ScreenEffects", true,
            "Small screen effects for you only: a flash when The World starts, a camera nudge on a " +
            "skateboard landing, a silenced shot or The World. Off for comfort or accessibility " +
            "(nothing else changes).");

        // AcceptableValueRange makes BepInEx clamp the stored value, so a hand-edited 1.5 reads
        // back as 1 before HostNums sends it at index 18.
        ModItemChance = f.Bind(GeneralSection, "ModItemChance", 0.25f,
            new ConfigDescription("Chance that an item box gives a mod item instead of a vanilla item " +
                "(host's value counts).", new AcceptableValueRange<float>(0f, 1f)));

        HeadphonesEnabled = f.Bind(ItemsSection, "HeadphonesEnabled", true, "Alfie's Headset can come out of item boxes.");
        // Weight 0 is allowed while the item stays enabled; HostNums then sends 0 for it, the same
        // as for a disabled item.
        HeadphonesWeight  = f.Bind(ItemsSection, "HeadphonesWeight", 1f,
            new ConfigDescription("Relative chance among the mod items.", new AcceptableValueRange<float>(0f, 100f)));

        CurryEnabled = f.Bind(ItemsSection, "CurryEnabled", true, "Sekander's Fish Egg Curry can come out of item boxes.");
        CurryWeight  = f.Bind(ItemsSection, "CurryWeight", 1f,
            new ConfigDescription("Relative chance among the mod items.", new AcceptableValueRange<float>(0f, 100f)));

        GumEnabled = f.Bind(ItemsSection, "GumEnabled", true, "Sol's Chewing Gum can come out of item boxes.");
        GumWeight  = f.Bind(ItemsSection, "GumWeight", 1f,
            new ConfigDescription("Relative chance among the mod items.", new AcceptableValueRange<float>(0f, 100f)));

        BrianJrEnabled = f.Bind(ItemsSection, "BrianJrEnabled", true, "Brian Jr. can come out of item boxes.");
        BrianJrWeight  = f.Bind(ItemsSection, "BrianJrWeight", 1f,
            new ConfigDescription("Relative chance among the mod items.", new AcceptableValueRange<float>(0f, 100f)));

        HeadphonesGraceSeconds = f.Bind(HeadphonesSection, "HeadphonesGraceSeconds", 1f,
            new ConfigDescription("After the shield breaks, further knockouts for this long are blocked too " +
                "(same event).", new AcceptableValueRange<float>(0f, 5f)));
        // The float array cannot hold a bool, so HostNums sends this as 1 or 0 at index 1.
        HeadphonesAirhornConsumes = f.Bind(HeadphonesSection, "HeadphonesAirhornConsumes", true,
            "An airhorn blast is ignored, and also uses the shield up.");

        // These go to host indices 2, 3 and 5; index 4 between them is sent as 0.
        CurryDelay    = f.Bind(CurrySection, "CurryDelay", 0.5f, new ConfigDescription("Seconds between eating and the cloud.", new AcceptableValueRange<float>(0f, 5f)));
        CurryDuration = f.Bind(CurrySection, "CurryDuration", 5f, new ConfigDescription("Seconds the aura lasts.", new AcceptableValueRange<float>(1f, 15f)));
        CurryRadius   = f.Bind(CurrySection, "CurryRadius", 4f, new ConfigDescription("Aura radius in metres.", new AcceptableValueRange<float>(1f, 12f)));

        GumRadius     = f.Bind(GumSection, "GumRadius", 2.5f, new ConfigDescription("Players this close to a triggered gum are slung, in metres.", new AcceptableValueRange<float>(0.5f, 8f)));
        GumStretch    = f.Bind(GumSection, "GumStretch", 4.5f, new ConfigDescription("Metres past the edge of the gum splat a caught player gets (stretching it, slowing down) before it snaps them back; balls snap at 60% of it.", new AcceptableValueRange<float>(1f, 15f)));
        GumSlingSpeed = f.Bind(GumSection, "GumSlingSpeed", 32f, new ConfigDescription("Backwards speed of the throw in metres per second.", new AcceptableValueRange<float>(1f, 40f)));
        GumSlingUp    = f.Bind(GumSection, "GumSlingUp", 12f, new ConfigDescription("Upwards speed of the throw in metres per second.", new AcceptableValueRange<float>(0f, 20f)));

        // The ranges keep scale and power at most 1 and knockback at least 1; HostNums sends the
        // four at indices 6 to 9.
        BrianJrDuration   = f.Bind(BrianJrSection, "BrianJrDuration", 8f, new ConfigDescription("Seconds brian jr lasts.", new AcceptableValueRange<float>(1f, 60f)));
        BrianJrScale      = f.Bind(BrianJrSection, "BrianJrScale", 0.5f, new ConfigDescription("Body scale while small.", new AcceptableValueRange<float>(0.2f, 1f)));
        BrianJrPower      = f.Bind(BrianJrSection, "BrianJrPower", 0.6f, new ConfigDescription("Swing power factor while small.", new AcceptableValueRange<float>(0.1f, 1f)));
        BrianJrKnockback  = f.Bind(BrianJrSection, "BrianJrKnockback", 1.5f, new ConfigDescription("Knockback taken factor while small (the game has no mass change, so this is the inverse of the giant's reduction).", new AcceptableValueRange<float>(1f, 5f)));

        // This switch and weight, like those of the three items bound after it, sit in the Items
        // section, while their tuning values have sections of their own.
        TheWorldEnabled = f.Bind(ItemsSection, "TheWorldEnabled", true, "The World can come out of item boxes.");
        TheWorldWeight  = f.Bind(ItemsSection, "TheWorldWeight", 0.5f, new ConfigDescription("Relative chance among the mod items.", new AcceptableValueRange<float>(0f, 100f)));
        // Besides the 3 to 5 range applied on load, HostNums passes this value through
        // WorldLogic.Clamp before sending it at index 14.
        WorldDuration   = f.Bind(WorldSection, "WorldDuration", 4f, new ConfigDescription("Seconds the world lasts (3 to 5).", new AcceptableValueRange<float>(3f, 5f)));
        WorldFreezeBalls = f.Bind(WorldSection, "WorldFreezeBalls", true,
            "Balls stop too, and swings during the freeze are carried out at the end. Off: only the other " +
            "players freeze (use this if the ball part misbehaves).");

        InsightEnabled = f.Bind(ItemsSection, "InsightEnabled", true, "Insight can come out of item boxes.");
        InsightWeight  = f.Bind(ItemsSection, "InsightWeight", 1f, new ConfigDescription("Relative chance among the mod items.", new AcceptableValueRange<float>(0f, 100f)));
        InsightSeconds = f.Bind(InsightSection, "InsightSeconds", 20f, new ConfigDescription("Longest time insight lasts; it also ends with your next swing.", new AcceptableValueRange<float>(5f, 120f)));

        // The stored keys say SilencedPistol and Skateboard although the fields are shorter; the
        // keys, not the field names, are what must stay stable.
        PistolEnabled   = f.Bind(ItemsSection, "SilencedPistolEnabled", true, "The Silenced Pistol can come out of item boxes.");
        PistolWeight    = f.Bind(ItemsSection, "SilencedPistolWeight", 1f, new ConfigDescription("Relative chance among the mod items.", new AcceptableValueRange<float>(0f, 100f)));

        SkateEnabled = f.Bind(ItemsSection, "SkateboardEnabled", true, "The Skateboard can come out of item boxes.");
        SkateWeight  = f.Bind(ItemsSection, "SkateboardWeight", 1f, new ConfigDescription("Relative chance among the mod items.", new AcceptableValueRange<float>(0f, 100f)));

        PistolKnockback = f.Bind(PistolSection, "Knockback", 0.3f, new ConfigDescription("Silenced Pistol knockback as a share of the dueling pistol's (host value).", new AcceptableValueRange<float>(0f, 1f)));

        // Neither debug switch is part of HostNums, so they are not sent with the host numbers.
        GiveKeys = f.Bind(DebugSection, "GiveKeys", false, "Host only: F7 gives you the next mod item. For testing.");
        Verbose  = f.Bind(DebugSection, "Verbose", false, "Log handshake and gate details.");

        // Runs only after every entry is bound, since it reads each .Value; this gives the arrays
        // their first contents.
        Refresh();
        // The handler fires for any entry in the file and only marks the flag; the arrays keep
        // their old values until Refresh runs again.
        f.SettingChanged += (_, _) => Changed = true;
    }

    // The weights and inclusions for IsOn, Weights and HostNums, rebuilt from the entries.
    public static void Refresh()
    {
        // Eight items are mirrored, each at the index of its ModItem value; an enum value at or
        // beyond ItemDefs.All.Length would throw here.
        EnabledArr[(int)ModItem.Headphones]   = HeadphonesEnabled.Value;
        WeightArr [(int)ModItem.Headphones]   = HeadphonesWeight.Value;
        EnabledArr[(int)ModItem.Curry]        = CurryEnabled.Value;
        WeightArr [(int)ModItem.Curry]        = CurryWeight.Value;
        EnabledArr[(int)ModItem.Gum]          = GumEnabled.Value;
        WeightArr [(int)ModItem.Gum]          = GumWeight.Value;
        EnabledArr[(int)ModItem.BrianJr]      = BrianJrEnabled.Value;
        WeightArr [(int)ModItem.BrianJr]      = BrianJrWeight.Value;
        EnabledArr[(int)ModItem.Insight]      = InsightEnabled.Value;
        WeightArr [(int)ModItem.Insight]      = InsightWeight.Value;
        EnabledArr[(int)ModItem.TheWorld]     = TheWorldEnabled.Value;
        WeightArr [(int)ModItem.TheWorld]     = TheWorldWeight.Value;
        EnabledArr[(int)ModItem.SilencedPistol] = PistolEnabled.Value;
        WeightArr [(int)ModItem.SilencedPistol] = PistolWeight.Value;
        EnabledArr[(int)ModItem.Skateboard]   = SkateEnabled.Value;
        WeightArr [(int)ModItem.Skateboard]   = SkateWeight.Value;
    }

    /// <summary>
    /// Builds a new array on each call. The layout is positional, so sender and reader must agree
    /// on every index; inserting a value would shift all the ones after it.
    /// </summary>
    public static float[] HostNums()
    {
        // 19 fixed numbers (indices 0 to 18), then one weight per mod item.
        var v = new float[27];
        v[0] = HeadphonesGraceSeconds.Value;
        v[1] = HeadphonesAirhornConsumes.Value ? 1 : 0;
        v[2] = CurryDelay.Value;
        v[3] = CurryDuration.Value;
        v[4] = 0; // unused, index kept
        v[5] = CurryRadius.Value;
        v[6] = BrianJrDuration.Value;
        v[7] = BrianJrScale.Value;
        v[8] = BrianJrPower.Value;
        v[9] = BrianJrKnockback.Value;
        v[10] = GumRadius.Value;
        v[11] = GumStretch.Value;
        v[12] = GumSlingSpeed.Value;
        v[13] = GumSlingUp.Value;
        v[14] = WorldLogic.Clamp(WorldDuration.Value);
        v[15] = WorldFreezeBalls.Value ? 1 : 0;
        v[16] = InsightSeconds.Value;
        v[17] = PistolKnockback.Value;
        v[18] = ModItemChance.Value;
        // Weights for every mod item, zero where it is off or not implemented.
        for (var i = 1; i < ItemDefs.All.Length; i++)
            v[(int)Num.ItemWeightA + i - 1] = ItemDefs.All[i].Implemented && EnabledArr[i] ? Math.Max(0f, WeightArr[i]) : 0f;
        // The loop wrote each item i, from 1 upward, to v[ItemWeightA + i - 1], so entry 0 of
        // ItemDefs.All gets no slot. If ItemWeightA is 19, an enabled, implemented item 3 with
        // weight 2.5 lands at v[21] as 2.5, and the same item switched off lands there as 0; the
        // 27 slots then hold at most eight weights.
        return v;
    }
}
