// Stand-in for the golf game build 1.4.1-823 that SBGItems patches: players, inventories, items,
// hits and knockouts, with the member names, parameter names and value types its hook table pins.
// The bodies do the plain game work the plug-in's patches sit on; there is no physics engine.
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Entity : NetworkBehaviour
{
    public PhysicalItem AsItem => GetComponent<PhysicalItem>();
    public bool IsDestroyed { get; private set; }
    public bool IsPlayer => GetComponent<PlayerInfo>() != null;
    public PlayerInfo PlayerInfo => GetComponent<PlayerInfo>();
    public Hittable AsHittable => GetComponent<Hittable>();
    public GolfBall AsGolfBall => GetComponent<GolfBall>();
    public Rigidbody Rigidbody => GetComponent<Rigidbody>();
    public void DestroyEntity()
    {
        if (IsDestroyed) return;
        IsDestroyed = true;
        if (NetworkServer.active) NetworkServer.Destroy(gameObject); else Destroy(gameObject);
    }
}

public class Hittable : NetworkBehaviour
{
    HittableSettings settings = new();
    public SwingProjectileState SwingProjectileState { get; set; }
    public Entity AsEntity => GetComponent<Entity>();
    public FrozenState FrozenState => NetworkfrozenState;
    FrozenState frozenState;
    public FrozenState NetworkfrozenState { get => frozenState; set { var was = frozenState; frozenState = value; if (was != value) OnFrozenStateChanged(was, value); } }
    public FreezeBombIceBlock IceBlock { get; set; }
    /// When a freeze bomb's freeze thaws, -1 for none.
    internal float thawAt = -1f;

    /// The SyncVar's hook: a visible player who becomes Frozen gets an ice block; one who leaves it has the
    /// block broken and returned to the pool. The local player's animator hears of the change.
    void OnFrozenStateChanged(FrozenState previous, FrozenState current)
    {
        bool frozen = current == FrozenState.Frozen;
        var m = GetComponent<PlayerMovement>();
        if (frozen && IceBlock == null && m != null && m.IsVisible)
        {
            var go = new GameObject("IceBlock");
            go.transform.SetParent(transform, false);
            go.AddComponent<MeshRenderer>();
            IceBlock = go.AddComponent<FreezeBombIceBlock>();
        }
        else if (!frozen && IceBlock != null)
        {
            IceBlock.PlayBreakVfxLocalOnly();
            IceBlock.InformWillBeReturnedToPool();
            IceBlock = null;
        }
        if (m != null && isLocalPlayer && frozen != (previous == FrozenState.Frozen)) GetComponent<PlayerAnimatorIo>()?.SetIsFrozen(frozen);
    }
    public Hittable NetworkhomingTargetHittable { get; set; }
    /// Each hit that reaches a player or ball, for the example host to show.
    public static readonly List<string> Hits = new();

    public Vector3 ApplyVehicleHitKnockbackReduction(Vector3 knockbackLinearVelocityChange) => knockbackLinearVelocityChange * 0.8f;
    public Vector3 ApplyDefaultKnockbackReduction(Vector3 knockbackLinearVelocityChange) => knockbackLinearVelocityChange * 0.9f;

    public void HitWithSwingProjectile(Vector3 localHitPosition, Vector3 worldHitDirection, float normalizedHitSpeed, Hittable hitter, bool wasHoming, SwingType swingType, PlayerInfo responsiblePlayer)
    {
        var v = ApplyDefaultKnockbackReduction(worldHitDirection.normalized * normalizedHitSpeed * 10f);
        Push(v);
        Hits.Add(name + " hit by projectile " + (hitter == null ? "?" : hitter.name));
    }

    public void HitWithJumpPadLocalOnly(Vector3 jumpVelocity) => Push(jumpVelocity);

    void HitWithGolfSwingInternal(Vector3 localHitPosition, Vector3 localOrigin, Vector3 worldDirection, bool isPutt, float power, float sideSpin, SwingType swingType, PlayerGolfer hitter, Hittable homingTargetHittable, bool calledLocally)
    {
        NetworkhomingTargetHittable = homingTargetHittable;
        float speed = GetSwingHitSpeed(isPutt, swingType, power);
        // A player hit by a swing is knocked out along it; anything else flies as a swung projectile.
        var m = GetComponent<PlayerMovement>();
        if (m != null) m.TryKnockOut(hitter == null ? null : hitter.PlayerInfo, KnockoutType.Swing, false, localOrigin, 0f, ApplyDefaultKnockbackReduction(worldDirection.normalized * speed), ElectromagnetShieldHitBlockType.None, ItemUseId.Invalid, false, true, out _, out _);
        else
        {
            Push(worldDirection.normalized * speed);
            SwingProjectileState = SwingProjectileState.BeingHit;
            swungBy = hitter; swungWith = swingType; struck = false;
        }
        Hits.Add(name + " swung at power " + power.ToString("0.00") + (hitter == null ? "" : " by " + hitter.name));
    }

    void RpcHitWithGolfSwing(NetworkConnectionToClient connection, Vector3 localHitPosition, Vector3 localOrigin, Vector3 worldDirection, bool isPutt, float power, float sideSpin, SwingType swingType, PlayerGolfer hitter, Hittable homingTargetHittable)
        => connection.Inbox.Add((typeof(Hittable), BitConverter.GetBytes(power)));

    /// Takes a swing at this object as the game's swing code does, on the host.
    public void HitWithGolfSwing(Vector3 worldDirection, float power, PlayerGolfer hitter)
        => HitWithGolfSwingInternal(Vector3.zero, Vector3.zero, worldDirection, false, power, 0f, hitter == null ? SwingType.Regular : hitter.GetSwingType(), hitter, null, false);

    void ServerClearHomingTarget(bool dueToTargetInvisibility) => NetworkhomingTargetHittable = null;

    float GetSwingHitSpeed(bool isPutt, SwingType swingType, float power) => (isPutt ? 8f : 40f) * Mathf.Max(0f, power);

    public void HitWithItem(ItemType itemType, ItemUseId itemUseId, Vector3 hitLocalPosition, Vector3 direction, Vector3 localOrigin, float distance, PlayerInventory itemUser, bool isReflected, bool isInSpecialState, bool canHitWithNoUser, double hitTimestamp, ulong itemUseHash)
        => HitWithItemInternal(itemType, itemUseId, hitLocalPosition, direction, localOrigin, distance, itemUser, isReflected, isInSpecialState, canHitWithNoUser, hitTimestamp, true);

    void HitWithItemInternal(ItemType itemType, ItemUseId itemUseId, Vector3 hitLocalPosition, Vector3 direction, Vector3 localOrigin, float distance, PlayerInventory itemUser, bool isReflected, bool isInSpecialState, bool canHitWithNoUser, double hitTimestamp, bool calledLocally)
    {
        // The dueling pistol's knockback falls with distance.
        float strength = itemType == ItemType.DuelingPistol ? Mathf.Lerp(20f, 6f, distance / 50f) : 10f;
        var v = ApplyDefaultKnockbackReduction(direction.normalized * strength);
        var m = GetComponent<PlayerMovement>();
        if (m != null) m.TryKnockOut(itemUser == null ? null : itemUser.PlayerInfo, KnockoutType.Item, false, hitLocalPosition, distance, v, ElectromagnetShieldHitBlockType.None, itemUseId, false, true, out _, out _);
        else Push(v);
        Hits.Add(name + " hit by " + itemType + " with knockback " + v.magnitude.ToString("0.0"));
    }

    PlayerGolfer swungBy;
    SwingType swungWith;
    bool struck;

    /// A freeze bomb's freeze thaws when its time is up. A swung object with a homing target turns its flight
    /// toward that target while it flies; the first player other than its hitter whose body it passes through is struck, once.
    void Update()
    {
        if (thawAt >= 0f && Time.time >= thawAt) { thawAt = -1f; if (FrozenState == FrozenState.Frozen) NetworkfrozenState = FrozenState.None; }
        var rb = GetComponent<Rigidbody>();
        if (SwingProjectileState != SwingProjectileState.BeingHit || rb == null || rb.isKinematic) return;
        if (NetworkhomingTargetHittable != null)
            rb.linearVelocity = Vector3.RotateTowards(rb.linearVelocity, NetworkhomingTargetHittable.transform.position + Vector3.up - transform.position, 6f * Time.deltaTime, 0f);
        if (struck) return;
        var by = swungBy == null ? null : swungBy.PlayerInfo;
        foreach (var p in GameManager.AllPlayers())
        {
            if (p == by || !p.BodyHolds(transform.position)) continue;
            struck = true;
            p.AsHittable.HitWithSwingProjectile(transform.position - p.transform.position, rb.linearVelocity, rb.linearVelocity.magnitude / 40f, this, NetworkhomingTargetHittable != null, swungWith, by);
            return;
        }
    }

    internal void Push(Vector3 v)
    {
        var m = GetComponent<PlayerMovement>();
        if (m != null) { m.AddVelocity(v); return; }
        var rb = GetComponent<Rigidbody>();
        if (rb != null) rb.linearVelocity += v;
    }
}

public class PlayerId
{
    public string PlayerNameNoRichText { get; set; } = "";
}

public class EquipmentSwitcher : MonoBehaviour
{
    public Equipment CurrentEquipment { get; set; }

    /// The hand's equipment for an item type: a plain object with one renderer, none for None.
    internal void Equip(ItemType type)
    {
        if (CurrentEquipment != null && CurrentEquipment.Type == type) return;
        if (CurrentEquipment != null) Destroy(CurrentEquipment.gameObject);
        CurrentEquipment = null;
        if (type == ItemType.None) return;
        var go = new GameObject(type.ToString());
        go.transform.SetParent(transform, false);
        go.AddComponent<MeshRenderer>();
        CurrentEquipment = go.AddComponent<Equipment>();
        CurrentEquipment.Type = type;
    }
}

public class Equipment : MonoBehaviour
{
    public ItemType Type;
}

public class PlayerCosmeticsSwitcher : MonoBehaviour
{
    Transform headRoot;
    SkinnedMeshRenderer headRenderer;
    public void ApplyActiveRenderFeaturesToChildren(Transform parent) { foreach (var r in parent.GetComponentsInChildren<Renderer>(true)) r.receiveShadows = false; }
    internal void Set(Transform root, SkinnedMeshRenderer r) { headRoot = root; headRenderer = r; }
}

public class PlayerCosmetics : MonoBehaviour { public PlayerCosmeticsSwitcher Switcher { get; set; } }

public class PlayerInfo : NetworkBehaviour
{
    public PlayerId PlayerId { get; set; } = new();
    public PlayerMovement Movement => GetComponent<PlayerMovement>();
    public PlayerInventory Inventory => GetComponent<PlayerInventory>();
    public Transform HeadBone { get; set; }
    public Transform BonesParent { get; set; }
    public bool IsElectromagnetShieldActive { get; set; }
    public SphereCollider ElectromagnetShieldCollider { get; set; }
    public bool NetworkedIsAimingItem { get; set; }
    public int NetworkedEquippedItemIndex => Inventory == null ? 0 : Inventory.EquippedItemIndex;
    public Hittable AsHittable => GetComponent<Hittable>();
    public GolfCartSeat ActiveGolfCartSeat { get; set; }
    public PlayerAnimatorIo AnimatorIo => GetComponent<PlayerAnimatorIo>();
    public Rigidbody Rigidbody => GetComponent<Rigidbody>();
    public EquipmentSwitcher RightHandEquipmentSwitcher { get; set; }
    public EquipmentSwitcher LeftHandEquipmentSwitcher { get; set; }
    public bool IsInJumboBurgerGiantForm { get; private set; }
    public PlayerGolfer AsGolfer => GetComponent<PlayerGolfer>();
    public PlayerCosmetics Cosmetics => GetComponent<PlayerCosmetics>();

    public void LocalPlayerActivateJumboBurgerGiantForm(ItemUseId itemUseId)
    {
        IsInJumboBurgerGiantForm = true;
        Movement.NetworkcharacterScale = 2f;
    }

    void UserCode_RpcInformOfBlownAirhorn__PlayerInventory(PlayerInventory airhornBlower)
    {
        // The airhorn knocks out whoever hears it near enough.
        if (airhornBlower == null || airhornBlower.PlayerInfo == this) return;
        if ((airhornBlower.transform.position - transform.position).magnitude < 8f)
            Movement.TryKnockOut(airhornBlower.PlayerInfo, KnockoutType.Item, false, Vector3.zero, 0f, Vector3.up * 3f, ElectromagnetShieldHitBlockType.None, ItemUseId.Invalid, false, true, out _, out _);
    }

    /// The game's Rpc, as a client receives it.
    public void RpcInformOfBlownAirhorn(PlayerInventory airhornBlower) => UserCode_RpcInformOfBlownAirhorn__PlayerInventory(airhornBlower);

    /// Whether a point lies in the player's body: 2 m tall, 0.6 m about its feet.
    internal bool BodyHolds(Vector3 point) { var d = point - transform.position; return d.y >= 0f && d.y <= 2f && new Vector3(d.x, 0f, d.z).magnitude <= 0.6f; }

    public void PlayElectromagnetShieldHitForAllClients(Vector3 worldDirection, bool isExplosion) => VfxManager.PlayPooledVfxLocalOnly(VfxType.ElectromagnetShieldBreak, transform.position, Quaternion.identity, Vector3.one, netId, false, 0f, null);
}
