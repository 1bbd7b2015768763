namespace SBGItems;

/// <summary>The mod's items, in ItemDefs.All order; the byte is what Marker and Proto carry.</summary>
public enum ModItem : byte { None = 0, Headphones, Curry, Gum, BrianJr, TheWorld, Insight, SilencedPistol, Skateboard }

/// <summary>Why the gate is as it is, in the order GateLogic.Decide tests it.</summary>
public enum GateReason { On, None = On, Dead, GameVersion, Disabled, NotEos, PublicLobby, MemberMissing, MemberVersion, HostMissing, HostVersion, HostSaysOff }

/// <summary>What kind of game member a HookEntry names.</summary>
public enum HookKind { Type, Field, Property, Method }

/// <summary>Why a world item's run ended; None (Continue) while it goes on.</summary>
public enum WorldEnd { None, Continue = None, Expired, Ended, UserGone, UserKnockedOut, HoleEnded, GateOff, Dead, Disconnected, Failed }

/// <summary>What becomes of a frozen ball when the world item ends.</summary>
public enum BallAction { Restore, Replay, Replayed = Replay }

/// <summary>What one Sling.Step did.</summary>
public enum SlingStep { Idle, Carry, Fire, Abort }

/// <summary>A shot's start, direction, speed and air, for Flight.Simulate.</summary>
public struct FlightIn
{
    public float X, Y, Z, Dx, Dy, Dz, Speed, Gx, Gy, Gz, Wx, Wy, Wz, Drag, WindFactor, CrossWindFactor, Dt, MaxSeconds;
}

/// <summary>Whether the segment from (x,y,z) to (nx,ny,nz) meets the ground, and where.</summary>
public delegate bool GroundTest(float x, float y, float z, float nx, float ny, float nz, out float gx, out float gy, out float gz);
