namespace SBGItems;

/// <summary>The mod's items, in ItemDefs.All order; the byte is what Marker and Proto carry.</summary>
public enum ModItem : byte { None = 0, Headphones, Curry, Gum, BrianJr, TheWorld, Insight, SilencedPistol, Skateboard }

/// <summary>Why the gate is as it is, in the order GateLogic.Decide tests it.</summary>
public enum GateReason { On, Dead, GameVersion, Disabled, NotEos, PublicLobby, MemberMissing, MemberVersion, HostMissing, HostVersion, HostSaysOff }

/// <summary>What kind of game member a HookEntry names.</summary>
public enum HookKind { Type, Field, Property, Method }

/// <summary>Why a world item's run ended; None while it goes on.</summary>
public enum WorldEnd { None, Expired, Ended, UserGone, UserKnockedOut, HoleEnded, GateOff, Dead, Disconnected, Failed }

/// <summary>What becomes of a frozen ball when the world item ends.</summary>
public enum BallAction { Restore, Replay }

/// <summary>What one Sling.Step did.</summary>
public enum SlingStep { Idle, Carry, Fire, Abort }

/// <summary>A shot's start, direction, speed and air, for Flight.Simulate.</summary>
public struct FlightIn
{
    public float X, Y, Z, Dx, Dy, Dz, Speed, Gx, Gy, Gz, Wx, Wy, Wz, Drag, WindFactor, CrossWindFactor, Dt, MaxSeconds;
}

/// <summary>Whether the segment from (x,y,z) to (nx,ny,nz) meets the ground, and where.</summary>
public delegate bool GroundTest(float x, float y, float z, float nx, float ny, float nz, out float gx, out float gy, out float gz);

/// <summary>The first byte of a Proto message.</summary>
public enum Kind : byte { Gate = 1, Effect, EffectEnd, ShieldBroke, InsightUsed, SkateOff, SkateBail, BoardFly, GumMark, GumSling }

/// <summary>A decoded Proto message; each kind fills its own fields.</summary>
public struct Msg
{
    public Kind Kind;
    public bool On;
    public string Version;
    public float[] Nums;
    public ModItem Item;
    public uint Player;
    public double T0;
    public float Duration;
    public float X, Y, Z, VX, VY, VZ;
    public uint[] Players;
}

/// <summary>Indexes Rt.Nums, in Cfg.HostNums order; slot 4 is retired. ItemWeightA and the seven after it follow item order.</summary>
public enum Num
{
    HeadphonesGrace, HeadphonesAirhornConsumes, CurryDelay, CurryDuration, CurryRadius = 5,
    BrianJrDuration, BrianJrScale, BrianJrPower, BrianJrKnockback,
    GumRadius, GumStretch, GumSlingSpeed, GumSlingUp,
    WorldDuration, WorldBalls, InsightSeconds, PistolKnockback, OddsChance, ItemWeightA
}

/// <summary>The one Mirror message Net sends: a Proto payload.</summary>
public struct ItemsMsg : Mirror.NetworkMessage
{
    public byte[] data;
}

/// <summary>An item's claim on a player's swing: true takes the hit, and power may be changed by ref.</summary>
internal delegate bool SwingCallback(Hittable target, PlayerGolfer hitter, in SwingHit hit, ref float power);
