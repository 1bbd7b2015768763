/*
 * Pins the pure helpers that the runtime calls with exact numbers: box picks and odds, the seed
 * marker, gate reasons and tags, world-stop end rules, the sling, flight, the hook table check and
 * skateboard physics. None of them need a match, so each case is traced by hand.
 */
using System;
using SBGItems;
using Xunit;

public class RulesTests
{
    /// <summary>
    /// Weights copies its arguments from index 1 onward and leaves index 0 at zero, so Weights(0,
    /// 0, 1) weights only the third item (Gum).
    /// </summary>
    static bool[] AllOn() { var e = new bool[ItemDefs.All.Length]; Array.Fill(e, true); return e; }
    static float[] Weights(params float[] w) { var a = new float[ItemDefs.All.Length]; Array.Copy(w, 0, a, 1, w.Length); return a; }

    [Fact]
    public void PickFollowsChanceAndWeights()
    {
        var rng = new Random(1);
        // A chance of 0 gives None, whatever the weights are.
        Assert.Equal(ModItem.None, ItemDefs.Pick(rng, 0f, AllOn(), Weights(1, 1)));
        // only the third item has weight: a sure chance always gives it
        for (int i = 0; i < 20; i++) Assert.Equal(ModItem.Gum, ItemDefs.Pick(rng, 1f, AllOn(), Weights(0, 0, 1)));
        var off = AllOn(); off[(int)ModItem.Gum] = false;
        // If the only weighted item is disabled, nothing is left to pick, so even a sure chance
        // gives None.
        Assert.Equal(ModItem.None, ItemDefs.Pick(rng, 1f, off, Weights(0, 0, 1)));
    }

    [Fact]
    public void PercentIsShareOfAllBoxes()
    {
        // The weights sum to 4. Item 3 gets 2/4 of chance 1, which is 50%; item 1 gets 1/4 of 0.2,
        // which is 5%. A chance of 2 acts as 1 and a weight of -3 as 0, so 1/2 gives 50%. Index 0
        // always gets 0.
        var w = Weights(1, 1, 2);
        Assert.Equal(50f, ItemDefs.Percent(1f, w, 3), 3);
        Assert.Equal(5f, ItemDefs.Percent(0.2f, w, 1), 3);
        Assert.Equal(50f, ItemDefs.Percent(2f, Weights(1, -3, 1), 1), 3);
        Assert.Equal(0f, ItemDefs.Percent(1f, w, 0));
    }

    [Fact]
    public void MarkerRoundTripsAndRejectsForeignSeeds()
    {
        foreach (ModItem id in new[] { ModItem.Headphones, ModItem.Skateboard })
            Assert.Equal(id, Marker.Decode(Marker.Encode(id, 12345)));
        int seed = Marker.Encode(ModItem.Gum, 77);
        // Flipping bit 0x100, a negative seed, or unmarking the next lower seed each yield None,
        // so only an intact mark decodes.
        Assert.Equal(ModItem.None, Marker.Decode(seed, false));
        Assert.Equal(ModItem.None, Marker.Decode(seed ^ 0x100));
        Assert.Equal(ModItem.None, Marker.Decode(-5));
        Assert.Equal(ModItem.None, Marker.Decode(Marker.Unmark(seed - 1)));
    }

    [Fact]
    public void GateDecidesInOrder()
    {
        // The expected reasons are in precedence order, with Dead before all others and On only
        // when every check passes. A null member tag means the mod is missing, and a tag that
        // differs from "t" means a different version.
        string[] same = { "t", "t" };
        Assert.Equal(GateReason.Dead, GateLogic.Decide(false, true, false, false, true, same, "t"));
        Assert.Equal(GateReason.GameVersion, GateLogic.Decide(true, false, false, true, false, same, "t"));
        Assert.Equal(GateReason.Disabled, GateLogic.Decide(false, false, true, true, false, same, "t"));
        Assert.Equal(GateReason.NotEos, GateLogic.Decide(true, false, true, false, false, same, "t"));
        Assert.Equal(GateReason.PublicLobby, GateLogic.Decide(true, false, true, true, true, same, "t"));
        Assert.Equal(GateReason.MemberMissing, GateLogic.Decide(true, false, true, true, false, new[] { null, "x" }, "t"));
        Assert.Equal(GateReason.MemberVersion, GateLogic.Decide(true, false, true, true, false, new[] { "t", "x" }, "t"));
        Assert.Equal(GateReason.On, GateLogic.Decide(true, false, true, true, false, same, "t"));
    }

    [Fact]
    public void ClientReasonTagAndMismatchLine()
    {
        // NotEos comes first, then a null host tag (missing), then a differing tag (version); a
        // matching tag with the gate off means the host says off.
        Assert.Equal(GateReason.NotEos, GateLogic.ClientReason(false, "t", "t"));
        Assert.Equal(GateReason.HostMissing, GateLogic.ClientReason(true, null, "t"));
        Assert.Equal(GateReason.HostVersion, GateLogic.ClientReason(true, "u", "t"));
        Assert.Equal(GateReason.HostSaysOff, GateLogic.ClientReason(true, "t", "t"));
        // The hash bytes follow '+' as lowercase hex, so 10, 27, 44, 61 gives 0a1b2c3d; a null
        // hash gives "nohash".
        Assert.Equal("0.14.2+0a1b2c3d", GateLogic.MakeTag("0.14.2", new byte[] { 10, 27, 44, 61 }));
        Assert.Equal("0.14.2+nohash", GateLogic.MakeTag("0.14.2", null));
        // The empty name is shown as "a player" and DeadTag as switched off. F matches "t" and is
        // skipped, and after three named members D and E become "2 more".
        var line = GateLogic.Mismatches(new[] { "A", "", "C", "D", "E", "F" }, new[] { null, "x", GateLogic.DeadTag, "y", "z", "t" }, "t");
        Assert.Equal("A has no SBGItems, a player has SBGItems x, C has SBGItems switched off and 2 more", line);
    }

    [Fact]
    public void WorldRules()
    {
        Assert.Equal(5.5f, WorldLogic.Seconds(4f, 3), 3);
        Assert.Equal(10f, WorldLogic.Seconds(5f, 12), 3);
        Assert.Equal(3f, WorldLogic.Seconds(2f, -4), 3);
        Assert.Equal(14d, WorldLogic.EndAt(10, 5, true));
        // Dead wins even with the count past its limit, and HoleEnded wins over the knockout. At
        // count 0 of 1 with nothing else the answer is None, and at 1 of 1 it is Expired.
        Assert.Equal(WorldEnd.Dead, WorldLogic.EndReason(99, 1, false, true, false, false, false, true));
        Assert.Equal(WorldEnd.HoleEnded, WorldLogic.EndReason(0, 1, true, false, false, true, true, false));
        Assert.Equal(WorldEnd.UserKnockedOut, WorldLogic.EndReason(0, 1, true, true, true, true, true, false));
        Assert.Equal(WorldEnd.None, WorldLogic.EndReason(0, 1, true, false, true, true, true, false));
        Assert.Equal(WorldEnd.Expired, WorldLogic.EndReason(1, 1, true, false, true, true, true, false));
        // Replay comes only from a true first argument together with Expired; all other cases
        // restore.
        Assert.Equal(BallAction.Replay, WorldLogic.ActionFor(true, WorldEnd.Expired));
        Assert.Equal(BallAction.Restore, WorldLogic.ActionFor(true, WorldEnd.HoleEnded));
        Assert.Equal(BallAction.Restore, WorldLogic.ActionFor(false, WorldEnd.Expired));
        int seen = 0;
        // A count of two means item 3 still ran after item 2 threw, and the handler's rethrow did
        // not escape RunAll.
        WorldLogic.RunAll(new[] { 1, 2, 3 }, i => { if (i == 2) throw new Exception(); seen++; }, (i, e) => throw e);
        Assert.Equal(2, seen);
    }

    [Fact]
    public void SlingCarriesFiresAndAborts()
    {
        // A step does nothing before Start, a step with the last flag set aborts the carry, and a
        // step at MaxSeconds fires.
        var s = new Sling();
        Assert.Equal(SlingStep.Idle, s.Step(0, 0, 1, false));
        s.Start(0, 0, 0, 0, 0);
        Assert.Equal(SlingStep.Carry, s.Step(0.1, 0.5f, 1f, false));
        Assert.Equal(0.25f, s.Give, 3);
        Assert.Equal(Sling.MinSpeed * 0.25f, s.CarryZ, 3);
        Assert.Equal(SlingStep.Abort, s.Step(0.2, 2f, 1f, true));
        s.Start(0, 3, 4, 0, 1);
        Assert.Equal(SlingStep.Fire, s.Step(Sling.MaxSeconds, 0f, 1f, false));
        Assert.Equal(-0.6f * 2f, s.ImpulseX(2f), 3);
    }

    [Fact]
    public void FlightStopsAtGroundOrTime()
    {
        // The ball starts 1 m up, moving forward at 10 with gravity -10. With no ground, 3 s at
        // 0.02 s per step gives 150 steps plus the start point, which is 151. With the floor it
        // lands at y 0 about 4.5 m out. A step of 0 gives only the start point.
        var f = new FlightIn { Y = 1, Dz = 1, Speed = 10, Gy = -10, Dt = 0.02f, MaxSeconds = 3 };
        var pts = new float[3 * 400];
        int n = Flight.Simulate(in f, pts, null, out bool hit);
        Assert.False(hit);
        Assert.Equal(151, n);
        GroundTest floor = (float x, float y, float z, float nx, float ny, float nz, out float gx, out float gy, out float gz) =>
        { gx = nx; gy = 0; gz = nz; return ny <= 0; };
        n = Flight.Simulate(in f, pts, floor, out hit);
        Assert.True(hit);
        Assert.Equal(0f, pts[3 * n - 2]);
        Assert.InRange(pts[3 * n - 1], 4f, 5f);
        f.Dt = 0;
        Assert.Equal(1, Flight.Simulate(in f, pts, null, out _));
    }

    [Fact]
    public void HookGuardNamesWhatDoesNotMatchTheGame()
    {
        // Resolve is private and static, so it is reached by reflection; it returns null on a
        // match and otherwise a message that names the mismatch.
        string Resolve(HookEntry e) => (string)typeof(HookGuard).GetMethod("Resolve", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { e });
        Assert.Equal("type missing", Resolve(new HookEntry("Assembly-CSharp", "NoSuchType", null, HookKind.Type, "")));
        Assert.Equal("type is LandmineArmState, expected Int32", Resolve(new HookEntry("Assembly-CSharp", "Landmine", "NetworkarmingState", HookKind.Property, "", "Int32")));
        Assert.StartsWith("method missing or parameter names differ", Resolve(new HookEntry("Assembly-CSharp", "Landmine", "ServerInitialize", HookKind.Method, "", "Void", new[] { "armType", "owner" })));
        // The postfix parameter names must match the table: __result is refused and __instance is
        // accepted.
        var patch = new HookEntry("Assembly-CSharp", "Landmine", "ServerInitialize", HookKind.Method, "", "Void", new[] { "armType", "owner", "itemUseId" }) { Postfix = "Gum.Post_ServerInitialize", PostfixParams = new[] { "__result" } };
        Assert.Equal("patch Gum.Post_ServerInitialize parameter names differ from table", Resolve(patch));
        patch.PostfixParams = new[] { "__instance" };
        Assert.Null(Resolve(patch));
    }

    [Fact]
    public void SkateRollsPushesBailsAndBounces()
    {
        Assert.Equal(3f, SkateLogic.SlopeGain(1f, 3f, 0.5f));
        Assert.Equal(0.5f, SkateLogic.SlopeGain(-1f, 3f, 0.5f));
        // 5 plus 4 is capped at 8, but a speed of 9 that is already above the cap is kept.
        Assert.Equal(8f, SkateLogic.AfterPush(5f, 4f, 8f));
        Assert.Equal(9f, SkateLogic.AfterPush(9f, 4f, 8f));
        Assert.False(SkateLogic.Bails(true, 1f, 1.2f));
        Assert.True(SkateLogic.Bails(true, 1f, 1.4f));
        // A launch speed of 40 is cut to BoardMaxSpeed, and the upward part is BoardUp.
        SkateLogic.Launch(40f, 0f, 0f, 1f, out float x, out float y, out _);
        Assert.Equal((SkateLogic.BoardMaxSpeed, SkateLogic.BoardUp), (x, y));
        float vx = 4f, vy = 0f, vz = -10f;
        // Against a normal of (0, 0, 1), vx 4 drops to 2.8 and vz -10 reflects to 3.5.
        SkateLogic.Bounce(ref vx, ref vy, ref vz, 0f, 0f, 1f);
        Assert.Equal(2.8f, vx, 3);
        Assert.Equal(3.5f, vz, 3);
    }
}
