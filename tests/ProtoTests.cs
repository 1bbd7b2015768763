/*
 * Checks that each Proto builder decodes back through TryDecode with the same fields, and that
 * TryDecode returns false on any damaged or out-of-range message.
 */
using System;
using System.Linq;
using SBGItems;
using Xunit;

public class ProtoTests
{
    [Fact]
    public void MessagesRoundTrip()
    {
        Assert.True(Proto.TryDecode(Proto.Gate(true, "0.14.2+ab", new[] { 1f, 2.5f }), out var g));
        Assert.Equal((Kind.Gate, true, "0.14.2+ab"), (g.Kind, g.On, g.Version));
        Assert.Equal(new[] { 1f, 2.5f }, g.Nums);

        Assert.True(Proto.TryDecode(Proto.Effect(ModItem.Curry, 7, 12.5, 5f), out var e));
        Assert.Equal((Kind.Effect, ModItem.Curry, 7u, 12.5, 5f), (e.Kind, e.Item, e.Player, e.T0, e.Duration));

        // Player 3, a time of 1.0, then six numbers; X is the first of them (1) and VZ the last
        // (6).
        Assert.True(Proto.TryDecode(Proto.BoardFly(3, 1.0, 1, 2, 3, 4, 5, 6), out var b));
        Assert.Equal((3u, 1f, 6f), (b.Player, b.X, b.VZ));

        // a throw carries at most MaxSlung players
        var many = Enumerable.Range(1, 20).Select(i => (uint)i).ToArray();
        // Twenty players go in, but the decoded message keeps only the first MaxSlung of them.
        Assert.True(Proto.TryDecode(Proto.GumSling(1, 2, 3, many, true), out var s));
        Assert.Equal(many.Take(Proto.MaxSlung), s.Players);
        Assert.True(s.On);

        Assert.True(Proto.TryDecode(Proto.SkateOff(), out var o));
        Assert.Equal(Kind.SkateOff, o.Kind);
    }

    [Fact]
    public void DamagedMessagesAreRejected()
    {
        var effect = Proto.Effect(ModItem.Gum, 1, 0, 1f);
        // A message must have its exact length, at most MaxBytes, a known kind byte, an item in
        // range other than None, finite numbers and a version of no more than 32 characters.
        Assert.False(Proto.TryDecode(effect[..^1], out _));                   // truncated
        Assert.False(Proto.TryDecode(effect.Append((byte)0).ToArray(), out _)); // leftover byte
        Assert.False(Proto.TryDecode(new byte[] { 0 }, out _));               // unknown kind
        Assert.False(Proto.TryDecode(Array.Empty<byte>(), out _));
        Assert.False(Proto.TryDecode(new byte[Proto.MaxBytes + 1], out _));
        Assert.False(Proto.TryDecode(Proto.Effect((ModItem)9, 1, 0, 1f), out _));
        Assert.False(Proto.TryDecode(Proto.Effect(ModItem.None, 1, 0, 1f), out _));
        Assert.False(Proto.TryDecode(Proto.Effect(ModItem.Gum, 1, double.NaN, 1f), out _));
        Assert.False(Proto.TryDecode(Proto.SkateBail(0, float.PositiveInfinity, 0, 0, 0, 0), out _));
        Assert.False(Proto.TryDecode(Proto.GumSling(float.NaN, 0, 0, new uint[] { 1 }), out _));
        Assert.False(Proto.TryDecode(Proto.Gate(true, new string('v', 33), new float[0]), out _));
    }
}
