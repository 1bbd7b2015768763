// Stand-in for the golf game build 1.4.1-823: the inventory, the item box roll and the item use
// paths (jumbo burger, coffee, landmine, dueling pistol, golf cart), with the hook table's names.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

public class ItemSpawnerSettings : ScriptableObject
{
    static readonly System.Random rng = new();
    static readonly ItemType[] pool = { ItemType.COFFEE, ItemType.DuelingPistol, ItemType.GolfCart, ItemType.Landmine, ItemType.JumboBurger, ItemType.Airhorn, ItemType.RocketLauncher, ItemType.FreezeBomb };
    /// <summary>
    /// The player argument is ignored in this stub: each of the eight pooled items comes up with
    /// odds of 1 in 8, drawn from one System.Random shared by every spawner settings object.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemType GetRandomItemFor(PlayerInfo player) => pool[rng.Next(pool.Length)];
}

/// An item box: when a player drives through it, the spawner rolls an item and adds it to the inventory.
public class ItemSpawner : MonoBehaviour
{
    public ItemSpawnerSettings settings = ScriptableObject.CreateInstance<ItemSpawnerSettings>();
    public bool ServerGiveItem(PlayerInfo player)
    {
        if (!NetworkServer.active || player == null) return false;
        var item = settings.GetRandomItemFor(player);
        VfxManager.PlayPooledVfxLocalOnly(VfxType.ItemBoxAcquire, transform.position, Quaternion.identity, Vector3.one, 0, false, 0f, null);
        return player.Inventory.ServerTryAddItem(item, item == ItemType.DuelingPistol ? 2 : 1);
    }
}

public class PlayerInventory : NetworkBehaviour
{
    public readonly SyncList<InventorySlot> slots = new() { default, default, default };
    readonly HashSet<ulong> validUses = new();
    static readonly System.Random seeds = new();
    ItemUseType currentItemUse;
    public int EquippedItemIndex { get; set; }
    public PlayerInfo PlayerInfo => GetComponent<PlayerInfo>();
    public bool IsAimingItem { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ServerTryAddItem(ItemType itemToAdd, int remainingUses)
    {
        if (!HasSpaceForItem(out int i)) return false;
        var slot = new InventorySlot { itemType = itemToAdd, remainingUses = remainingUses, validationSeed = seeds.Next(1, int.MaxValue) };
        slots[i] = slot;
        ServerAddValidItemUsesForSlot(slot);
        return true;
    }

    public bool HasSpaceForItem(out int firstClearIndex)
    {
        firstClearIndex = slots.FindIndex(s => s.itemType == ItemType.None);
        return firstClearIndex >= 0;
    }

    void ServerAddValidItemUsesForSlot(InventorySlot slot) { for (int u = 1; u <= slot.remainingUses; u++) validUses.Add(slot.GetUsageValidationHash(u)); }
    void ServerRemoveValidItemUsesForSlot(InventorySlot slot) { for (int u = 1; u <= slot.remainingUses; u++) validUses.Remove(slot.GetUsageValidationHash(u)); }
    /// The equipped slot's item goes into its hand, the dueling pistol the left and the rest the right.
    void Update()
    {
        var type = GetEffectiveSlot(EquippedItemIndex).itemType;
        PlayerInfo.LeftHandEquipmentSwitcher.Equip(type == ItemType.DuelingPistol ? type : ItemType.None);
        PlayerInfo.RightHandEquipmentSwitcher.Equip(type == ItemType.DuelingPistol ? ItemType.None : type);
    }

    InventorySlot GetEffectiveSlot(int index) => index >= 0 && index < slots.Count ? slots[index] : default;

    /// Mirror's command body: the equipped item drops in front of the player.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UserCode_CmdDropItemAt__Int32__Vector3__Vector3__ItemUseId(int index, Vector3 playerVelocity, Vector3 playerLocalAngularVelocity, ItemUseId itemUseId)
    {
        if (index < 0 || index >= slots.Count) return;
        var slot = slots[index];
        if (slot.itemType == ItemType.None) return;
        slots[index] = default;
        ServerRemoveValidItemUsesForSlot(slot);
        CourseManager.Instance.ServerSpawnItem(slot.itemType, slot.remainingUses, transform.position + transform.forward, transform.rotation, playerVelocity, playerLocalAngularVelocity, this, itemUseId, true);
    }

    /// <summary>
    /// In this stub the command body runs at once on the calling object, with zero velocities and
    /// an invalid use id, instead of being sent to the server as a Mirror command is.
    /// </summary>
    public void CmdDropItemAt(int index) => UserCode_CmdDropItemAt__Int32__Vector3__Vector3__ItemUseId(index, Vector3.zero, Vector3.zero, ItemUseId.Invalid);

    /// The item key: the equipped item runs its use path.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryUseItem(bool isAirhornReaction, bool shouldEatInput)
    {
        var slot = GetEffectiveSlot(EquippedItemIndex);
        switch (slot.itemType)
        {
            case ItemType.JumboBurger:
            case ItemType.COFFEE:
            case ItemType.Airhorn:
            case ItemType.RocketLauncher:
            case ItemType.FreezeBomb:
                var hash = GetEquippedItemUseHash();
                GetComponent<PlayerAudio>()?.PlayItemUseLocalOnly(slot.itemType);
                UseAtOnce(slot.itemType);
                DecrementUseFromSlotAt(EquippedItemIndex);
                CmdValidateAndConsumeItemUse(hash);
                RemoveIfOutOfUses(EquippedItemIndex, true);
                return true;
            case ItemType.Landmine:
                StartCoroutine(IsAimingItem ? TossLandmineRoutine() : PlantLandmineRoutine());
                return true;
            case ItemType.GolfCart:
                StartCoroutine(PlaceGolfCartRoutine());
                return true;
            case ItemType.DuelingPistol:
                StartCoroutine(ShootDuelingPistolRoutine());
                return true;
            default:
                return false;
        }
    }

    /// What an item that is used at once does, before its use is consumed.
    void UseAtOnce(ItemType type)
    {
        switch (type)
        {
            case ItemType.JumboBurger: PlayerInfo.LocalPlayerActivateJumboBurgerGiantForm(ItemUseId.Invalid); return;
            case ItemType.COFFEE: PlayerInfo.Movement.InformDrankCoffee(); return;
            case ItemType.Airhorn:
                // The blast reaches every other player, each of whom decides whether it was near enough.
                foreach (var p in GameManager.AllPlayers()) if (p != PlayerInfo) p.RpcInformOfBlownAirhorn(this);
                return;
        }
        // A rocket flies along the facing; a freeze bomb is thrown forward and up.
        bool rocket = type == ItemType.RocketLauncher;
        var go = new GameObject(rocket ? "Rocket" : "FreezeBomb");
        go.transform.SetPositionAndRotation(transform.position + Vector3.up + transform.forward, transform.rotation);
        go.AddComponent<Rigidbody>().linearVelocity = rocket ? transform.forward * 15f : transform.forward * 8f + Vector3.up * 5f;
        if (rocket) go.AddComponent<Rocket>().owner = this; else go.AddComponent<FreezeBomb>();
        NetworkServer.Spawn(go);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool ServerValidateAndConsumeItemUse(ulong itemUseHash) => validUses.Remove(itemUseHash);

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UserCode_CmdSpawnLandmine__Vector3__Quaternion__Vector3__Vector3__LandmineArmType__ItemUseId__UInt64__NetworkConnectionToClient(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, LandmineArmType armType, ItemUseId itemUseId, ulong itemUseHash, NetworkConnectionToClient sender)
    {
        if (!ServerValidateAndConsumeItemUse(itemUseHash)) return;
        var item = CourseManager.Instance.ServerSpawnItem(ItemType.Landmine, 1, position, rotation, velocity, angularVelocity, this, itemUseId, true);
        item.GetComponent<Landmine>().ServerInitialize(armType, this, itemUseId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    IEnumerator PlaceGolfCartRoutine()
    {
        SetCurrentItemUse(ItemUseType.KeepUsing);
        yield return new WaitForSeconds(0.5f);
        var hash = GetEquippedItemUseHash();
        DecrementUseFromSlotAt(EquippedItemIndex);
        CmdValidateAndConsumeItemUse(hash);
        CourseManager.Instance.ServerSpawnItem(ItemType.GolfCart, 1, transform.position + transform.forward * 2f, transform.rotation, Vector3.zero, Vector3.zero, this, ItemUseId.Invalid, true);
        SetCurrentItemUse(ItemUseType.None);
        RemoveIfOutOfUses(EquippedItemIndex, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    IEnumerator PlantLandmineRoutine() => Landmine(LandmineArmType.Planted, transform.position, Vector3.zero);

    [MethodImpl(MethodImplOptions.NoInlining)]
    IEnumerator TossLandmineRoutine()
    {
        var s = GameManager.ItemSettings;
        var dir = transform.rotation * s.LandmineTossingDirectionLocalRotation * Vector3.forward;
        return Landmine(LandmineArmType.Tossed, transform.position + Vector3.up, dir * s.LandmineTossingSpeed);
    }

    IEnumerator Landmine(LandmineArmType arm, Vector3 at, Vector3 velocity)
    {
        SetCurrentItemUse(ItemUseType.KeepUsing);
        var hash = GetEquippedItemUseHash();
        DecrementUseFromSlotAt(EquippedItemIndex);
        // Here the command body is called directly, so the landmine spawns in the same frame with
        // no Mirror message, and this object's own connectionToClient is passed as the sender.
        UserCode_CmdSpawnLandmine__Vector3__Quaternion__Vector3__Vector3__LandmineArmType__ItemUseId__UInt64__NetworkConnectionToClient(at, transform.rotation, velocity, Vector3.zero, arm, ItemUseId.Invalid, hash, connectionToClient);
        SetCurrentItemUse(ItemUseType.None);
        RemoveIfOutOfUses(EquippedItemIndex, true);
        yield break;
    }

    IEnumerator ShootDuelingPistolRoutine()
    {
        Shoot();
        yield break;
    }

    /// The dueling pistol: a shot along the player's facing hits the first player in line.
    void Shoot()
    {
        var hash = GetEquippedItemUseHash();
        GetComponent<PlayerAudio>()?.PlayPistolShotInternal();
        ReticleManager.SetReticle(ReticleType.DuelingPistol);
        var from = GetDuelingPistolBarrelEndPosition();
        var dir = transform.forward;
        PlayerInfo best = null; float bestD = 50f;
        foreach (var p in GameManager.AllPlayers())
        {
            if (p == PlayerInfo) continue;
            var to = p.transform.position + Vector3.up - from;
            float along = Vector3.Dot(to, dir);
            if (along <= 0 || along > bestD || (to - dir * along).magnitude > 0.8f) continue;
            best = p; bestD = along;
        }
        if (best != null)
        {
            best.AsHittable.HitWithItem(ItemType.DuelingPistol, ItemUseId.Invalid, Vector3.zero, dir, from, bestD, this, false, false, false, Time.timeAsDouble, hash);
            VfxManager.PlayDuelingPistolHit(this, new VfxManager.GunShotHitVfxData { point = best.transform.position + Vector3.up });
        }
        else VfxManager.PlayDuelingPistolMiss(this, dir);
        ThrowUsedItemInternal(ThrownUsedItemType.DuelingPistol, false, default, false);
        DecrementUseFromSlotAt(EquippedItemIndex);
        CmdValidateAndConsumeItemUse(hash);
        RemoveIfOutOfUses(EquippedItemIndex, true);
    }

    void SetCurrentItemUse(ItemUseType itemUse) => currentItemUse = itemUse;
    ulong GetEquippedItemUseHash() { var s = GetEffectiveSlot(EquippedItemIndex); return s.GetUsageValidationHash(s.remainingUses); }
    void DecrementUseFromSlotAt(int index) { var s = slots[index]; if (s.remainingUses > 0) s.remainingUses--; slots[index] = s; }
    /// <summary>
    /// A plain call in this stub: the hash is removed from validUses on this same object and the
    /// result is dropped, whereas a Mirror command would run the check on the server.
    /// </summary>
    void CmdValidateAndConsumeItemUse(ulong itemUseHash) => ServerValidateAndConsumeItemUse(itemUseHash);
    void RemoveIfOutOfUses(int index, bool dueToFinishedItemUse) { if (index >= 0 && index < slots.Count && slots[index].remainingUses <= 0) slots[index] = default; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ThrowUsedItemInternal(ThrownUsedItemType thrownItemType, bool forcePlayerPosition, Vector3 forcedPlayerPosition, bool altThrow)
    {
        var go = new GameObject("ThrownUsedItem");
        go.AddComponent<Rigidbody>();
        var t = go.AddComponent<ThrownUsedItem>();
        t.Type = thrownItemType;
        t.Initialize(forcePlayerPosition ? forcedPlayerPosition : transform.position + Vector3.up, transform.rotation, transform.forward * 3f + Vector3.up * 2f, Vector3.zero, 0);
    }

    public Vector3 GetDuelingPistolBarrelEndPosition() => transform.position + Vector3.up * 1.2f + transform.forward * 0.5f;
}
