/*
 * Two item effects driven by the effect list in Effects. BrianJr scales a shrunk player's swing
 * power and the knockback they take through BrianJrLogic.Factor, and denies lock-on to them. On
 * start it plays sound and effects, and it clears homing on the host. Its Tick lets the host end
 * the effect and glides the local player's scale, with shrunk recording that a scale is owed back.
 * Curry's Tick spawns a green smoke cloud per active eating, built from a once-copied smoke bomb
 * template, and knocks the local player down when inside its radius, at most once per half second.
 */
namespace SBGItems;

using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

// The shrink: weaker swings and knockback, no lock-on, a smaller body.
internal static class BrianJr
{
  /// <summary>
  /// With a null hitter the power is left unchanged; otherwise it is multiplied by the factor for
  /// whether the hitter has the effect.
  /// </summary>
  public static bool OnSwing(
    Hittable target,
    PlayerGolfer hitter,
    in SwingHit hit,
    ref float power)
  {
    if (hitter != null && hitter.PlayerInfo != null)
      power *= BrianJrLogic.Factor(
        Effects.IsActive(hitter.PlayerInfo.netId, ModItem.BrianJr),
        Rt.N(Num.BrianJrPower));
    return false; // never claim the hit
  }

  // How far a hit throws the player's body.
  private static void Post_ApplyDefaultKnockbackReduction(
    Hittable __instance,
    ref Vector3 __result)
  {
    if (Rt.Dead) return;
    try
    {
      // Non-players and a switched-off gate keep the game's knockback untouched.
      Entity e = __instance.AsEntity;
      if (!Rt.GateOn || e == null || !e.IsPlayer) return;
      __result *= BrianJrLogic.Factor(
        Effects.IsActive(e.PlayerInfo.netId, ModItem.BrianJr),
        Rt.N(Num.BrianJrKnockback));
    }
    catch (Exception e) { Safe.Fail("BrianJr.Post_ApplyDefaultKnockbackReduction", e); }
  }

  // The local player cannot lock on to a shrunken player.
  private static void Post_IsValidForLocalPlayer(LockOnTarget __instance, ref bool __result)
  {
    if (Rt.Dead) return;
    try
    {
      // Only ever turns a valid target invalid, never the other way round.
      if (!__result || !Rt.GateOn) return;
      Entity e = __instance.AsEntity;
      if (e != null && e.IsPlayer
          && Effects.IsActive(e.PlayerInfo.netId, ModItem.BrianJr))
        __result = false;
    }
    catch (Exception e) { Safe.Fail("BrianJr.Post_IsValidForLocalPlayer", e); }
  }

  // Not in giant form: the burger form owns the size.
  public static bool CanStart(uint player)
  {
    // An unknown player cannot start the effect.
    PlayerInfo p = Game.PlayerByNetId(player);
    return p != null && !p.IsInJumboBurgerGiantForm;
  }

  public static void OnStart(Fx f)
  {
    PlayerInfo p = Game.PlayerByNetId(f.Player);
    if (p == null) return;
    Game.ShrinkSound(p.transform.position);
    Game.Vfx(VfxType.Teleport, p.transform.position);
    Juice.Squash(f.Player, 1.12f, 0.85f, 0.35f, 0.4f);
    // Only the host walks NetworkServer.spawned to clear homing.
    if (NetworkServer.active)
      ClearHoming(p);
    // The local player's speed boost, never longer than what is left.
    float rest = BrianJrLogic.Remaining(f.T0, f.Duration, NetworkTime.time);
    if (f.Player == Game.LocalNetId() && rest > 0f && p.Movement != null)
      Game.AddSpeedBoost(p.Movement, rest);
  }

  // Clears the homing of every shot pointed at the victim. Host only.
  private static void ClearHoming(PlayerInfo victim)
  {
    Hittable t = victim.AsHittable;
    // Null identities and the victim's own Hittable are skipped; only shots homing on the victim
    // are cleared.
    foreach (NetworkIdentity id in NetworkServer.spawned.Values)
    {
      Hittable h = id == null ? null : id.GetComponent<Hittable>();
      if (h == null || h == t || h.NetworkhomingTargetHittable != t) continue;
      Game.ClearHoming(h);
    }
  }

  public static void Tick()
  {
    if (NetworkServer.active && Rt.GateOn) HostEnds();
    OwnerScale();
  }

  // Host only: ends the effect on knock-out, respawn or giant form.
  private static void HostEnds()
  {
    // Counting down keeps the remaining indices valid should HostEnd remove the current entry.
    for (int i = Effects.All.Count - 1; i >= 0; i--)
    {
      Fx f = Effects.All[i];
      if (f.Item != ModItem.BrianJr) continue;
      PlayerInfo p = Game.PlayerByNetId(f.Player);
      PlayerMovement move = p == null ? null : p.Movement;
      // A player or movement that cannot be found leaves the effect running here.
      if (p != null && move != null
          && BrianJrLogic.ShouldEnd(
            move.IsKnockedOutOrRecovering,
            move.IsRespawning,
            p.IsInJumboBurgerGiantForm))
        Effects.HostEnd(ModItem.BrianJr, f.Player);
    }
  }

  // Put the local player's scale back at once.
  public static void Abort()
  {
    // Only when this client wrote a scale; giant form keeps its own size.
    if (!shrunk) return;
    shrunk = false;
    PlayerInfo p = GameManager.LocalPlayerInfo;
    PlayerMovement move = p == null ? null : p.Movement;
    if (p != null && move != null && !p.IsInJumboBurgerGiantForm)
      move.NetworkcharacterScale = 1f;
  }

  // Glide the local player's scale toward the shrunk size while the effect
  // runs, and back to 1 after it.
  private static void OwnerScale()
  {
    PlayerInfo p = GameManager.LocalPlayerInfo;
    PlayerMovement move = p == null ? null : p.Movement;
    // No body: nothing to write, and no demand to make a smaller one back.
    if (p == null || move == null || p.IsInJumboBurgerGiantForm)
    {
      // Nothing is owed back, since no scale was written for this body.
      shrunk = false;
      return;
    }
    bool wanted = Effects.IsActive(p.netId, ModItem.BrianJr);
    // No effect and nothing owed: the scale is not touched at all, so other writers keep it.
    if (!wanted && !shrunk) return;
    shrunk = true;
    float cur = move.NetworkcharacterScale;
    // Steps from the current scale toward the shrunk size while the effect runs, or toward 1
    // after, using deltaTime and the rate for that size.
    float next = BrianJrLogic.Step(
      cur,
      wanted ? Rt.N(Num.BrianJrScale) : 1f,
      UnityEngine.Time.deltaTime,
      BrianJrLogic.Rate(Rt.N(Num.BrianJrScale)));
    if (next != cur) move.NetworkcharacterScale = next;
    // The grow sound plays and shrunk clears only once Step returns exactly 1f.
    if (!wanted && next == 1f)
    {
      shrunk = false;
      Game.GrowSound(p.transform.position);
      Game.Vfx(VfxType.Teleport, p.transform.position);
    }
  }

  // Whether the shrink has been written and is owed back.
  private static bool shrunk;
}

// The curry: a green smoke cloud around the eater that knocks down other
// players inside it.
internal static class Curry
{
  /// <summary>
  /// Measured in Time.time, with nextTry as the earliest next attempt.
  /// </summary>
  private const float TrySeconds = 0.5f; // one knock-down try per window
  private static float nextTry;
  // One cloud object per eating, until that eating ends.
  private static readonly Dictionary<Fx, GameObject> auras = new();
  private static readonly Color Green = new(0.45f, 0.85f, 0.25f, 1f); // smoke bomb's green
  private static GameObject smoke;    // a copy of the game's smoke, built once
  private static bool smokeTried;
  /// <summary>
  /// Reused buffer: ended clouds are collected first, because removing from auras during its
  /// foreach throws.
  /// </summary>
  private static readonly List<Fx> ended = new();
  private static readonly List<Fx> live = new();

  // Every client gets the cloud; only the local player is knocked down, on
  // his own client. Gone once the effect ends or the mod is off.
  public static void Tick()
  {
    ended.Clear();
    foreach (KeyValuePair<Fx, GameObject> kv in auras)
      if (!Rt.GateOn || kv.Value == null || !Effects.All.Contains(kv.Key))
        ended.Add(kv.Key);
    foreach (Fx f in ended) { End(auras[f]); auras.Remove(f); }
    if (!Rt.GateOn) return;
    double now = Mirror.NetworkTime.time;
    // Each curry effect inside its delay-and-duration window keeps its cloud and checks the local
    // player every frame. A copy, as a knock-down that breaks a headset ends that effect.
    live.Clear(); live.AddRange(Effects.All);
    foreach (Fx f in live)
      if (f.Item == ModItem.Curry
          && AuraLogic.Active(f.T0, now, Rt.N(Num.CurryDelay), Rt.N(Num.CurryDuration)))
        Cloud(f);
  }

  public static void Abort()
  {
    if (auras.Count == 0) return;
    foreach (GameObject a in auras.Values)
      try { End(a); } catch (Exception) { }
    auras.Clear();
  }

  private static void Cloud(Fx f)
  {
    PlayerInfo src = Game.PlayerByNetId(f.Player);
    if (src == null) return;
    float r = Rt.N(Num.CurryRadius);
    // A cloud and its sound come only once per eating.
    if (!auras.ContainsKey(f))
    {
      auras[f] = Aura(src.transform, r);
      Game.SmokeSound(src.transform.position);
    }
    PlayerInfo me = GameManager.LocalPlayerInfo;
    // The eater is never knocked down by their own cloud.
    if (me == null || f.Player == me.netId) return;
    PlayerMovement victim = me.Movement;
    // A player already down or recovering is left alone.
    if (victim == null || victim.IsKnockedOutOrRecovering) return;
    Vector3 d = me.transform.position - src.transform.position;
    // nextTry is set only when inside the range, so the first frame inside tries at once and later
    // tries come at most every 0.5 s.
    if (!AuraLogic.InRange(d.x, d.y, d.z, r)
        || UnityEngine.Time.time < nextTry) return;
    nextTry = UnityEngine.Time.time + TrySeconds;
    Vector3 flat = new(d.x, 0f, d.z);
    // Pushes horizontally away from the eater, or along the eater's forward when under 1 cm apart;
    // e.g. 2 m east gives away (1,0,0) and vel (3,4,0).
    Vector3 away = flat.sqrMagnitude < 0.0001f
      ? src.transform.forward : flat.normalized;
    Vector3 vel = away * 3f + Vector3.up * 4f;
    // Only a knock-down that succeeds adds vel to the victim's current velocity.
    if (victim.TryKnockOut(
      src, KnockoutType.Flyout, false,
      src.transform.position, d.magnitude, vel,
      ElectromagnetShieldHitBlockType.NoShield, ItemUseId.Invalid,
      false, true,
      out _, out _))
      Game.SetVelocity(victim, victim.Velocity + vel);
  }

  // The aura rides the player as a child, so it turns and moves everywhere
  // they do.
  private static GameObject Aura(Transform owner, float radius)
  {
    GameObject o = new("SBGItemsCurryAura");
    // Placed at the owner's local origin.
    o.transform.SetParent(owner, false);
    Smoke(o.transform);
    return o;
  }

  private static void End(GameObject aura)
  {
    if (aura == null) return;
    // Detached in world space, so the fading smoke stays where the player was instead of following
    // them.
    aura.transform.SetParent(null, true);
    // The smoke stops emitting and fades out before the object goes.
    foreach (ParticleSystem ps in aura.GetComponentsInChildren<ParticleSystem>())
      ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    UnityEngine.Object.Destroy(aura, 6f);
  }

  // The game's smoke bomb, tinted green: bursts and all, probed once. On
  // failure there is no cloud, only a warning.
  private static void Smoke(Transform parent)
  {
    // One probe only, success or not.
    if (!smokeTried)
    {
      smokeTried = true;
      PoolableParticleSystem src;
      if (VfxPersistentData.TryGetPooledVfx(VfxType.SmokeBomb, out src) && src != null)
      {
        GameObject carrier = new("SBGItemsSmokeTemplate");
        carrier.SetActive(false); // no Awake/Start while being copied
        // The carrier lasts across scene loads, so the template does too.
        UnityEngine.Object.DontDestroyOnLoad(carrier);
        smoke = UnityEngine.Object.Instantiate(src.gameObject, carrier.transform);
        // The pooled source goes back to the pool once copied.
        src.ReturnToPool();
        PoolableParticleSystem pp = smoke.GetComponent<PoolableParticleSystem>();
        if (pp != null) UnityEngine.Object.DestroyImmediate(pp);
        // Bursts are the pop; the cloud holds at a steady density instead.
        foreach (ParticleSystem ps in smoke.GetComponentsInChildren<ParticleSystem>(true))
        {
          ParticleSystem.MainModule m = ps.main;
          m.startColor = new ParticleSystem.MinMaxGradient(Green);
          m.playOnAwake = true; m.loop = true;
          ParticleSystem.EmissionModule em = ps.emission;
          // Every burst's count is totalled, with a cycleCount of 0 counted as 1; e.g. 30
          // particles over a 2 s duration adds 15 per second to the rate.
          float fromBursts = 0f;
          for (int i = 0; i < em.burstCount; i++)
          {
            ParticleSystem.Burst b = em.GetBurst(i);
            fromBursts += b.count.constant * Math.Max(1, b.cycleCount);
          }
          // No bursts or a zero duration leaves emission as the game set it.
          if (fromBursts > 0f && m.duration > 0f)
          {
            em.SetBursts(new ParticleSystem.Burst[0]);
            em.rateOverTime = new ParticleSystem.MinMaxCurve(
              em.rateOverTime.constant + fromBursts / m.duration);
          }
        }
      }
      else
        Rt.Log.LogWarning("SBGItems: no smoke bomb effect to copy, the curry has its ring only");
    }
    if (smoke == null) return;
    // A copy at the parent's position with world rotation identity, as its child.
    GameObject go = UnityEngine.Object.Instantiate(smoke, parent.position,
      Quaternion.identity, parent);
    // Activated explicitly, and each system played on its own without its children, since
    // GetComponentsInChildren already returns them.
    go.SetActive(true);
    foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>())
      ps.Play(false);
  }
}
