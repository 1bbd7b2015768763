/*
 * Adds a skateboard item that players use, ride, bail off and throw. A timed use routine takes the
 * place of the golf-cart placing routine when the skateboard is the pending item. While the local
 * player rides, the game's movement, drag, facing and animator input are replaced by rolling
 * physics with slope gain, steering, braking and kick pushes. A jump press can trigger a bail: the
 * rider sends a bail to the host, which checks it and broadcasts a flying board that each client
 * simulates and lets knock over its own player. Late poses every rider's bones and worn deck each
 * frame and restores them when the ride ends; Abort restores all poses and destroys flying boards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace SBGItems
{
    internal static class Skate
    {
        /// <summary>
        /// Delay between starting the use and consuming the item in Step.
        /// </summary>
        private const float UseSeconds = 0.35f;
        /// <summary>
        /// Horizontal drag while grounded on the board. Apply also reads this value as the ollie
        /// rise threshold and the landing dip depth, so changing it changes those too.
        /// </summary>
        private const float RollDrag = 0.05f;
        private const float AirDrag = 0.03f;
        /// <summary>
        /// SlopeDown and SlopeUp go to SkateLogic.SlopeGain as the two gravity-along-slope factors.
        /// </summary>
        private const float SlopeDown = 1.6f;
        private const float SlopeUp = 0.55f;
        private const float KickSpeed = 3.2f;
        /// <summary>
        /// Minimum gap between kick pushes. Apply also reads this value as a smoke offset, an ollie
        /// time window and a squash duration.
        /// </summary>
        private const float KickEvery = 0.3f;
        /// <summary>
        /// Window after a kick in which Kicking is true. Apply also reads it as a smoke offset.
        /// </summary>
        private const float KickShow = 0.4f;
        /// <summary>
        /// Kicks only add speed while speed along the stick is below DefaultMoveSpeed times this
        /// factor.
        /// </summary>
        private const float CruiseFactor = 2.25f;
        /// <summary>
        /// Steering rate in degrees per second, blended from TurnSlow at speed 3 down to TurnFast
        /// at speed TurnFastAt.
        /// </summary>
        private const float TurnSlow = 260f;
        private const float TurnFast = 70f;
        private const float TurnFastAt = 40f;
        private const float Brake = 8f;
        private const float AirAccel = 2f;
        private const float MaxSpeed = 60f;
        private const float BoardLength = 1.25f;
        /// <summary>
        /// Stick alignment from the previous physics step, compared by SkateLogic.FreshPress to
        /// spot a new push.
        /// </summary>
        private static float stickBefore;
        /// <summary>
        /// Jump state from the previous Tick, used to detect the press edge.
        /// </summary>
        private static bool jumpWas;

        const float OllieSeconds = 0.42f, OllieDeg = 26f, LandSeconds = 0.2f,
                    StanceDeg = 75f, KickStanceDeg = 10f, MaxLean = 22f;

        /// <summary>
        /// Start of the last kick. -10 lets the first kick happen at once and keeps Kicking false
        /// at startup.
        /// </summary>
        static float kickAt = -10f;
        /// <summary>
        /// Time of the pending jump press. Infinity means there is no press.
        /// </summary>
        static float pressAt = float.PositiveInfinity;

        /// <summary>
        /// Only the local player's own ride counts, so every movement hook skips remote riders.
        /// </summary>
        static bool Riding(PlayerMovement m) =>
            m.isLocalPlayer && Rt.GateOn && Effects.IsActive(m.netId, ModItem.Skateboard);

        static bool Kicking => Time.time - kickAt < KickShow;

        // ---------------------------------------------------------------- the act
        static bool Pre_PlaceGolfCartRoutine(PlayerInventory __instance, ref IEnumerator __result)
        {
            if (Rt.Dead) return true;
            try
            {
                if (Use.Current != ModItem.Skateboard) return true;
                // The marker is cleared before the routine runs, so it is used for one call only.
                Use.Current = ModItem.None;
                __result = Step(__instance);
                return false;
            }
            catch (Exception e) { Safe.Fail("Skate.Pre_PlaceGolfCartRoutine", e); return true; }
        }

        static IEnumerator Step(PlayerInventory inv)
        {
            // The item is consumed only after the wait. An exception in consume or end is logged
            // and the coroutine finishes.
            Game.BeginUse(inv);
            yield return new WaitForSeconds(UseSeconds);
            try { Game.ConsumeUse(inv); Game.EndUse(inv); }
            catch (Exception e) { Safe.Fail("Skate.Step", e); }
        }

        /// <summary>
        /// While riding, the use input dismounts instead of using an item. False keeps the game
        /// from also handling the use.
        /// </summary>
        static bool Pre_TryUseItem(PlayerInventory __instance)
        {
            if (Rt.Dead) return true;
            try
            {
                PlayerMovement m = __instance.PlayerInfo == null ? null : __instance.PlayerInfo.Movement;
                if (m == null || !Riding(m)) return true;
                Off(m, "stepped off");
                return false;
            }
            catch (Exception e) { Safe.Fail("Skate.Pre_TryUseItem", e); return true; }
        }

        static void Off(PlayerMovement m, string why)
        {
            // Ending the effect makes Riding false, so every riding hook hands control back to the
            // game from the next call.
            Effects.EndOwn(ModItem.Skateboard, m.netId);
            Safe.Verbose("skateboard off: " + why);
        }

        // ---------------------------------------------------------------- bail off
        public static void Tick()
        {
            // The worn board and the flying boards update before any rider checks, so they keep
            // running when the local player isn't riding.
            board.Tick();
            Fly();

            PlayerInfo p = GameManager.LocalPlayerInfo;
            PlayerMovement m = p == null ? null : p.Movement;
            bool jump = JumpHeld();
            if (p == null || m == null || !Riding(m))
            {
                // Jump is still tracked while not riding, so a jump already held when mounting
                // doesn't count as a fresh press.
                jumpWas = jump;
                pressAt = float.PositiveInfinity;
                return;
            }
            // Only the rising edge records a press time. Holding the button keeps the first press
            // time.
            if (jump && !jumpWas) pressAt = Time.time;
            jumpWas = jump;

            // Checks run in order and the first match names the reason. Any match ends the ride
            // and skips the bail check.
            string gone = m.IsKnockedOutOrRecovering ? "knocked out"
                        : m.IsRespawning ? "respawning"
                        : p.AsHittable.FrozenState == FrozenState.Frozen ? "frozen"
                        : p.ActiveGolfCartSeat.IsValid() ? "golf cart"
                        : p.AsGolfer != null && p.AsGolfer.IsAimingSwing ? "swing" : null;
            if (gone != null) { Off(m, gone); return; }
            if (SkateLogic.Bails(jump, pressAt, Time.time)) Bail(p, m);
        }

        static bool JumpHeld()
        {
            try { var a = PlayerInput.Controls; return a != null && a.Gameplay.Jump.IsPressed(); }
            catch (Exception e) { Safe.FailSoft("Skate.JumpHeld", e); return false; }
        }

        static void Bail(PlayerInfo p, PlayerMovement m)
        {
            // Clearing the press first keeps the same press from bailing again.
            pressAt = float.PositiveInfinity;
            Transform t = p.transform;
            Vector3 v = m.Velocity;
            float vx, vy, vz;
            SkateLogic.Launch(v.x, v.z, t.forward.x, t.forward.z, out vx, out vy, out vz);
            // The board starts 0.1875 units per unit of height scale above the feet. The scale is
            // floored at 0.01.
            Vector3 here = t.position + t.up * (0.1875f * Mathf.Max(0.01f, t.lossyScale.y));
            // Any upward velocity the rider already has is added on top of the launch. Falling
            // velocity adds nothing.
            Net.SendToHost(Proto.SkateBail(here.x, here.y, here.z, vx, vy + Mathf.Max(0f, v.y), vz));
            Off(m, "bailed");
            // The rider dives opposite the board's horizontal launch. For example, a launch of
            // (10, y, 0) gives a dive along (-10, 0, 0).
            if (!Game.TryDive(m, new Vector3(-vx, 0f, -vz)))
                Safe.Verbose("skateboard bail: the game refused the dive");
        }

        public static void HostBail(uint player, Msg m)
        {
            // A bail only counts while the host still has the skateboard effect for that player.
            if (!Effects.IsActive(player, ModItem.Skateboard)) return;
            PlayerInfo p = Game.PlayerByNetId(player);
            if (p == null) return;
            Vector3 at = new Vector3(m.X, m.Y, m.Z);
            Vector3 there = p.transform.position;
            // A reported spot more than 3 units from where the host sees the player is replaced by
            // the host's position plus 0.2 up. For example, (0,0,5) against (0,0,0) gives 25 > 9,
            // so it is replaced.
            if ((at - there).sqrMagnitude > 3f * 3f) at = there + Vector3.up * 0.2f;
            // Launch speed is capped at 55 whatever the client sent.
            Vector3 v = Vector3.ClampMagnitude(new Vector3(m.VX, m.VY, m.VZ), 55f);
            Effects.HostEnd(ModItem.Skateboard, player);
            Net.Broadcast(Proto.BoardFly(player, NetworkTime.time, at.x, at.y, at.z, v.x, v.y, v.z));
        }

        /// <summary>
        /// Simulation state for one thrown board. Hit limits it to one knockdown of the local
        /// player, Rest stops its movement, and Bounced plays the first-bounce effect once.
        /// </summary>
        sealed class Flying
        {
            public uint Rider;
            public GameObject Go;
            public Vector3 Pos, Vel, Heading;
            public float Born;
            public float Spin;
            public bool Hit, Rest, Bounced;
        }
        static readonly List<Flying> flying = new List<Flying>();
        /// <summary>
        /// Shared ray buffer. Only the first 8 hits of a sweep are examined.
        /// </summary>
        static readonly RaycastHit[] flyHits = new RaycastHit[8];

        /// <summary>
        /// Runs on each client that receives the broadcast. It builds a board sized by BoardLength
        /// times the rider's height scale (1 if the rider is unknown) and adds it to the list that
        /// Fly moves.
        /// </summary>
        public static void OnBoardFly(Msg m)
        {
            try
            {
                PlayerInfo p = Game.PlayerByNetId(m.Player);
                float scale = p == null ? 1f : Mathf.Max(0.01f, p.transform.lossyScale.y);
                GameObject go = new GameObject("SBGItemsFlyingBoard") { hideFlags = HideFlags.DontSave };
                go.transform.localScale = Vector3.one * (BoardLength * scale);
                Looks.Shape("skateboard", go.transform);
                Flying f = new Flying
                {
                    Rider = m.Player, Go = go,
                    Pos = new Vector3(m.X, m.Y, m.Z),
                    Vel = new Vector3(m.VX, m.VY, m.VZ),
                    Born = Time.time,
                };
                Vector3 h = new Vector3(f.Vel.x, 0f, f.Vel.z);
                // A nearly vertical launch (horizontal speed 0.1 or less) has no usable heading,
                // so the board faces world forward.
                f.Heading = h.sqrMagnitude > 0.01f ? h.normalized : Vector3.forward;
                go.transform.SetPositionAndRotation(f.Pos, Quaternion.LookRotation(f.Heading));
                flying.Add(f);
                Game.Vfx(VfxType.SmokePuff, f.Pos, Quaternion.LookRotation(-f.Heading));
                Game.SkateOnSound(f.Pos);
            }
            catch (Exception e) { Safe.Fail("Skate.OnBoardFly", e); }
        }

        static void Fly()
        {
            if (flying.Count == 0) return;
            float dt = Time.deltaTime;
            PlayerInfo me = GameManager.LocalPlayerInfo;
            // The loop runs backwards so RemoveAt doesn't skip the next board.
            for (int i = flying.Count - 1; i >= 0; i--)
            {
                Flying f = flying[i];
                // A board is removed when destroyed, when the gate closes, or 4 seconds after
                // launch. A board at rest waits out the 4 seconds.
                if (f.Go == null || !Rt.GateOn || Time.time - f.Born > 4f) { Land(f); flying.RemoveAt(i); continue; }
                if (!f.Rest) Move(f, dt);
                // Each client tests hits only against its own player, never against the rider, and
                // only while the board moves faster than 6.
                if (me != null && !f.Hit && me.netId != f.Rider && f.Vel.magnitude > 6f) TryHit(f, me);
            }
        }

        static void Move(Flying f, float dt)
        {
            // Gravity is added before the sweep. The ray reaches 0.08 past the step so the board
            // is caught before it sinks into the surface.
            f.Vel += Physics.gravity * dt;
            Vector3 step = f.Vel * dt;
            float dist = step.magnitude;
            if (dist > 1e-5f && Ground(f.Pos, step / dist, dist + 0.08f, out RaycastHit h))
            {
                // The board is set 0.08 off the surface along the normal, then SkateLogic.Bounce
                // reflects the velocity.
                f.Pos = h.point + h.normal * 0.08f;
                float x = f.Vel.x, y = f.Vel.y, z = f.Vel.z;
                SkateLogic.Bounce(ref x, ref y, ref z, h.normal.x, h.normal.y, h.normal.z);
                f.Vel = new Vector3(x, y, z);
                if (!f.Bounced) { f.Bounced = true; Game.Vfx(VfxType.DashTrail, f.Pos); }
                // Below speed 1.5 after a bounce, the board stops for good and Move is no longer
                // called for it.
                if (f.Vel.magnitude < 1.5f) { f.Rest = true; f.Vel = Vector3.zero; }
            }
            else f.Pos += step;

            Vector3 flat = new Vector3(f.Vel.x, 0f, f.Vel.z);
            // Heading only follows horizontal speeds above 0.5, so a slow or vertical board keeps
            // its last facing.
            if (flat.sqrMagnitude > 0.25f) f.Heading = flat.normalized;
            // Tumble rate is 45 degrees per second per unit of speed, capped at 900. Speed 10
            // gives 450 degrees per second, and speed 20 or more reaches the cap.
            f.Spin = (f.Spin + dt * Mathf.Min(900f, f.Vel.magnitude * 45f)) % 360f;
            f.Go.transform.SetPositionAndRotation(f.Pos, Quaternion.LookRotation(f.Heading) * Quaternion.AngleAxis(f.Spin, Vector3.right));
        }

        /// <summary>
        /// Returns the nearest hit whose collider has no PlayerInfo in its parents, so boards pass
        /// through players. Returns false when no such hit exists.
        /// </summary>
        static bool Ground(Vector3 from, Vector3 dir, float dist, out RaycastHit best)
        {
            best = default;
            int n = Physics.RaycastNonAlloc(from, dir, flyHits, dist, GameManager.LayerSettings.PlayerGroundableMask, QueryTriggerInteraction.Ignore);
            float d = float.MaxValue;
            for (int i = 0; i < n; i++) if (flyHits[i].distance < d
                && flyHits[i].collider.GetComponentInParent<PlayerInfo>() == null) { d = flyHits[i].distance; best = flyHits[i]; }
            return d < float.MaxValue;
        }

        static void TryHit(Flying f, PlayerInfo me)
        {
            PlayerMovement m = me.Movement;
            // A player already knocked out, respawning or frozen can't be hit.
            if (m == null || m.IsKnockedOutOrRecovering || m.IsRespawning
                || me.AsHittable.FrozenState == FrozenState.Frozen) return;
            Transform t = me.transform;
            float scale = Mathf.Max(0.01f, t.lossyScale.y);
            // The player is treated as a segment from the feet up 1.6 units per unit of height
            // scale. A board within 0.9 scaled units of it counts as a hit.
            Vector3 c0 = t.position, c1 = c0 + t.up * (1.6f * scale);
            if (SkateLogic.SegmentDistance(f.Pos.x, f.Pos.y, f.Pos.z,
                  c0.x, c0.y, c0.z, c1.x, c1.y, c1.z) > 0.9f * scale) return;

            // Marked first so this board never hits this player again.
            f.Hit = true;
            GolfCartSettings gc = GameManager.GolfCartSettings;
            float speed = f.Vel.magnitude;
            // Board speed maps to 0..1 between the golf-cart run-over minimum and maximum speeds,
            // clamped at both ends. That value then blends the golf-cart knockback amounts.
            float s = Mathf.InverseLerp(gc.RunOverPlayerKnockoutMinRelativeSpeed, gc.RunOverPlayerKnockoutMaxRelativeSpeed, speed);
            Vector3 away = c0 - f.Pos; away.y = 0f;
            // A board straight above or below the player has no horizontal offset, so the push
            // follows the board's heading.
            away = away.sqrMagnitude > 1e-4f ? away.normalized : f.Heading;
            Vector3 kb = Mathf.Lerp(gc.RunOverPlayerKnockoutMinHorizontalKnockback, gc.RunOverPlayerKnockoutMaxHorizontalKnockback, s) * away
                       + Mathf.Lerp(gc.RunOverPlayerKnockoutMinVerticalKnockback, gc.RunOverPlayerKnockoutMaxVerticalKnockback, s) * Vector3.up;
            kb = me.AsHittable.ApplyVehicleHitKnockbackReduction(kb);
            Vector3 atLocal = t.InverseTransformPoint(f.Pos);
            m.TryKnockOut(Game.PlayerByNetId(f.Rider), KnockoutType.RunOver, false, atLocal, 0f, kb,
                          ElectromagnetShieldHitBlockType.None, ItemUseId.Invalid, false, true, out _, out _);
            // The board did this, so its momentum rides the hit.
            Game.SetVelocity(m, m.Velocity + kb);
            m.PlayCollisionKnockoutEffectsForAllClients(atLocal);
            if (me.IsElectromagnetShieldActive) me.PlayElectromagnetShieldHitForAllClients(f.Pos - me.ElectromagnetShieldCollider.transform.position, false);
            // The board keeps 30% of its speed after the hit.
            f.Vel *= 0.3f;
            Safe.Verbose("skateboard board hit the local player, rider " + f.Rider);
        }

        static void Land(Flying f)
        {
            try
            {
                // A board already destroyed elsewhere gets no smoke.
                if (f.Go == null) return;
                Game.Vfx(VfxType.SmokePuff, f.Go.transform.position, Quaternion.LookRotation(Vector3.up));
                UnityEngine.Object.Destroy(f.Go);
            }
            catch (Exception e) { Safe.FailSoft("Skate.Land", e); }
        }

        static void Post_UpdatePhysicsParameters(PlayerMovement __instance, ref float ___horizontalDrag)
        {
            if (Rt.Dead) return;
            // Runs after the game sets drag and overrides it with the board's lower values for the
            // local rider.
            try { if (Riding(__instance)) ___horizontalDrag = __instance.IsGrounded ? RollDrag : AirDrag; }
            catch (Exception e) { Safe.Fail("Skate.Post_UpdatePhysicsParameters", e); }
        }

        static void Post_UpdateTargetYaw(PlayerMovement __instance, ref float ___targetYaw)
        {
            if (Rt.Dead) return;
            try
            {
                if (!Riding(__instance) || !__instance.IsGrounded) return;
                Vector3 v = __instance.Velocity;
                // Only grounded horizontal speeds above 1 turn the rider. Atan2(x, z) gives yaw
                // with 0 along +z, so velocity (1, 0, 1) gives 45 degrees.
                if (v.x * v.x + v.z * v.z > 1f) ___targetYaw = Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
            }
            catch (Exception e) { Safe.Fail("Skate.Post_UpdateTargetYaw", e); }
        }

        /// <summary>
        /// Replaces the game's movement step for the local rider who can move. Otherwise it returns
        /// true and the game moves the player.
        /// </summary>
        static bool Pre_ApplyMovement(PlayerMovement __instance, Vector3 ___worldMoveVector3d)
        {
            if (Rt.Dead) return true;
            try
            {
                if (!Riding(__instance) || !Game.CanMove(__instance)) return true;

                float dt = Time.fixedDeltaTime;
                Vector3 v = __instance.Velocity;
                Vector3 push = new Vector3(___worldMoveVector3d.x, 0f, ___worldMoveVector3d.z);
                float mag = Mathf.Min(1f, push.magnitude);

                if (!__instance.IsGrounded)
                {
                    // In the air, only weak steering is applied, and the raw stick size is stored
                    // as the next alignment baseline.
                    stickBefore = mag;
                    if (mag > 0.01f) v += push.normalized * (AirAccel * mag * dt);
                    Game.SetVelocity(__instance, v);
                    return false;
                }

                Vector3 nrm = __instance.GroundData.normal;
                Vector3 g = Physics.gravity;
                // The gravity component along the ground plane. SlopeGain gets its dot with
                // horizontal velocity, which is positive when rolling downhill.
                Vector3 grade = g - nrm * Vector3.Dot(g, nrm);
                v += grade * (SkateLogic.SlopeGain(Vector3.Dot(grade, new Vector3(v.x, 0f, v.z)),
                    SlopeDown, SlopeUp) * dt);

                Vector3 flatNow = new Vector3(v.x, 0f, v.z);
                float speed = flatNow.magnitude;
                // How far the stick points along the current travel, from 0 to 1. At speeds of 0.5
                // or less, the stick size stands in.
                float alignNow = speed > 0.5f ? Mathf.Clamp01(Vector3.Dot(push, flatNow / speed)) : mag;
                bool fresh = SkateLogic.FreshPress(stickBefore, alignNow);
                stickBefore = alignNow;

                if (mag > 0.01f)
                {
                    Vector3 pd = push.normalized;
                    bool reverse = false;
                    if (speed > 0.5f)
                    {
                        Vector3 dir = flatNow / speed;
                        // A stick more than 120 degrees from travel (dot below -0.5) brakes at 8
                        // per second times stick size instead of steering.
                        reverse = Vector3.Dot(dir, pd) < -0.5f;
                        if (reverse) speed = Mathf.Max(0f, speed - Brake * mag * dt);
                        else dir = Vector3.RotateTowards(dir, pd, Mathf.Lerp(TurnSlow, TurnFast, Mathf.InverseLerp(3f, TurnFastAt, speed)) * Mathf.Deg2Rad * mag * dt, 0f);
                        flatNow = dir * speed;
                    }
                    float cruise = GameManager.PlayerMovementSettings.DefaultMoveSpeed * CruiseFactor;
                    float before = Vector3.Dot(flatNow, pd);
                    // A kick needs a fresh press, no braking, speed along the stick below cruise,
                    // and at least KickEvery since the last kick. Setting kickAt also starts the
                    // kick animation window.
                    if (fresh && !reverse && before < cruise && Time.time - kickAt >= KickEvery)
                    {
                        kickAt = Time.time;
                        // AfterPush returns the new speed along the stick, and only the difference
                        // is added. A negative along-stick speed counts as 0.
                        flatNow += pd * (SkateLogic.AfterPush(Mathf.Max(0f, before), KickSpeed * mag, cruise) - Mathf.Max(0f, before));
                    }
                }

                // Only horizontal speed is capped at MaxSpeed. Vertical speed is kept from the
                // slope-adjusted velocity.
                if (flatNow.magnitude > MaxSpeed) flatNow = flatNow.normalized * MaxSpeed;
                Game.SetVelocity(__instance, new Vector3(flatNow.x, v.y, flatNow.z));
                return false;
            }
            catch (Exception e) { Safe.Fail("Skate.Pre_ApplyMovement", e); return true; }
        }

        /// <summary>
        /// Drives the local rider's animator input: full forward during a grounded kick window,
        /// otherwise zero so walking legs stay still.
        /// </summary>
        static void Pre_SetLocalPlayerMovementInput(PlayerAnimatorIo __instance, ref float rawMagnitude, ref Vector3 localSmoothed, ref Vector3 rawLocalInput)
        {
            if (Rt.Dead) return;
            try
            {
                PlayerInfo me = GameManager.LocalPlayerInfo;
                if (me == null || me.AnimatorIo != __instance || me.Movement == null || !Riding(me.Movement)) return;

                if (Kicking && me.Movement.IsGrounded)
                {
                    rawMagnitude = 1f;
                    localSmoothed = Vector3.forward;
                    rawLocalInput = Vector3.forward;
                    return;
                }
                rawMagnitude = 0f;
                localSmoothed = Vector3.zero;
                rawLocalInput = Vector3.zero;
            }
            catch (Exception e) { Safe.FailSoft("Skate.Pre_SetLocalPlayerMovementInput", e); }
        }

        // ---------------------------------------------------------------- the look
        static GameObject Board(PlayerInfo p)
        {
            Transform t = p.transform;
            float scale = Mathf.Max(0.01f, t.lossyScale.y);
            float us = BoardLength * scale;
            GameObject go = Worn.Put("SBGItemsSkateboard", "skateboard", t, t.position + t.up * (0.07f * us), t.rotation, us);
            Game.SkateOnSound(t.position);
            Game.Vfx(VfxType.DashTrail, t.position);
            return go;
        }
        static readonly Worn board = new Worn(ModItem.Skateboard, Board);

        // ---------------------------------------------------------------- the posture
        sealed class Pose
        {
            public Transform Bones;
            public Quaternion Rot;
            public Vector3 Pos;
            public float Stance;
            public float Lean;
            public float Yaw;
            public float Air;
            public bool Kick;
            public Transform Board;                 // the deck, repositioned after the body
            public Vector3 BoardPos;
            public Vector3 BoardScale;
            public Quaternion BoardRot;
            public Quaternion Tilt = Quaternion.identity;   // the deck's roll onto whatever it last stood on
            public float TakeoffY;
            public bool Popped;                     // a real leave of the ground already popped this air
            public float Ollie = -1f, Land = -1f;
            public readonly List<Renderer> Hidden = new List<Renderer>();
            public GameObject HiddenEq;             // the exact object Hidden was taken from, so a re-grab shows it
        }
        static readonly Dictionary<uint, Pose> poses = new Dictionary<uint, Pose>();
        /// <summary>
        /// Ids to remove are collected here so poses isn't changed while it is iterated.
        /// </summary>
        static readonly List<uint> drop = new List<uint>();
        static readonly RaycastHit[] groundHits = new RaycastHit[8];

        static void Apply(PlayerInfo p, Pose pose)
        {
            Transform t = p.transform;
            Transform b = pose.Bones;
            // In the local third-person camera the rider keeps the game's own pose, so the bones
            // are reset and the held item is shown again.
            if (p.isLocalPlayer && CameraModuleController.CurrentModuleType == CameraModuleType.ThirdPerson)
            { Restore(pose); return; }
            float dt = Mathf.Max(0.0001f, Time.deltaTime);

            // With no movement component the rider is treated as grounded.
            bool grounded = p.Movement == null || p.Movement.IsGrounded;
            bool kicking = grounded && p.AnimatorIo != null && p.AnimatorIo.NetworkrawMovementInputMagnitude > 0.1f;
            if (kicking && !pose.Kick) Game.Vfx(VfxType.SmokePuff, t.position - t.forward * KickEvery, Quaternion.LookRotation(-t.forward));
            pose.Kick = kicking;

            if (!grounded)
            {
                // The first airborne frame records the takeoff height. Rising more than 0.05
                // within 0.3 s of leaving the ground counts as an ollie, once per airtime.
                if (pose.Air == 0f) { pose.TakeoffY = t.position.y; pose.Popped = false; }
                pose.Air += dt;
                if (!pose.Popped && pose.Air < KickEvery && t.position.y - pose.TakeoffY > RollDrag)
                {
                    pose.Popped = true;
                    pose.Ollie = 0f;
                    Safe.Verbose("skateboard ollie " + p.netId);
                    Game.Vfx(VfxType.SmokePuff, t.position - t.forward * KickShow, Quaternion.LookRotation(Vector3.up));
                }
            }
            else
            {
                // Only airtime longer than 0.35 s leads to the landing dust, dip and squash.
                if (pose.Air > UseSeconds)
                {
                    Game.Vfx(VfxType.DustPuff, t.position);
                    pose.Land = 0f;
                    Juice.Squash(p.netId, 1.3f, 0.75f, KickEvery);
                    if (p.isLocalPlayer) Juice.Kick(new Vector3(0f, -0.12f, 0f), Vector3.zero, RollDrag, 0.25f);
                }
                pose.Air = 0f;
            }

            // Exponential smoothing that doesn't depend on frame rate. At dt = 1/60, about 15% of
            // the gap closes each frame.
            pose.Stance = Mathf.Lerp(pose.Stance, kicking ? KickStanceDeg : StanceDeg, 1f - Mathf.Exp(-10f * dt));

            float yaw = t.eulerAngles.y;
            float spin = Mathf.DeltaAngle(pose.Yaw, yaw) / dt;
            pose.Yaw = yaw;
            // Lean comes from the turn rate. Turning at 100 degrees per second gives -12 degrees,
            // clamped to ±22, and the lean settles to 0 in the air.
            float wantLean = grounded ? Mathf.Clamp(-spin * 0.12f, -MaxLean, MaxLean) : 0f;
            pose.Lean = Mathf.Lerp(pose.Lean, wantLean, 1f - Mathf.Exp(-6f * dt));

            float us = Mathf.Max(0.01f, t.lossyScale.y);
            float dip = 0f;
            if (pose.Land >= 0f)
            {
                pose.Land += dt;
                // Half-sine dip over 0.2 s, peaking at 1 at 0.1 s.
                dip = pose.Land < LandSeconds
                    ? Mathf.Sin(Mathf.PI * pose.Land / LandSeconds) : 0f;
                if (pose.Land >= LandSeconds) pose.Land = -1f;
            }
            // Bones go back to their stored position each frame before the lift, so offsets don't
            // accumulate. At scale 1 the lift is 0.125, dropping to 0.0625 at peak dip.
            b.localPosition = pose.Pos;
            b.position += t.up * ((0.1f - RollDrag * dip) * BoardLength * us);   // a thumb-sized gap over the wheels

            AnimateBoard(p, pose, grounded, dip, dt);
            HideHeld(p, pose);
            Quaternion parent = b.parent != null ? b.parent.rotation : Quaternion.identity;
            // Rotation is rebuilt from the stored rest rotation under the parent, then stance
            // about up, then lean about forward, so nothing drifts between frames.
            b.rotation = Quaternion.AngleAxis(pose.Lean, t.forward)
                       * Quaternion.AngleAxis(pose.Stance, t.up) * (parent * pose.Rot);
        }

        static void AnimateBoard(PlayerInfo p, Pose pose, bool grounded, float dip, float dt)
        {
            GameObject go = board.Of(p.netId);
            // Without a worn deck, the cached deck is forgotten so baselines are taken again once
            // one appears.
            Transform d = go == null ? null : go.transform;
            if (d == null) { pose.Board = null; return; }
            // Baselines are taken again whenever the deck object changes.
            if (pose.Board != d)
            {
                pose.Board = d;
                pose.BoardPos = d.localPosition; pose.BoardRot = d.localRotation; pose.BoardScale = d.localScale;
                pose.Tilt = Quaternion.identity;
            }

            Transform t = p.transform;
            Quaternion target = Quaternion.identity;
            if (grounded)
            {
                // The ray starts 0.5 above the feet and reaches 1.5 down along the player's up.
                // The player's own colliders are skipped.
                int n = Physics.RaycastNonAlloc(t.position + t.up * 0.5f, -t.up, groundHits, 1.5f,
                    GameManager.LayerSettings.PlayerGroundableMask, QueryTriggerInteraction.Ignore);
                float dist = float.MaxValue; Vector3 normal = Vector3.zero;
                for (int i = 0; i < n; i++) if (groundHits[i].distance < dist && !groundHits[i].collider.transform.IsChildOf(t))
                { dist = groundHits[i].distance; normal = groundHits[i].normal; }
                // Only ground within about 45 degrees of the player's up (dot above 0.7) tilts the
                // deck. Otherwise the tilt eases back to level.
                if (dist < float.MaxValue && Vector3.Dot(normal, t.up) > 0.7f)
                    target = Quaternion.FromToRotation(Vector3.up, t.InverseTransformDirection(normal));
            }
            pose.Tilt = Quaternion.Slerp(pose.Tilt, target, 1f - Mathf.Exp(-12f * dt));
            // One half sine up to OllieDeg and back over the ollie.
            float jump = 0f;
            if (pose.Ollie >= 0f)
            {
                pose.Ollie += dt;
                jump = pose.Ollie < OllieSeconds ? OllieDeg * Mathf.Sin(Mathf.PI * pose.Ollie / OllieSeconds) : 0f;
                if (pose.Ollie >= OllieSeconds) pose.Ollie = -1f;
            }
            // The deck gets half the body lean, plus the ollie pitch that raises the nose.
            Quaternion r = pose.Tilt * Quaternion.AngleAxis(pose.Lean * 0.5f, Vector3.forward) * Quaternion.AngleAxis(-jump, Vector3.right);
            // Rotate about a pivot behind the deck's own origin so the nose lifts on the ollie.
            Vector3 middle = pose.BoardPos - Vector3.forward * 0.625f;
            // The baseline position is rotated about the pivot, then lowered by 0.05 times the
            // landing dip.
            d.localPosition = middle + r * (pose.BoardPos - middle) - Vector3.up * (0.05f * dip);
            d.localRotation = r * pose.BoardRot;
            float squash, stretch; Juice.Factors(p.netId, out squash, out stretch);
            // Width and length take the squash factor and height takes the stretch factor.
            d.localScale = new Vector3(pose.BoardScale.x * squash, pose.BoardScale.y * stretch, pose.BoardScale.z * squash);
        }

        /// <summary>
        /// Hides the rider's right-hand equipment. Work is redone only when that object changes,
        /// and ShowHeld brings back the previous one first.
        /// </summary>
        static void HideHeld(PlayerInfo p, Pose pose)
        {
            EquipmentSwitcher swap = p.RightHandEquipmentSwitcher;
            GameObject held = swap == null || swap.CurrentEquipment == null ? null : swap.CurrentEquipment.gameObject;
            // A carried object stays visible: it reads as held, not worn.
            if (held != null && Looks.Held(p) != ModItem.None) held = null;
            if (held == pose.HiddenEq) return;
            ShowHeld(pose);
            pose.HiddenEq = held;
            if (held != null) foreach (Renderer r in held.GetComponentsInChildren<Renderer>())
                if (r.enabled) { r.enabled = false; pose.Hidden.Add(r); }
        }

        static void ShowHeld(Pose pose)
        {
            foreach (Renderer r in pose.Hidden) if (r != null) r.enabled = true;
            pose.Hidden.Clear();
            pose.HiddenEq = null;
        }

        static void Restore(Pose pose)
        {
            ShowHeld(pose);
            if (pose.Bones == null) return;
            pose.Bones.localRotation = pose.Rot;
            pose.Bones.localPosition = pose.Pos;
        }

        // ---------------------------------------------------------------- the spot
        public static void Late()
        {
            // First pass: drop poses whose bones are gone, whose ride ended, or whose player left,
            // or every pose when the gate is closed. Each dropped rider is restored.
            drop.Clear();
            foreach (var kv in poses)
                if (kv.Value.Bones == null || !Rt.GateOn || !Effects.IsActive(kv.Key, ModItem.Skateboard)
                    || Game.PlayerByNetId(kv.Key) == null) drop.Add(kv.Key);
            foreach (uint id in drop)
            {
                PlayerInfo gone = Game.PlayerByNetId(id);
                if (gone != null && Rt.GateOn) Game.Vfx(VfxType.SmokePuff, gone.transform.position, Quaternion.LookRotation(Vector3.up));
                Restore(poses[id]);
                poses.Remove(id);
            }
            if (!Rt.GateOn) return;

            // Second pass: pose each skateboard rider, local and remote.
            foreach (Fx f in Effects.All)
            {
                if (f.Item != ModItem.Skateboard) continue;
                PlayerInfo p = Game.PlayerByNetId(f.Player);
                if (p == null || p.BonesParent == null) continue;
                Pose pose;
                // The baseline is taken the first time the effect is seen, before Apply has moved
                // the bones.
                if (!poses.TryGetValue(f.Player, out pose)) poses[f.Player] = pose = new Pose
                {
                    Bones = p.BonesParent, Rot = p.BonesParent.localRotation, Pos = p.BonesParent.localPosition,
                    Stance = StanceDeg, Yaw = p.transform.eulerAngles.y,
                };
                Apply(p, pose);
            }
        }

        public static void Abort()
        {
            // Restores every posed rider and destroys flying boards at once, with no landing
            // smoke.
            foreach (var kv in poses) Restore(kv.Value);
            poses.Clear();
            foreach (Flying f in flying) if (f.Go != null) UnityEngine.Object.Destroy(f.Go);
            flying.Clear();
        }
    }
}
