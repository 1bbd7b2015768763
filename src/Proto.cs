using System;
using System.IO;

namespace SBGItems;

/// <summary>
/// The data plane: small messages sent from the host to the clients. Most are one byte; the
/// gate options carry their values so the host is the only place the numbers exist.
/// Decoding is strict: unknown kinds, bad values and leftover bytes are all rejected.
/// </summary>
public static class Proto
{
    /// <summary>
    /// With both Gate lengths at their decode cap of 32, a Gate is 164 bytes and a full GumSling is
    /// 79, so every accepted message fits.
    /// </summary>
    public const int MaxBytes = 256;
    /// <summary>
    /// GumSling drops players beyond this on write and decode rejects a larger count, so the two
    /// sides agree.
    /// </summary>
    public const int MaxSlung = 16;   // the most players one gum throw carries

    /// <summary>Gate options from the host. When on, a client expects the host to be modded; when off, it stands down and asks for nothing.</summary>
    public static byte[] Gate(bool on, string version, float[] nums)
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        bw.Write((byte)Kind.Gate);
        bw.Write(on);
        // Encoding.ASCII turns any non-ASCII character into '?'.
        var v = System.Text.Encoding.ASCII.GetBytes(version);
        // The length prefixes are single bytes, and decode rejects a version or a number list
        // longer than 32.
        bw.Write((byte)v.Length);
        bw.Write(v);
        bw.Write((byte)nums.Length);
        foreach (var n in nums) bw.Write(n);
        bw.Flush();
        return ms.ToArray();
    }

    /// <summary>Item activated, or idempotent resend while it continues. t0 is the item's host clock so a spectator can phase into it.</summary>
    public static byte[] Effect(ModItem item, uint player, double t0, float duration)
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        bw.Write((byte)Kind.Effect);
        bw.Write((byte)item);
        bw.Write(player);
        // An Effect is 18 bytes: kind, item, a 4-byte player, an 8-byte t0 and a 4-byte duration.
        bw.Write(t0);
        bw.Write(duration);
        bw.Flush();
        return ms.ToArray();
    }

    public static byte[] EffectEnd(ModItem item, uint player)
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        bw.Write((byte)Kind.EffectEnd);
        bw.Write((byte)item);
        bw.Write(player);
        bw.Flush();
        return ms.ToArray();
    }

    public static byte[] ShieldBroke() => new[] { (byte)Kind.ShieldBroke };
    public static byte[] InsightUsed() => new[] { (byte)Kind.InsightUsed };

    /// <summary>A skating fairway has ended everywhere, so nobody keeps stale board flags.</summary>
    public static byte[] SkateOff() => new[] { (byte)Kind.SkateOff };

    /// <summary>Host decks a player after wipeout, with the position and velocity to use.</summary>
    public static byte[] SkateBail(float x, float y, float z, float vx, float vy, float vz)
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        bw.Write((byte)Kind.SkateBail);
        bw.Write(x);
        bw.Write(y);
        bw.Write(z);
        bw.Write(vx);
        bw.Write(vy);
        bw.Write(vz);
        bw.Flush();
        return ms.ToArray();
    }

    /// <summary>Host launch of a rider's board, with its host start time, start position and velocity.</summary>
    public static byte[] BoardFly(uint rider, double t0, float x, float y, float z, float vx, float vy, float vz)
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        bw.Write((byte)Kind.BoardFly);
        bw.Write(rider);
        bw.Write(t0);
        bw.Write(x);
        bw.Write(y);
        bw.Write(z);
        bw.Write(vx);
        bw.Write(vy);
        bw.Write(vz);
        bw.Flush();
        return ms.ToArray();
    }

    /// <summary>A landmine marked by the gum, with a flag that travels alongside it.</summary>
    public static byte[] GumMark(uint landmine, bool ball = false)
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        bw.Write((byte)Kind.GumMark);
        bw.Write(landmine);
        bw.Write(ball);
        bw.Flush();
        return ms.ToArray();
    }

    /// <summary>The gum's throw, so every machine plays it and shakes the same players.</summary>
    public static byte[] GumSling(float x, float y, float z, uint[] players, bool stays = false)
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        bw.Write((byte)Kind.GumSling);
        bw.Write(x);
        bw.Write(y);
        bw.Write(z);
        int n = Math.Min(players.Length, MaxSlung);
        bw.Write((byte)n);
        for (int i = 0; i < n; i++) bw.Write(players[i]);
        bw.Write(stays);
        bw.Flush();
        return ms.ToArray();
    }

    public static bool TryDecode(byte[] data, out Msg m)
    {
        m = default;
        if (data == null || data.Length == 0 || data.Length > MaxBytes) return false;  // reject before any field read — the channel is remote-bounded
        try
        {
            using var r = new BinaryReader(new MemoryStream(data, writable: false));
            // A kind byte with no case falls to the default case and is rejected.
            m.Kind = (Kind)r.ReadByte();
            switch (m.Kind)
            {
                case Kind.Gate:
                    m.On = r.ReadBoolean();
                    int vlen = r.ReadByte();
                    if (vlen > 32) return false;
                    m.Version = System.Text.Encoding.ASCII.GetString(r.ReadBytes(vlen));
                    int n = r.ReadByte();
                    if (n > 32) return false;
                    m.Nums = new float[n];
                    for (int i = 0; i < n; i++) m.Nums[i] = r.ReadSingle();
                    break;
                case Kind.Effect:
                    m.Item = (ModItem)r.ReadByte();
                    m.Player = r.ReadUInt32();
                    m.T0 = r.ReadDouble();
                    m.Duration = r.ReadSingle();
                    // The item must be in the 1 to 8 range, and NaN in either time field rejects
                    // the message.
                    if (!Valid(m.Item) || float.IsNaN(m.Duration) || double.IsNaN(m.T0)) return false;
                    break;
                case Kind.EffectEnd:
                    m.Item = (ModItem)r.ReadByte();
                    m.Player = r.ReadUInt32();
                    if (!Valid(m.Item)) return false;
                    break;
                case Kind.GumMark:
                    m.Player = r.ReadUInt32();
                    m.On = r.ReadBoolean();
                    break;
                case Kind.GumSling:
                {
                    m.X = r.ReadSingle(); m.Y = r.ReadSingle(); m.Z = r.ReadSingle();
                    int pn = r.ReadByte();
                    // Testing the sum catches a NaN or infinity in any of the three, since either
                    // carries through the addition.
                    if (pn > MaxSlung || float.IsNaN(m.X + m.Y + m.Z) || float.IsInfinity(m.X + m.Y + m.Z)) return false;
                    m.Players = new uint[pn];
                    for (int i = 0; i < pn; i++) m.Players[i] = r.ReadUInt32();
                    m.On = r.ReadBoolean();
                    break;
                }
                case Kind.BoardFly:
                    m.Player = r.ReadUInt32();
                    m.T0 = r.ReadDouble();
                    if (double.IsNaN(m.T0) || double.IsInfinity(m.T0)) return false;
                    if (!ReadMotion(r, ref m)) return false;
                    break;
                case Kind.SkateBail:
                    if (!ReadMotion(r, ref m)) return false;
                    break;
                case Kind.ShieldBroke:
                case Kind.InsightUsed:
                case Kind.SkateOff:
                    break;
                default:
                    return false;
            }
            // exact length: leftover bytes mean a version mismatch, and the safe answer to that is silence rather than a made-up effect
            return r.BaseStream.Position == data.Length;
        }
        catch (Exception) // truncated payload is the expected malformed input; callers need a boolean and no log spam
        {
            return false;
        }
    }

    static bool ReadMotion(BinaryReader r, ref Msg m)
    {
        m.X = r.ReadSingle(); m.Y = r.ReadSingle(); m.Z = r.ReadSingle();
        m.VX = r.ReadSingle(); m.VY = r.ReadSingle(); m.VZ = r.ReadSingle();
        // A NaN or infinity in any of the six fields makes the sum non-finite. Finite values large
        // enough for the sum to overflow are also rejected.
        return Finite(m.X + m.Y + m.Z + m.VX + m.VY + m.VZ);
    }

    static bool Finite(float f) => !float.IsNaN(f) && !float.IsInfinity(f);

    /// <summary>
    /// Only item bytes 1 to 8 are accepted; 0 and anything above 8 are rejected.
    /// </summary>
    static bool Valid(ModItem i) => (byte)i >= 1 && (byte)i <= 8;
}
