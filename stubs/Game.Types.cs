// Stand-in for the golf game build 1.4.1-823 that SBGItems patches: its enums, settings and small
// value types, with the names the plug-in's hook table gives. Plain C#, no engine behind it.
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Game enums, small value types and settings classes whose properties return fixed numbers.
/// PlayerInput, MatchSetupRules, WindManager and GameVersionLabel each keep one shared value or
/// table for the whole process. SingletonBehaviour sets Instance to whichever object ran Awake most
/// recently.
/// </summary>
public enum ItemType { None = 0, COFFEE = 1, DuelingPistol = 2, ElephantGun = 3, Airhorn = 4, RocketLauncher = 5, GolfCart = 6, FreezeBomb = 7, Landmine = 8, JumboBurger = 17, PUTTER = 100 }
public enum KnockoutType { Swing = 0, Flyout = 1, RunOver = 2, GolfCart = 3, Item = 4 }
public enum ElectromagnetShieldHitBlockType { None = 0, NoShield = 1, Blocked = 2 }
public enum KnockOutVfxColor { White = 0, Red = 1 }
public enum LandmineArmType { Planted = 0, Tossed = 1 }
public enum LandmineArmState { Disarmed = 0, Arming = 1, Armed = 2 }
public enum MatchState { Initializing = 0, Loading = 1, TeeOff = 2, Ongoing = 3, CountingDownToEnd = 4, Overtime = 5, Ended = 6 }
public enum LobbyMode { Public = 0, FriendsOnly = 1, InviteOnly = 2 }
public enum DiveType { Regular = 0, Forward = 1 }
public enum FrozenState { None = 0, NotFrozen = None, Chilled = 1, Frozen = 2 }
public enum SwingProjectileState { None = 0, NotBeingHit = None, BeingHit = 1 }
public enum SwingType { Regular = 0, Putt = 1, RocketDriver = 2, JumboBurgerGiant = 3 }
public enum ReticleType { None = 0, Firearm = 1, ElephantGun = 2, DuelingPistol = 3 }
public enum HotkeyMode { Normal = 0, Spectator = 1, Hidden = 2 }
public enum CameraModuleType { ThirdPerson = 0, Aim = 1, Spectator = 2 }
public enum ThrownUsedItemType { DuelingPistol = 0, ElephantGun = 1 }
public enum ItemUseType { None = 0, KeepUsing = 1 }
public enum EliminationReason { None = 0, OutOfBounds = 1 }
public enum VfxType
{
    None, SmokeBombActivation, ItemBoxAcquire, ElectromagnetShieldBreak, JumpPadActivation, JumboBurgerGrow, FreezeBombImpact,
    IceFrozenEntityBreak, GolfCartJumpEnd, DirectionalPoofMesh, SpringBootsLaunch, SpringBootsLanding, BasicBallHit, FreezeBombFlourish,
    DuelingPistolImpact, SmokeBomb, Teleport, Respawn, JumpPad, BallHit, PlayerHit, BallHitClientSpottedEmission, FreezeActivation,
    LaunchPawExplosion, FreezeBreak, SmokePuff, DashTrail, DustPuff, GenericHit, BarrelShotFullyChargedEmission
}

public struct ItemUseId
{
    public int value;
    public static ItemUseId Invalid = new ItemUseId { value = -1 };
}

public struct InventorySlot
{
    public ItemType itemType;
    public int remainingUses;
    public int validationSeed;
    /// The hash a use of this slot is validated by: its type, its seed and the use count it stands for.
    public ulong GetUsageValidationHash(int forUses)
    {
        unchecked
        {
            ulong h = 1469598103934665603UL;
            foreach (int v in new[] { (int)itemType, validationSeed, forUses }) { h ^= (uint)v; h *= 1099511628211UL; }
            return h;
        }
    }
}

public struct PlayerGroundData { public Vector3 normal; public Vector3 point; }
public struct GolfCartSeat { public PlayerInfo driver; public int index; public bool IsValid() => driver != null; }

public class AudioSettings
{
    public EventReference SmokeBombExplosionEvent { get; } = new EventReference { Path = "event:/Items/SmokeBomb/Explosion" };
    public EventReference ElectromagnetShieldExplosionEvent { get; } = new EventReference { Path = "event:/Items/Shield/Explosion" };
    public EventReference JumpPadTriggeredEvent { get; } = new EventReference { Path = "event:/Course/JumpPad" };
    public EventReference JumboBurgerSecondGrowEvent { get; } = new EventReference { Path = "event:/Items/JumboBurger/Grow" };
    public EventReference ThunderstormUseEvent { get; } = new EventReference { Path = "event:/Items/Thunderstorm/Use" };
    public EventReference FreezeBombUnfreezeEvent { get; } = new EventReference { Path = "event:/Items/FreezeBomb/Unfreeze" };
}

public class GolfCartSettings
{
    public float RunOverPlayerKnockoutMinRelativeSpeed { get; } = 4f;
    public float RunOverPlayerKnockoutMaxRelativeSpeed { get; } = 14f;
    public float RunOverPlayerKnockoutMinHorizontalKnockback { get; } = 4f;
    public float RunOverPlayerKnockoutMaxHorizontalKnockback { get; } = 12f;
    public float RunOverPlayerKnockoutMinVerticalKnockback { get; } = 3f;
    public float RunOverPlayerKnockoutMaxVerticalKnockback { get; } = 8f;
}

public class GolfBallSettings
{
    public float LinearAirDragFactor { get; } = 0.02f;
    public float RocketDriverSwingLinearAirDragFactor { get; } = 0.01f;
    public float JumboBurgerGiantSwingLinearAirDragFactor { get; } = 0.015f;
}

public class LayerSettings
{
    public int PlayerLayer { get; } = 8;
    public LayerMask BallGroundableMask { get; } = 1 << 0;
    public LayerMask PlayerGroundableMask { get; } = 1 << 0;
}

public class GolfSettings { public float MaxSwingPitch { get; } = 60f; }
public class PlayerMovementSettings { public float DefaultMoveSpeed { get; } = 6f; }

public class ItemSettings
{
    public Quaternion LandmineTossingDirectionLocalRotation { get; } = Quaternion.Euler(-30f, 0f, 0f);
    public float LandmineTossingSpeed { get; } = 10f;
    public float LandmineTossingMaxArmSpeedSquared { get; } = 4f;
    public float LandmineDetectionRange { get; } = 1.5f;
    public float DuelingPistolMaxInaccuracyAngle { get; private set; } = 6f;
}

public class WindHittableSettings
{
    public float WindFactor { get; set; } = 1f;
    public float CrossWindFactor { get; set; } = 0.5f;
}

public class HittableSettings { public WindHittableSettings Wind { get; set; } = new(); }

public class InputAction
{
    internal bool pressed;
    /// <summary>
    /// This stub also reports the action as pressed while the Space key is held, read through the
    /// legacy Input class. The Unity Input System's InputAction.IsPressed reads only the controls
    /// bound to the action.
    /// </summary>
    public bool IsPressed() => pressed || Input.GetKey(KeyCode.Space);
}

public class GameControls
{
    public struct GameplayActions { internal GameControls owner; public InputAction Jump => owner.jump; }
    internal readonly InputAction jump = new();
    public GameplayActions Gameplay => new GameplayActions { owner = this };
}

public static class PlayerInput { public static GameControls Controls { get; } = new(); }

public static class MatchSetupRules
{
    public enum Rule { SwingPower = 0, BallSpeed = 1 }
    static readonly Dictionary<Rule, float> values = new() { [Rule.SwingPower] = 1f, [Rule.BallSpeed] = 1f };
    public static float GetValue(Rule rule) => values.TryGetValue(rule, out var v) ? v : 1f;
}

public static class WindManager { public static Vector3 Wind { get; set; } = new Vector3(1f, 0f, 0.5f); }

public static class GameVersionLabel
{
    /// The build this stand-in plays; the example host may set another to see the plug-in stay idle.
    public static string Version = "Super Battle Golf 1.4.1-823";
    public static string GetVersion(bool shorten) => shorten ? Version.Substring(Version.LastIndexOf(' ') + 1) : Version;
}

public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }
    public static bool HasInstance => Instance != null;
    protected virtual void Awake() { Instance = this as T; }
}

public class DrivingRangeManager : SingletonBehaviour<DrivingRangeManager> { }

namespace GameplayEntities { internal static class Namespace { } }
namespace JumboBurger { internal static class Namespace { } }
namespace SharedAssembly { internal static class Namespace { } }
