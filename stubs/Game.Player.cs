// Stand-in for the golf game build 1.4.1-823: a player's movement, inventory, golfer and animator,
// with the hook table's member names; plain work, no physics engine.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

public class PlayerMovement : NetworkBehaviour
{
    float horizontalDrag = 4f;
    float targetYaw;
    Vector3 worldMoveVector3d, smoothedLocalInput;
    float knockedOutUntil = -1f, boostUntil = -1f;
    public Vector3 Velocity { get; private set; }
    public PlayerInfo PlayerInfo => GetComponent<PlayerInfo>();
    public bool IsKnockedOutOrRecovering => Time.time < knockedOutUntil;
    public bool IsGrounded => transform.position.y <= 0.001f;
    public PlayerGroundData GroundData => new PlayerGroundData { normal = Vector3.up, point = new Vector3(transform.position.x, 0f, transform.position.z) };
    public bool IsRespawning { get; set; }
    public bool IsVisible { get; set; } = true;
    public float NetworkcharacterScale { get; set; } = 1f;
    /// What the player steers with, in world space; the example host sets it.
    public Vector3 MoveInput { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)] public void InformDrankCoffee() => AddSpeedBoost(5f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanBeKnockedOutBy(PlayerInfo player, ElectromagnetShieldHitBlockType electromagnetShieldHitBlockType, bool suppressTeammateProtection, bool suppressKnockoutImmunity, bool playBlockedEffects, out bool blockedByTeamProtection)
    {
        blockedByTeamProtection = false;
        // In this stub the player, the shield block type, the teammate flag and playBlockedEffects
        // are all ignored, and blockedByTeamProtection is always false.
        return !IsRespawning && (suppressKnockoutImmunity || !IsKnockedOutOrRecovering);
    }

    /// <summary>
    /// forcedColor is ignored in this stub.
    /// </summary>
    void PlayKnockoutBlockedEffectForAllClients(KnockOutVfxColor forcedColor) => VfxManager.PlayPooledVfxLocalOnly(VfxType.ElectromagnetShieldBreak, transform.position, Quaternion.identity, Vector3.one, netId, false, 0f, null);

    public bool TryKnockOut(PlayerInfo responsiblePlayer, KnockoutType knockoutType, bool isLegSweep, Vector3 localOrigin, float distance, Vector3 incomingVelocityChange, ElectromagnetShieldHitBlockType electromagnetShieldHitBlockType, ItemUseId itemUseId, bool fromSpecialState, bool canFallbackToUnground, out bool isNewKnockout, out bool blockedByTeamProtection)
    {
        isNewKnockout = false;
        if (!CanBeKnockedOutBy(responsiblePlayer, electromagnetShieldHitBlockType, false, false, true, out blockedByTeamProtection)) return false;
        isNewKnockout = !IsKnockedOutOrRecovering;
        knockedOutUntil = Time.time + 3f;
        Velocity += incomingVelocityChange;
        if (isNewKnockout) InfoFeed.ShowKnockoutMessage(responsiblePlayer, GetComponent<PlayerInfo>(), knockoutType);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] bool CanMove() => !IsKnockedOutOrRecovering && !IsRespawning && PlayerInfo.AsHittable.FrozenState != FrozenState.Frozen;
    [MethodImpl(MethodImplOptions.NoInlining)] void UpdatePhysicsParameters() => horizontalDrag = IsGrounded ? 4f : 0.5f;
    [MethodImpl(MethodImplOptions.NoInlining)] void UpdateTargetYaw() { if (MoveInput.sqrMagnitude > 1e-4f) targetYaw = Mathf.Atan2(MoveInput.x, MoveInput.z) * Mathf.Rad2Deg; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ApplyMovement()
    {
        float speed = GameManager.PlayerMovementSettings.DefaultMoveSpeed * (Time.time < boostUntil ? 1.5f : 1f);
        // The player speeds up or slows down toward the steered speed, so pushes from elsewhere fade.
        var want = worldMoveVector3d * speed;
        var flat = Vector3.MoveTowards(new Vector3(Velocity.x, 0f, Velocity.z), want, (IsGrounded ? 20f : 2f) * Time.deltaTime);
        Velocity = new Vector3(flat.x, Velocity.y, flat.z);
    }

    bool TryDiveInternal(DiveType type, Vector3 forcedVector)
    {
        if (!CanMove()) return false;
        Velocity += forcedVector;
        return true;
    }

    public void PlayCollisionKnockoutEffectsForAllClients(Vector3 localPosition) => VfxManager.PlayPooledVfxLocalOnly(VfxType.PlayerHit, transform.TransformPoint(localPosition), Quaternion.identity, Vector3.one, netId, false, 0f, null);
    void AddSpeedBoost(float duration) => boostUntil = Mathf.Max(boostUntil, Time.time + duration);
    void UpdateSpecialStatePhysics() { }
    public float GetEffectiveCharacterScale() => GetComponent<PlayerInfo>().IsInJumboBurgerGiantForm ? 2f : NetworkcharacterScale;

    internal void AddVelocity(Vector3 v) => Velocity += v;

    /// One frame of the player's own movement: drag, steering, gravity and the ground at y = 0.
    void Update()
    {
        float dt = Time.deltaTime;
        UpdatePhysicsParameters();
        UpdateTargetYaw();
        worldMoveVector3d = Vector3.ClampMagnitude(MoveInput, 1f);
        bool canMove = CanMove();
        if (canMove) ApplyMovement();
        var v = Velocity;
        // Only a player who steers keeps the speed up; one who can't move slows down as one who lets go.
        float drag = Mathf.Clamp01(1f - horizontalDrag * dt * (canMove && worldMoveVector3d.sqrMagnitude > 0 ? 0f : 1f));
        v = new Vector3(v.x * drag, v.y + Physics.gravity.y * dt, v.z * drag);
        var p = transform.position + v * dt;
        if (p.y <= 0f) { p.y = 0f; if (v.y < 0) v.y = 0; }
        transform.position = p;
        Velocity = v;
        transform.rotation = Quaternion.Euler(0f, targetYaw, 0f);
        // The local player's input, in its own space, reaches its animator every frame.
        if (!isLocalPlayer) return;
        var local = Quaternion.Inverse(transform.rotation) * worldMoveVector3d;
        smoothedLocalInput = Vector3.MoveTowards(smoothedLocalInput, local, 8f * dt);
        PlayerInfo.AnimatorIo.SetLocalPlayerMovementInput(worldMoveVector3d.magnitude, smoothedLocalInput, local);
    }
}

public class PlayerAnimatorIo : MonoBehaviour
{
    Animator animator;
    public float NetworkrawMovementInputMagnitude { get; set; }
    public bool IsFrozen { get; private set; }
    void Awake() { animator = GetComponent<Animator>() ?? gameObject.AddComponent<Animator>(); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNetworkedEquippedItemChanged(ItemType previousEquippedItem, ItemType currentEquippedItem) { if (currentEquippedItem == ItemType.COFFEE) animator.SetBool("Coffee", true); }
    void UpdateDefaultAnimatorController() => animator.SetBool("Coffee", false);
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLocalPlayerMovementInput(float rawMagnitude, Vector3 localSmoothed, Vector3 rawLocalInput) { NetworkrawMovementInputMagnitude = rawMagnitude; animator.SetFloat("Move", localSmoothed.magnitude); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetIsFrozen(bool isFrozen) { IsFrozen = isFrozen; animator.speed = isFrozen ? 0f : 1f; }
}

public class PlayerAudio : MonoBehaviour
{
    PlayerInfo playerInfo;
    public static readonly List<string> Played = new();
    void Awake() => playerInfo = GetComponent<PlayerInfo>();
    /// <summary>
    /// No sound plays in this stub: each call only appends a line to the static Played list, which
    /// every player shares.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public void PlayItemUseLocalOnly(ItemType itemType) => Played.Add("use " + itemType);
    [MethodImpl(MethodImplOptions.NoInlining)] public void PlayPistolShotInternal() => Played.Add("pistol shot");
}

public class PlayerGolfer : NetworkBehaviour
{
    double swingPowerTimestamp = -1;
    public PlayerInfo PlayerInfo => GetComponent<PlayerInfo>();
    public GolfBall OwnBall { get; set; }
    public float SwingNormalizedPower { get; private set; }
    public float SwingPitch { get; set; } = 20f;
    public bool IsAimingSwing { get; set; }
    public bool IsChargingSwing { get; private set; }
    float swingEndsAt = -1f;
    /// True through the swing's follow-through, 0.6 s after the release.
    public bool IsSwinging => Time.time < swingEndsAt;

    /// Starts charging a swing at the ball.
    public void StartSwingCharge() { if (Frozen) return; IsAimingSwing = true; IsChargingSwing = true; swingPowerTimestamp = Time.timeAsDouble; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSwingNormalizedPower(bool forSwingRelease, bool isForcedFumble)
        => SwingNormalizedPower = CaluclateSwingNormalizedCharge(swingPowerTimestamp, Time.timeAsDouble, GetSwingType(), forSwingRelease, isForcedFumble);

    [MethodImpl(MethodImplOptions.NoInlining)]
    float CalculateSwingReleaseNormalizedPower(SwingType swingType, bool isForcedFumble)
        => CalculateSwingNormalizedPower(swingType, CaluclateSwingNormalizedCharge(swingPowerTimestamp, Time.timeAsDouble, swingType, true, isForcedFumble));

    /// The meter fills over 1.5 s and then falls back, as the game's does.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float CaluclateSwingNormalizedCharge(double swingPowerTimestamp, double currentTime, SwingType swingType, bool forSwingRelease, bool isForcedFumble)
    {
        if (isForcedFumble || swingPowerTimestamp < 0) return 0f;
        float t = (float)((currentTime - swingPowerTimestamp) / 1.5) % 2f;
        return t <= 1f ? t : 2f - t;
    }

    static float CalculateSwingNormalizedPower(SwingType swingType, float SwingNormalizedCharge)
        => SwingNormalizedCharge * MatchSetupRules.GetValue(MatchSetupRules.Rule.SwingPower) * (swingType == SwingType.JumboBurgerGiant ? 1.5f : 1f);

    /// Lets the charged swing go: the ball is hit with the power reached.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReleaseSwingChargeInternal(bool isForcedFumble)
    {
        if (Frozen) return;
        UpdateSwingNormalizedPower(true, isForcedFumble);
        float power = CalculateSwingReleaseNormalizedPower(GetSwingType(), isForcedFumble);
        IsChargingSwing = false; IsAimingSwing = false; swingEndsAt = Time.time + 0.6f;
        swingPowerTimestamp = -1;
        var dir = Quaternion.Euler(-SwingPitch, transform.eulerAngles.y, 0f) * Vector3.forward;
        if (OwnBall != null) OwnBall.GetComponent<Hittable>().HitWithGolfSwing(dir, power, this);
        // The club also hits what lies within its reach in front of the golfer: items on the ground, and players it may lock on to.
        foreach (var item in FindObjectsByType<PhysicalItem>(FindObjectsSortMode.None))
            if (InReach(item.transform) && item.TryGetComponent<Hittable>(out var h)) h.HitWithGolfSwing(dir, power, this);
        foreach (var p in GameManager.AllPlayers())
            if (p != PlayerInfo && InReach(p.transform) && p.GetComponent<LockOnTarget>().IsValidForLocalPlayer(false)) p.AsHittable.HitWithGolfSwing(dir, power, this);
    }

    bool InReach(Transform t) { var to = t.position - transform.position; return to.magnitude <= 1.5f && Vector3.Dot(to, transform.forward) > 0f; }

    public void ReleaseSwing() => ReleaseSwingChargeInternal(false);
    public void ChargeTick() { if (IsChargingSwing) UpdateSwingNormalizedPower(false, false); }
    /// The meter moves every frame while a swing charges.
    void Update() => ChargeTick();
    /// A player frozen in ice neither starts nor lets go of a swing.
    bool Frozen => PlayerInfo.AsHittable.FrozenState == FrozenState.Frozen;

    internal SwingType GetSwingType() => PlayerInfo != null && PlayerInfo.IsInJumboBurgerGiantForm ? SwingType.JumboBurgerGiant : SwingType.Regular;
}
