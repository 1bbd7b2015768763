using System.Collections.Generic;

namespace SBGItems;

/// <summary>The multiplayer gate: pure decisions, so they can be unit-tested.
/// The mod is OFF unless the lobby is a private (friends-only) EOS lobby and every
/// player in it has the SAME installed SBGItems build (version plus a fingerprint of
/// the dll). Any mismatch, a missing mod on either side, or a public lobby turns it
/// off; moving to a lobby that passes turns it back on.</summary>
public static class GateLogic
{
    /// <summary>
    /// A member sending this is listed as switched off. It never equals a real tag, because MakeTag
    /// always adds '+'.
    /// </summary>
    public const string DeadTag = "dead";

    /// <summary>All inputs already resolved: memberVersions holds each member's tag, or null
    /// when that member has not reported (no mod, or no answer yet). The order is the
    /// story Hud tells: dead, game version, disabled, lobby kind, then members.</summary>
    public static GateReason Decide(bool enabled, bool dead, bool gameVersionOk, bool transportIsEos, bool lobbyIsPublic,
        IReadOnlyList<string> memberVersions, string myVersion)
    {
        // The first failing check wins, so Hud shows the most basic reason.
        if (dead) return GateReason.Dead;
        if (!gameVersionOk) return GateReason.GameVersion;
        if (!enabled) return GateReason.Disabled;
        if (!transportIsEos) return GateReason.NotEos;
        if (lobbyIsPublic) return GateReason.PublicLobby;
        // An empty member list passes as On.
        for (int i = 0; i < memberVersions.Count; i++)
        {
            string? tag = memberVersions[i];
            // A member that has not reported outranks a mismatch, and the first bad member
            // decides.
            if (tag == null) return GateReason.MemberMissing;
            if (tag != myVersion) return GateReason.MemberVersion;
        }
        return GateReason.On;
    }

    /// <summary>One line for Hud (the ON menu tab and the notice table).</summary>
    public static string Text(GateReason r) => r switch
    {
        GateReason.On => "on",
        GateReason.Dead => "mod switched itself off, see the log",
        GateReason.GameVersion => "game version differs from the one this mod was built for",
        GateReason.Disabled => "disabled in the config",
        GateReason.NotEos => "not an online lobby",
        GateReason.PublicLobby => "lobby is public",
        GateReason.MemberMissing => "a player does not have SBGItems yet",
        GateReason.MemberVersion => "a player has another SBGItems version",
        GateReason.HostMissing => "the host does not have SBGItems",
        GateReason.HostVersion => "the host has another SBGItems version",
        GateReason.HostSaysOff => "the host turned it off",
        _ => "unknown",
    };

    /// <summary>The version tag: "major.minor.patch+xxxxxxxx", where xxxxxxxx is the
    /// first four bytes of the dll's SHA-256. A changed dll changes the tag, so
    /// copies built after a change differ even when the version string did not move.</summary>
    public static string MakeTag(string version, byte[]? sha256)
    {
        if (sha256 == null || sha256.Length < 4) return version + "+nohash";
        // Capacity is the version, '+' and 8 hex digits. Bytes 0A 1B 2C 3D give "0.14.2+0a1b2c3d".
        var sb = new System.Text.StringBuilder(version, version.Length + 9).Append('+');
        for (int i = 0; i < 4; i++) sb.Append(sha256[i].ToString("x2"));
        return sb.ToString();
    }

    /// <summary>A client's verdict: the host's announced tag or the reason it is missing.</summary>
    public static GateReason ClientReason(bool lobbyKnown, string? hostTag, string myTag)
    {
        // If both tags are equal, the remaining reason is that the host turned it off.
        if (!lobbyKnown) return GateReason.NotEos;
        if (hostTag == null) return GateReason.HostMissing;
        if (hostTag != myTag) return GateReason.HostVersion;
        return GateReason.HostSaysOff;
    }

    /// <summary>The menu's line for the host: who has another build. Names come straight from
    /// the lobby, so they are bounded here; up to 3 players are named.</summary>
    public static string Mismatches(IReadOnlyList<string> names, IReadOnlyList<string?> versions, string myTag)
    {
        var sb = new System.Text.StringBuilder();
        int shown = 0, extra = 0;
        // The shorter of the two lists bounds the loop.
        for (int i = 0; i < versions.Count && i < names.Count; i++)
        {
            string? tag = versions[i];
            // A null tag never equals myTag, so players without the mod are listed.
            if (tag == myTag) continue;
            if (shown >= 3) { extra++; continue; }
            if (shown++ > 0) sb.Append(", ");
            string name = string.IsNullOrEmpty(names[i]) ? "a player" : names[i];
            // Names are cut to 20 characters and tags to 24, which bounds the line. Five
            // mismatches read "A, B, C and 2 more".
            if (name.Length > 20) name = name.Substring(0, 20);
            sb.Append(name).Append(tag == null ? " has no SBGItems" : tag == DeadTag ? " has SBGItems switched off" : " has SBGItems " + (tag.Length > 24 ? tag.Substring(0, 24) : tag));
        }
        if (extra > 0) sb.Append(" and ").Append(extra).Append(" more");
        return sb.ToString();
    }
}
