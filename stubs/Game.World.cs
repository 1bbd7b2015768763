// Stand-in for the golf game build 1.4.1-823: managers, course items (landmine, ball, freeze bomb,
// rocket), effects, the pause menu, the hotkey bar and the EOS lobby wrapper, with the hook table's
// names. Plain work in memory; nothing is drawn or sent over a wire.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Lobby;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared game state and course objects, all worked out in memory. GameManager holds the local
/// player, the remote players and the settings. Mines, balls, freeze bombs and rockets move
/// themselves each Update, with hand-written gravity steps where they fall. They knock out or
/// freeze the players near them, and effects and feed messages go into static lists for the host to
/// read.
/// </summary>
public static class GameManager
{
    public static PlayerInfo LocalPlayerInfo { get; set; }
    public static PlayerInventory LocalPlayerInventory => LocalPlayerInfo == null ? null : LocalPlayerInfo.Inventory;
    public static AudioSettings AudioSettings { get; } = new();
    public static PlayerSpectator LocalPlayerAsSpectator { get; set; }
    public static GolfCartSettings GolfCartSettings { get; } = new();
    public static GolfBallSettings GolfBallSettings { get; } = new();
    public static LayerSettings LayerSettings { get; } = new();
    public static GolfSettings GolfSettings { get; } = new();
    public static ItemSettings ItemSettings { get; } = new();
    public static PlayerMovementSettings PlayerMovementSettings { get; } = new();
    public static List<PlayerInfo> RemotePlayers { get; } = new();
    public static Camera Camera { get; set; }
    public static IEnumerable<PlayerInfo> AllPlayers() { if (LocalPlayerInfo != null) yield return LocalPlayerInfo; foreach (var p in RemotePlayers) if (p != null) yield return p; }
}

public class CourseManager : MonoBehaviour
{
    public static CourseManager Instance { get; private set; }
    public static MatchState MatchState { get; set; }
    public static int CurrentHoleGlobalIndex { get; set; }
    public static int CurrentHoleCourseIndex { get; set; }
    void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal PhysicalItem ServerSpawnItem(ItemType item, int remainingUses, Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, PlayerInventory spawner, ItemUseId itemUseId, bool networkSpawn)
    {
        var go = new GameObject(item.ToString());
        go.transform.SetPositionAndRotation(position, rotation);
        go.AddComponent<Rigidbody>().linearVelocity = velocity;
        go.AddComponent<Entity>();
        go.AddComponent<Hittable>();
        if (item == ItemType.Landmine) { go.AddComponent<Landmine>(); go.AddComponent<MineVfx>(); }
        var pi = go.AddComponent<PhysicalItem>();
        pi.ItemType = item; pi.RemainingUses = remainingUses;
        if (networkSpawn) NetworkServer.Spawn(go);
        return pi;
    }
}

public class PhysicalItem : NetworkBehaviour
{
    public ItemType ItemType { get; set; }
    public int RemainingUses { get; set; }
    public bool IsPickupSuppressed { get; private set; }
    public Entity AsEntity => GetComponent<Entity>();
    public void SetIsPickupSuppressed(bool issuppressed) => IsPickupSuppressed = issuppressed;

    /// The pickup command's body on the server: the item goes into the player's inventory and leaves the course.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UserCode_CmdGiveToPlayer__PlayerInventory__NetworkConnectionToClient(PlayerInventory player, NetworkConnectionToClient sender)
    {
        if (IsPickupSuppressed || player == null) return;
        if (!player.ServerTryAddItem(ItemType, RemainingUses)) return;
        NetworkServer.Destroy(gameObject);
    }

    public void CmdGiveToPlayer(PlayerInventory player) => UserCode_CmdGiveToPlayer__PlayerInventory__NetworkConnectionToClient(player, null);
}

public class Landmine : NetworkBehaviour
{
    public LandmineArmState NetworkarmingState { get; set; }
    public PlayerInventory Owner { get; private set; }
    public bool IsPlanted { get; private set; }
    public bool NetworkisPlanted { get => IsPlanted; set { bool was = IsPlanted; IsPlanted = value; if (was != value) OnIsPlantedChanged(was, value); } }
    public Entity AsEntity => GetComponent<Entity>();
    public static readonly List<string> Explosions = new();
    bool initialized;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerInitialize(LandmineArmType armType, PlayerInventory owner, ItemUseId itemUseId)
    {
        initialized = true;
        Owner = owner;
        NetworkarmingState = LandmineArmState.Arming;
        if (armType == LandmineArmType.Planted) NetworkisPlanted = true;
        GetComponent<MineVfx>()?.Arm(false);
    }

    void ServerCancelArming() => NetworkarmingState = LandmineArmState.Disarmed;

    /// A tossed mine flies under gravity; it touches the first collider on its way and is planted where it comes to rest.
    /// A dropped one (never initialized) moves only while it has a velocity and lies unplanted where it stops.
    /// A planted, armed mine explodes once a player other than its owner is within its detection range.
    void Update()
    {
        if (IsPlanted && NetworkarmingState == LandmineArmState.Armed
            && GameManager.AllPlayers().Any(p => p.Inventory != Owner && (p.transform.position - transform.position).magnitude <= GameManager.ItemSettings.LandmineDetectionRange)) { ServerExplode(); return; }
        var rb = GetComponent<Rigidbody>();
        if (IsPlanted || rb == null || rb.isKinematic || (!initialized && rb.linearVelocity == Vector3.zero)) return;
        var v = rb.linearVelocity + Physics.gravity * Time.deltaTime;
        var next = transform.position + v * Time.deltaTime;
        if (Physics.Linecast(transform.position, next, out var hit))
        {
            transform.position = hit.point;
            rb.linearVelocity = Vector3.zero;
            OnCollisionEnter(new Collision { collider = hit.collider });
            if (initialized) NetworkisPlanted = true; else GetComponent<Hittable>().SwingProjectileState = SwingProjectileState.NotBeingHit;
            return;
        }
        transform.position = next;
        rb.linearVelocity = v;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnCollisionEnter(Collision collision)
    {
        // Explodes only on bodies with a rigidbody; the ground is none.
        if (NetworkarmingState == LandmineArmState.Armed && collision.rigidbody != null) ServerExplode();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnIsPlantedChanged(bool wasPlanted, bool isPlanted) { if (isPlanted && NetworkarmingState == LandmineArmState.Arming) NetworkarmingState = LandmineArmState.Armed; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ServerExplode()
    {
        Explosions.Add(name + " exploded");
        foreach (var p in GameManager.AllPlayers())
        {
            var d = p.transform.position - transform.position;
            if (d.magnitude < GameManager.ItemSettings.LandmineDetectionRange * 2f)
                p.Movement.TryKnockOut(Owner == null ? null : Owner.PlayerInfo, KnockoutType.Item, false, Vector3.zero, d.magnitude, d.normalized * 6f + Vector3.up * 6f, ElectromagnetShieldHitBlockType.None, ItemUseId.Invalid, false, true, out _, out _);
        }
        AsEntity.DestroyEntity();
    }

    public void Explode() => ServerExplode();
}

public class MineVfx : MonoBehaviour
{
    double blinkTimestamp;
    public bool Armed { get; private set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Arm(bool skipArmingEffects) { Armed = true; if (!skipArmingEffects) PlayArmedBlink(false, 1f); }
    [MethodImpl(MethodImplOptions.NoInlining)] void PlayArmedBlink(bool soundOnly, float normalizedSoundPitch) => blinkTimestamp = Time.timeAsDouble;
    void Update() { if (Armed && Time.timeAsDouble - blinkTimestamp > 1.0) PlayArmedBlink(false, 1f); }
}

public class GolfBall : NetworkBehaviour
{
    public Entity AsEntity => GetComponent<Entity>();
    public bool IsHidden { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdatePhysics()
    {
        // The ball's body is kinematic only while the ball is hidden (sunk or respawning).
        var rb = GetComponent<Rigidbody>();
        if (rb == null) return;
        rb.isKinematic = IsHidden;
        if (rb.isKinematic) return;
        float dt = Time.fixedDeltaTime;
        var v = rb.linearVelocity + Physics.gravity * dt;
        var p = transform.position + v * dt;
        if (p.y <= 0f) { p.y = 0f; v = new Vector3(v.x * 0.6f, -v.y * 0.3f, v.z * 0.6f); if (v.sqrMagnitude < 0.01f) v = Vector3.zero; }
        transform.position = p;
        rb.linearVelocity = v;
        if (v.sqrMagnitude < 0.01f) { var h = GetComponent<Hittable>(); if (h != null) h.SwingProjectileState = SwingProjectileState.None; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnFixedBUpdate() => UpdatePhysics();

    void Update() => OnFixedBUpdate();
}

public class FreezeBombIceBlock : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void InformWillBeReturnedToPool() => gameObject.SetActive(false);
    [MethodImpl(MethodImplOptions.NoInlining)] internal void PlayBreakVfxLocalOnly() => VfxManager.PlayPooledVfxLocalOnly(VfxType.IceFrozenEntityBreak, transform.position, Quaternion.identity, Vector3.one, 0, false, 0f, null);
}

/// A thrown freeze bomb falls under gravity; where it lands, every player within its radius is frozen for a few seconds.
public class FreezeBomb : NetworkBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnFixedBUpdate()
    {
        var rb = GetComponent<Rigidbody>();
        if (rb == null) return;
        rb.linearVelocity += Physics.gravity * Time.fixedDeltaTime;
        transform.position += rb.linearVelocity * Time.fixedDeltaTime;
        if (transform.position.y > 0f) return;
        VfxManager.PlayPooledVfxLocalOnly(VfxType.FreezeBombImpact, transform.position, Quaternion.identity, Vector3.one, 0, false, 0f, null);
        foreach (var p in GameManager.AllPlayers())
        {
            if ((p.transform.position - transform.position).magnitude > 4f) continue;
            p.AsHittable.NetworkfrozenState = FrozenState.Frozen;
            p.AsHittable.thawAt = Time.time + 6f;
        }
        NetworkServer.Destroy(gameObject);
    }
    void Update() => OnFixedBUpdate();
}

/// A fired rocket flies straight on and explodes on the first player other than its shooter or the ground
/// that it meets, or at the end of its range, knocking out the players near it.
public class Rocket : NetworkBehaviour
{
    internal PlayerInventory owner;
    float travelled;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnFixedBUpdate()
    {
        var rb = GetComponent<Rigidbody>();
        if (rb == null) return;
        var step = rb.linearVelocity * Time.fixedDeltaTime;
        transform.position += step;
        travelled += step.magnitude;
        bool hit = transform.position.y <= 0f || travelled > 80f;
        foreach (var p in GameManager.AllPlayers()) hit |= (owner == null || p != owner.PlayerInfo) && p.BodyHolds(transform.position);
        if (!hit) return;
        VfxManager.PlayPooledVfxLocalOnly(VfxType.GenericHit, transform.position, Quaternion.identity, Vector3.one, 0, false, 0f, null);
        foreach (var p in GameManager.AllPlayers())
        {
            var d = p.transform.position - transform.position;
            if (d.magnitude <= 3f) p.Movement.TryKnockOut(owner == null ? null : owner.PlayerInfo, KnockoutType.Item, false, Vector3.zero, d.magnitude, d.normalized * 8f + Vector3.up * 6f, ElectromagnetShieldHitBlockType.None, ItemUseId.Invalid, false, true, out _, out _);
        }
        NetworkServer.Destroy(gameObject);
    }
    void Update() => OnFixedBUpdate();
}

public class ThrownUsedItem : MonoBehaviour
{
    public static HashSet<ThrownUsedItem> ActiveInstances = new();
    public Rigidbody Rigidbody => GetComponent<Rigidbody>();
    public ThrownUsedItemType Type { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, int owningTeam)
    {
        transform.SetPositionAndRotation(position, rotation);
        if (Rigidbody != null) { Rigidbody.linearVelocity = velocity; Rigidbody.angularVelocity = angularVelocity; }
        ActiveInstances.Add(this);
    }
    void OnDestroy() => ActiveInstances.Remove(this);
}

public class LockOnTarget : MonoBehaviour
{
    public Entity AsEntity => GetComponent<Entity>();
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsValidForLocalPlayer(bool ignoreKnockoutImmunity)
    {
        var e = AsEntity;
        return e != null && !e.IsDestroyed && (!e.IsPlayer || ignoreKnockoutImmunity || !e.PlayerInfo.Movement.IsKnockedOutOrRecovering);
    }
}

public class PoolableParticleSystem : MonoBehaviour
{
    internal VfxType type;
    public void ReturnToPool() => gameObject.SetActive(false);
    public void Play(bool withChildren = true) { gameObject.SetActive(true); foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.Play(); }
}

public static class VfxManager
{
    public struct GunShotHitVfxData
    {
        public Vector3 point;
        public bool hitElectromagnetShield;
        public Vector3 GetHitPoint() => point;
    }

    /// Each effect played, for the example host to show.
    public static readonly List<(VfxType type, Vector3 at)> Played = new();

    public static PoolableParticleSystem PlayPooledVfxLocalOnly(VfxType vfxType, Vector3 position, Quaternion rotation, Vector3 localScale, uint parentNetId, bool localSpace, float delay, Action<PoolableParticleSystem> additionalVfxCallback)
    {
        Played.Add((vfxType, position));
        VfxPersistentData.TryGetPooledVfx(vfxType, out var ps);
        ps.transform.SetPositionAndRotation(position, rotation);
        additionalVfxCallback?.Invoke(ps);
        return ps;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static void PlayDuelingPistolHitInternal(PlayerInventory shootingPlayer, GunShotHitVfxData hitData) => PlayPooledVfxLocalOnly(VfxType.DuelingPistolImpact, hitData.GetHitPoint(), Quaternion.identity, Vector3.one, 0, false, 0f, null);
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void PlayDuelingPistolMissInternal(PlayerInventory shootingPlayer, Vector3 direction) => PlayPooledVfxLocalOnly(VfxType.DuelingPistolImpact, shootingPlayer.transform.position + direction * 20f, Quaternion.identity, Vector3.one, 0, false, 0f, null);
    internal static void PlayDuelingPistolHit(PlayerInventory p, GunShotHitVfxData d) => PlayDuelingPistolHitInternal(p, d);
    internal static void PlayDuelingPistolMiss(PlayerInventory p, Vector3 dir) => PlayDuelingPistolMissInternal(p, dir);
}

public static class VfxPersistentData
{
    /// Lends a pooled effect object of the type: a particle system under a PoolableParticleSystem.
    public static bool TryGetPooledVfx(VfxType vfxType, out PoolableParticleSystem particleSystem)
    {
        var go = new GameObject("Vfx " + vfxType);
        go.AddComponent<ParticleSystem>();
        particleSystem = go.AddComponent<PoolableParticleSystem>();
        particleSystem.type = vfxType;
        return true;
    }
}

public static class CameraModuleController { public static CameraModuleType CurrentModuleType { get; set; } }
public class PlayerSpectator : MonoBehaviour { public PlayerInfo TargetPlayer { get; set; } }
public class SwingTrajectoryPreview : MonoBehaviour { }
public class GolfHole : MonoBehaviour { }
public static class GolfHoleManager { public static GolfHole MainHole { get; set; } }

public static class InfoFeed
{
    public static readonly List<string> Messages = new();
    static string N(PlayerInfo p) => p == null ? "?" : p.PlayerId.PlayerNameNoRichText;
    [MethodImpl(MethodImplOptions.NoInlining)] public static void ShowKnockoutMessage(PlayerInfo responsiblePlayer, PlayerInfo knockedOutPlayer, KnockoutType knockoutType) => Messages.Add(N(responsiblePlayer) + " knocked out " + N(knockedOutPlayer));
    [MethodImpl(MethodImplOptions.NoInlining)] public static void ShowDominationMessage(PlayerInfo dominatingPlayer, PlayerInfo dominatedPlayer) => Messages.Add(N(dominatingPlayer) + " dominates " + N(dominatedPlayer));
    [MethodImpl(MethodImplOptions.NoInlining)] public static void ShowRevengeMessage(PlayerInfo previouslyDominatedPlayer, PlayerInfo previouslyDominatingPlayer) => Messages.Add(N(previouslyDominatedPlayer) + " got revenge on " + N(previouslyDominatingPlayer));
    [MethodImpl(MethodImplOptions.NoInlining)] public static void ShowEliminationMessage(PlayerInfo responsiblePlayer, PlayerInfo eliminatedPlayer, EliminationReason eliminationReason) => Messages.Add(N(responsiblePlayer) + " eliminated " + N(eliminatedPlayer));
}

public static class ReticleManager
{
    public static ReticleType Current { get; private set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static void SetReticle(ReticleType reticle) => Current = reticle;
}

public class UiTooltip : MonoBehaviour
{
    public readonly Dictionary<RectTransform, string> Tips = new();
    public void RegisterTooltip(RectTransform rectTransform, string message, string secondaryMessage) => Tips[rectTransform] = message;
}

/// The pause menu's odds panel: one tile per vanilla item under the template's parent.
public class PauseMenu : MonoBehaviour
{
    public GameObject itemProbabilityTemplate;
    public UiTooltip itemProbabilityTooltip;
    internal void Set(GameObject template, UiTooltip tooltip) { itemProbabilityTemplate = template; itemProbabilityTooltip = tooltip; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateItemProbabilites() { if (itemProbabilityTemplate != null) itemProbabilityTemplate.SetActive(true); }
}

/// <summary>
/// The body is empty in this stub. Unity Localization's LocalizeStringEvent updates its string when
/// the locale or the string reference changes.
/// </summary>
public class LocalizeStringEvent : Behaviour { }

public class HotkeyUi : MonoBehaviour
{
    Image icon;
    LocalizeStringEvent nameLocalizeStringEvent;
    static readonly Dictionary<ItemType, Sprite> sprites = new();
    internal void Set(Image i, LocalizeStringEvent n) { icon = i; nameLocalizeStringEvent = n; }

    /// The slot's own look: a plain sprite and the name of its item type, none for an empty slot.
    /// A name element that is switched off keeps its text, as the localized string then does.
    internal void Show(ItemType type)
    {
        if (type != ItemType.None && !sprites.ContainsKey(type)) sprites[type] = Sprite.Create(new Texture2D(2, 2) { name = type.ToString() }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
        icon.sprite = type == ItemType.None ? null : sprites[type];
        if (nameLocalizeStringEvent.enabled) nameLocalizeStringEvent.GetComponent<TMPro.TextMeshProUGUI>().text = type == ItemType.None ? "" : type.ToString();
    }
}

public class Hotkeys : MonoBehaviour
{
    HotkeyUi[] hotkeyUis = new HotkeyUi[0];
    int selectedIndex;
    HotkeyMode currentMode;
    internal void Set(HotkeyUi[] uis) => hotkeyUis = uis;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetInventoryHotkeyData(HotkeyUi hotkey, PlayerInventory inventory, int inventorySlotIndex) => hotkey.Show(inventory.slots[inventorySlotIndex].itemType);

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool SelectInternal(int index, bool uiOnly, bool forced, bool animate)
    {
        if (index < 0 || index >= hotkeyUis.Length) return false;
        selectedIndex = index;
        return true;
    }

    public bool Select(int index) => SelectInternal(index, false, false, false);

    /// The bar's per-frame refresh: row i + 1 shows inventory slot i.
    public void Refresh(PlayerInventory inv)
    {
        for (int i = 0; i + 1 < hotkeyUis.Length && i < inv.slots.Count; i++) SetInventoryHotkeyData(hotkeyUis[i + 1], inv, i);
    }
}

public class BNetworkManager : MonoBehaviour
{
    public static BNetworkManager singleton { get; private set; }
    public static LobbyMode LobbyMode { get; set; }
    public readonly Dictionary<int, ProductUserId> PlayerIds = new();
    void Awake() => singleton = this;
    public bool ServerTryGetEosPlayerProductUserId(NetworkConnectionToClient connection, out ProductUserId id)
    {
        id = null;
        return connection != null && PlayerIds.TryGetValue(connection.connectionId, out id) && id != null;
    }
}

public class BEosAttribute
{
    public string Key { get; }
    public string StringValue { get; }
    public LobbyAttributeVisibility Visibility { get; }
    public BEosAttribute(string key, string value, LobbyAttributeVisibility visibility) { Key = key; StringValue = value; Visibility = visibility; }
}

public class BEosLobbyMember
{
    public ProductUserId UserId { get; set; }
    public Dictionary<string, BEosAttribute> Attributes { get; } = new();
}

/// A lobby in memory: the owner, the members and their attributes; the local user writes its own.
public class BEosLobby
{
    public ProductUserId OwnerId { get; set; }
    public string Id { get; set; }
    public Dictionary<ProductUserId, BEosLobbyMember> Members { get; } = new();
    public ProductUserId LocalUserId { get; set; }
    public LobbyPermissionLevel Permission { get; set; } = LobbyPermissionLevel.Inviteonly;
    public bool IsValid() => !string.IsNullOrEmpty(Id) && OwnerId != null;
    public void SetOwnMemberAttribute(BEosAttribute attribute)
    {
        if (LocalUserId == null || !Members.TryGetValue(LocalUserId, out var m)) return;
        m.Attributes[attribute.Key] = attribute;
    }
    public BEosLobbyMember Join(ProductUserId user) { if (!Members.TryGetValue(user, out var m)) Members[user] = m = new BEosLobbyMember { UserId = user }; return m; }
}

public static class BEosLobbyManager { public static BEosLobby CurrentLobby; }
