/*
 * Harmony hooks that make the game's dueling pistol act as a silenced pistol when the holder has
 * ModItem.SilencedPistol and Rt.GateOn is set. A local use attempt zeroes the inaccuracy angle and
 * sets firing until the use finalizer restores the angle. While firing, hit distances get Offset
 * added as a marker. The internal hit prefix strips the marker, flags the hit for the knockback
 * postfix and, on the server, records the shooter and victim. Those records hide knockout,
 * domination, revenge and elimination messages for that pair. Other hooks swap the shot sound, hit
 * and miss effects and reticle, and reskin a pistol thrown soon after a shot.
 */
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;

namespace SBGItems;

internal static class Pistol
{
    /// <summary>
    /// Marker added to hit distance and removed further down the hit path; for example 12 becomes
    /// 100012 and then returns to 12.
    /// </summary>
    private const float Offset = 100_000f;

    private const float RecentSeconds = 5f;

    /// <summary>
    /// Both the age at which recorded hits are pruned and the elimination-message window.
    /// </summary>
    private const float FallSeconds = 20f;

    /// <summary>
    /// Raised only by Pre_TryUseItem and cleared by Fin_TryUseItem; it also blocks re-entry, so
    /// savedAngle is never overwritten with the zeroed value.
    /// </summary>
    private static bool firing;

    private static float savedAngle;

    /// <summary>
    /// Built once on first use from the property's setter through AccessTools, then reused for both
    /// zeroing and restoring.
    /// </summary>
    private static System.Action<ItemSettings, float> setAngle;

    /// <summary>
    /// Per-thread flag that is true while a marked pistol hit is being processed; each hit call
    /// restores the previous value through __state, so nested calls unwind correctly.
    /// </summary>
    [System.ThreadStatic]
    private static bool silencedHit;

    private static void Pre_TryUseItem(PlayerInventory __instance)
    {
        if (Rt.Dead || firing)
        {
            return;
        }

        try
        {
            if (!Rt.GateOn || __instance == null || !__instance.isLocalPlayer)
            {
                return;
            }

            PlayerInfo info = __instance.PlayerInfo;
            if (info == null || Looks.Held(info) != ModItem.SilencedPistol)
            {
                return;
            }

            ItemSettings settings = GameManager.ItemSettings;
            if (settings == null)
            {
                return;
            }

            // Building the delegate before any state changes means a failure here leaves firing
            // false, so the finalizer restores nothing.
            if (setAngle == null)
            {
                setAngle = (System.Action<ItemSettings, float>)System.Delegate.CreateDelegate(
                    typeof(System.Action<ItemSettings, float>),
                    AccessTools.PropertySetter(typeof(ItemSettings), "DuelingPistolMaxInaccuracyAngle"));
            }

            // The real angle is saved before it is zeroed, and firing is set last so the finalizer
            // only restores after both steps succeeded.
            savedAngle = settings.DuelingPistolMaxInaccuracyAngle;
            setAngle(settings, 0f);
            firing = true;
        }
        catch (System.Exception e)
        {
            Safe.Fail("Pistol.Pre_TryUseItem", e);
        }
    }

    /// <summary>
    /// Clears firing before restoring, so an exception while restoring cannot leave the flag stuck
    /// on.
    /// </summary>
    private static void Fin_TryUseItem()
    {
        if (!firing)
        {
            return;
        }

        firing = false;
        try
        {
            ItemSettings settings = GameManager.ItemSettings;
            if (settings != null)
            {
                setAngle(settings, savedAngle);
            }
        }
        catch (System.Exception e)
        {
            Safe.Fail("Pistol.Fin_TryUseItem", e);
        }
    }

    private static void Pre_HitWithItem(ItemType itemType, ref float distance, bool isReflected)
    {
        if (Rt.Dead || !firing)
        {
            return;
        }

        try
        {
            // Reflected shots and distances already at or above Offset are left alone, so the
            // marker is never added twice.
            if (itemType == ItemType.DuelingPistol && !isReflected && distance < Offset)
            {
                distance += Offset;
            }
        }
        catch (System.Exception e)
        {
            Safe.Fail("Pistol.Pre_HitWithItem", e);
        }
    }

    /// <summary>
    /// The marker is removed before the Rt.Dead check, so any marked distance that arrives here
    /// goes back to its real value.
    /// </summary>
    private static void Pre_HitWithItemInternal(Hittable __instance, ItemType itemType, ref float distance,
        PlayerInventory itemUser, out bool __state)
    {
        __state = silencedHit;
        if (itemType != ItemType.DuelingPistol || distance < Offset)
        {
            return;
        }

        distance -= Offset;
        silencedHit = true;
        if (Rt.Dead)
        {
            return;
        }

        try
        {
            // Only the server records hits, and only hits on player entities from a shooter with
            // PlayerInfo.
            if (!NetworkServer.active || __instance == null || itemUser == null || itemUser.PlayerInfo == null
                || !__instance.AsEntity.IsPlayer)
            {
                return;
            }

            float now = Time.time;
            // Hits older than FallSeconds are pruned on each new record, so the list only holds
            // hits from the last 20 seconds.
            recent.RemoveAll(h => now - h.At > FallSeconds);
            recent.Add(new Hit { Victim = __instance.AsEntity.PlayerInfo.netId, Shooter = itemUser.PlayerInfo.netId, At = now });
        }
        catch (System.Exception e)
        {
            Safe.Fail("Pistol.Pre_HitWithItemInternal", e);
        }
    }

    private static void Fin_HitWithItemInternal(bool __state)
    {
        silencedHit = __state;
    }

    private static void Post_ApplyDefaultKnockbackReduction(ref Vector3 __result)
    {
        if (Rt.Dead || !silencedHit)
        {
            return;
        }

        try
        {
            // Scales knockback by the configured factor clamped to 0..1; for example 0.3 keeps 30
            // percent, 1.5 clamps to full knockback, and with the gate off the factor is 1.
            __result *= Rt.GateOn ? Mathf.Clamp01(Rt.N(Num.PistolKnockback)) : 1f;
        }
        catch (System.Exception e)
        {
            Safe.Fail("Pistol.Post_ApplyDefaultKnockbackReduction", e);
        }
    }

    /// <summary>
    /// Linear scan for any recorded hit on this exact shooter-and-victim pair within window
    /// seconds; a hit at 10 with window 5 matches at 14 but not at 16.
    /// </summary>
    private static bool Silenced(PlayerInfo shooter, PlayerInfo victim, float window)
    {
        if (shooter == null || victim == null)
        {
            return false;
        }

        float now = Time.time;
        foreach (Hit h in recent)
        {
            if (h.Shooter == shooter.netId && h.Victim == victim.netId && now - h.At <= window)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returning false skips the game's message; the four message hooks share Keep.
    /// </summary>
    private static bool Pre_ShowKnockoutMessage(PlayerInfo responsiblePlayer, PlayerInfo knockedOutPlayer)
    {
        return Keep(responsiblePlayer, knockedOutPlayer, "Pistol.Pre_ShowKnockoutMessage");
    }

    private static bool Pre_ShowDominationMessage(PlayerInfo dominatingPlayer, PlayerInfo dominatedPlayer)
    {
        return Keep(dominatingPlayer, dominatedPlayer, "Pistol.Pre_ShowDominationMessage");
    }

    private static bool Pre_ShowRevengeMessage(PlayerInfo previouslyDominatedPlayer, PlayerInfo previouslyDominatingPlayer)
    {
        return Keep(previouslyDominatedPlayer, previouslyDominatingPlayer, "Pistol.Pre_ShowRevengeMessage");
    }

    private static bool Pre_ShowEliminationMessage(PlayerInfo responsiblePlayer, PlayerInfo eliminatedPlayer)
    {
        // Eliminations use the 20-second window instead of the 5-second default.
        return Keep(responsiblePlayer, eliminatedPlayer, "Pistol.Pre_ShowEliminationMessage", FallSeconds);
    }

    /// <summary>
    /// Returns true to let the original message run; on failure it falls back to showing the
    /// message.
    /// </summary>
    private static bool Keep(PlayerInfo shooter, PlayerInfo victim, string where, float window = RecentSeconds)
    {
        if (Rt.Dead)
        {
            return true;
        }

        try
        {
            return !Silenced(shooter, victim, window);
        }
        catch (System.Exception e)
        {
            Safe.Fail(where, e);
            return true;
        }
    }

    private static void Pre_SetReticle(ref ReticleType reticle)
    {
        if (Rt.Dead || Safe.Off("Pistol.Pre_SetReticle"))
        {
            return;
        }

        try
        {
            if (reticle != ReticleType.DuelingPistol || !Rt.GateOn)
            {
                return;
            }

            PlayerInfo me = GameManager.LocalPlayerInfo;
            if (me != null && Looks.Held(me) == ModItem.SilencedPistol)
            {
                // Only the local player's reticle is swapped, and only when the game asked for the
                // dueling pistol reticle.
                reticle = ReticleType.Firearm;
            }
        }
        catch (System.Exception e)
        {
            Safe.FailSoft("Pistol.Pre_SetReticle", e);
        }
    }

    /// <summary>
    /// Time of each player's last silenced shot, keyed by netId; read when that player throws the
    /// pistol.
    /// </summary>
    private static readonly Dictionary<uint, float> lastShot = new();

    /// <summary>
    /// For each reskinned thrown item, the added copy and the renderers it hid, kept so the change
    /// can be undone.
    /// </summary>
    private static readonly Dictionary<ThrownUsedItem, (GameObject prefab, List<Renderer> hidden)> skins = new();

    private struct Hit
    {
        public uint Victim;

        public uint Shooter;

        public float At;
    }

    private static readonly List<Hit> recent = new();

    private static bool Pre_PlayPistolShotInternal(PlayerInfo ___playerInfo)
    {
        if (Rt.Dead)
        {
            return true;
        }

        try
        {
            // Returning true plays the game's own shot whenever the player is not holding the
            // silenced pistol.
            if (!Rt.GateOn || ___playerInfo == null || ___playerInfo.Inventory == null
                || Looks.Held(___playerInfo) != ModItem.SilencedPistol)
            {
                return true;
            }

            // The time is recorded before the sound so the throw check can see it; recoil runs
            // only for the local shooter.
            lastShot[___playerInfo.netId] = Time.time;
            Sfx.Play("pistol", ___playerInfo.Inventory.GetDuelingPistolBarrelEndPosition(), 1f);
            if (___playerInfo.isLocalPlayer)
            {
                Recoil(___playerInfo);
            }

            return false;
        }
        catch (System.Exception e)
        {
            Safe.Fail("Pistol.Pre_PlayPistolShotInternal", e);
            return true;
        }
    }

    private static void Recoil(PlayerInfo shooter)
    {
        try
        {
            Transform model = Looks.ModelOf(shooter);
            if (model != null)
            {
                Juice.Tilt(model, Vector3.right, 20f, 0.04f, 0.26f);
            }

            Juice.Kick(new Vector3(0f, 0f, -0.05f), new Vector3(-1.2f, 0f, 0f), 0.03f, 0.17f);
        }
        catch (System.Exception e)
        {
            Safe.FailSoft("Pistol.Recoil", e);
        }
    }

    /// <summary>
    /// Checks what the shooter holds at the moment the effect plays.
    /// </summary>
    private static bool Silent(PlayerInventory shooter)
    {
        return Rt.GateOn && shooter != null && shooter.PlayerInfo != null
            && Looks.Held(shooter.PlayerInfo) == ModItem.SilencedPistol;
    }

    private static bool Pre_PlayDuelingPistolHitInternal(PlayerInventory shootingPlayer, VfxManager.GunShotHitVfxData hitData)
    {
        if (Rt.Dead || Safe.Off("Pistol.Pre_PlayDuelingPistolHitInternal"))
        {
            return true;
        }

        try
        {
            if (!Silent(shootingPlayer))
            {
                return true;
            }

            // Plays a pooled generic hit effect facing up at the hit point, skipped for
            // electromagnetic shield hits; the original effect is suppressed either way.
            if (!hitData.hitElectromagnetShield
                && VfxPersistentData.TryGetPooledVfx(VfxType.GenericHit, out PoolableParticleSystem hit) && hit != null)
            {
                hit.transform.SetPositionAndRotation(hitData.GetHitPoint(), Quaternion.LookRotation(Vector3.up));
                hit.Play(true);
            }

            return false;
        }
        catch (System.Exception e)
        {
            Safe.FailSoft("Pistol.Pre_PlayDuelingPistolHitInternal", e);
            return true;
        }
    }

    private static bool Pre_PlayDuelingPistolMissInternal(PlayerInventory shootingPlayer)
    {
        if (Rt.Dead || Safe.Off("Pistol.Pre_PlayDuelingPistolMissInternal"))
        {
            return true;
        }

        try
        {
            // Silenced misses suppress the original miss effect and play nothing in its place.
            return !Silent(shootingPlayer);
        }
        catch (System.Exception e)
        {
            Safe.FailSoft("Pistol.Pre_PlayDuelingPistolMissInternal", e);
            return true;
        }
    }

    /// <summary>
    /// Set by the throw prefix, read by Post_Initialize during that throw and cleared by the throw
    /// finalizer.
    /// </summary>
    private static bool skinNext;

    private static void Pre_ThrowUsedItemInternal(PlayerInventory __instance, ThrownUsedItemType thrownItemType)
    {
        skinNext = false;
        if (Rt.Dead)
        {
            return;
        }

        try
        {
            // Reskin only if this player fired within 3 seconds; a shot at 10.0 qualifies for a
            // throw at 12.5 but not at 13.0.
            skinNext = thrownItemType == ThrownUsedItemType.DuelingPistol && Rt.GateOn && __instance != null
                && lastShot.TryGetValue(__instance.netId, out float at) && Time.time - at < 3f;
        }
        catch (System.Exception e)
        {
            Safe.Fail("Pistol.Pre_ThrowUsedItemInternal", e);
        }
    }

    private static void Fin_ThrowUsedItemInternal()
    {
        skinNext = false;
    }

    private static void Post_Initialize(ThrownUsedItem __instance)
    {
        if (Rt.Dead)
        {
            return;
        }

        try
        {
            if (__instance == null)
            {
                return;
            }

            // A skin already recorded for this instance is undone first: its renderers are
            // re-enabled, its copy destroyed and its entry removed.
            if (skins.TryGetValue(__instance, out var gone))
            {
                foreach (Renderer r in gone.hidden)
                {
                    if (r != null)
                    {
                        r.enabled = true;
                    }
                }

                if (gone.prefab != null)
                {
                    Object.Destroy(gone.prefab);
                }

                skins.Remove(__instance);
            }

            if (skinNext && __instance.Type == ThrownUsedItemType.DuelingPistol)
            {
                Skin(__instance);
            }
        }
        catch (System.Exception e)
        {
            Safe.Fail("Pistol.Post_Initialize", e);
        }
    }

    /// <summary>
    /// Measures the enabled meshes in the root's local space, hides them, and builds a scaled
    /// silenced-pistol model in their place.
    /// </summary>
    private static void Skin(ThrownUsedItem item)
    {
        Transform root = item.transform;
        bool any = false;
        Bounds bounds = default;
        List<Renderer> hidden = new List<Renderer>();
        foreach (MeshRenderer r in item.GetComponentsInChildren<MeshRenderer>())
        {
            if (!r.enabled || !r.TryGetComponent(out MeshFilter mf) || mf.sharedMesh == null)
            {
                continue;
            }

            Matrix4x4 m = Matrix4x4.identity;
            // Walking up the parents to the root gives the mesh-to-root matrix, which leaves out
            // the root's own transform.
            for (Transform t = r.transform; t != root && t != null; t = t.parent)
            {
                m = Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale) * m;
            }

            Bounds local = mf.sharedMesh.bounds;
            // Bits 0, 1 and 2 of i choose the x, y and z sign of each of the eight box corners;
            // i=5 gives (+x, -y, +z).
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents,
                    new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f)));
                // The first corner seeds the bounds, so the default bounds at the origin never
                // widen the result.
                if (!any)
                {
                    bounds = new Bounds(corner, Vector3.zero);
                    any = true;
                }
                else
                {
                    bounds.Encapsulate(corner);
                }
            }

            r.enabled = false;
            hidden.Add(r);
        }

        // The largest side is clamped to 0.08..0.6, or 0.25 when no mesh was found, then
        // multiplied by 1.3; a 0.4 side gives 0.52 and a 1.0 side gives 0.78.
        float scale = (any ? Mathf.Clamp(Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z)), 0.08f, 0.6f)
            : 0.25f) * 1.3f;
        GameObject copy = new GameObject("SBGItemsThrown");
        copy.transform.SetParent(root, false);
        copy.transform.localRotation = Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.Euler(0f, 90f, 0f);
        // Centred on the hidden meshes, then shifted along local x by 0.12 times scale.
        copy.transform.localPosition = (any ? bounds.center : Vector3.zero) + Vector3.right * (0.12f * scale);
        copy.transform.localScale = Vector3.one * scale;
        Looks.Shape(ModItem.SilencedPistol, copy.transform);
        // Every child of the copy, including inactive ones, gets the thrown item's layer.
        foreach (Transform t in copy.GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.layer = item.gameObject.layer;
        }

        skins[item] = (copy, hidden);
    }
}
