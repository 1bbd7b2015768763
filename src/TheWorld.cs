/*
 * Runs a timed window in which physics around one user is suspended. OnStart records a Run,
 * snapshots the players already frozen, makes balls and loose items kinematic with their
 * velocities captured, and on the host freezes the other players. While the window runs, Tick
 * hides other frozen players' ice, checks WorldLogic.EndReason, thaws respawning players and
 * rescans for new items every quarter second. Swings reaching held balls arrive through OnSwing
 * and are stored in book instead of being applied. Stop is the single teardown, and it works in
 * this order: thaw, release items, restore balls, release held players, remove the grey effect,
 * then on the host replay the stored swings. All state lives in static fields, and run is null
 * whenever the window is idle.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace SBGItems {
    /// <summary>
    /// Linear and angular velocity captured when a body is held, and written back when it is
    /// released.
    /// </summary>
    internal readonly struct BallVel {
        public readonly Vector3 Linear;
        public readonly Vector3 Angular;
        public BallVel(Vector3 linear, Vector3 angular) { Linear = linear; Angular = angular; }
    }

    /// Everyone else on the map is frozen, and so are the things mid-flight.
    /// Balls hit while held are recorded and replayed only after the window closes.
    internal static class TheWorld {
        /// <summary>
        /// Non-null only while a window is active. Stop clears it before doing anything else.
        /// </summary>
        private static Run run;
        private const float ScanEvery = 0.25f;
        /// <summary>
        /// Unscaled time of the next item scan. HoldItems pushes it ScanEvery seconds ahead each
        /// time it runs.
        /// </summary>
        private static float scanAt;
        private const float ReleaseWait = 2f;
        /// <summary>
        /// Set to now plus ReleaseWait by Stop. Once it has passed, ReleaseHeld lets every held
        /// player go, including players who are still frozen.
        /// </summary>
        private static float releaseBy;

        /// <summary>
        /// Maps each held ball to the velocity it had on entry and to any swing recorded against
        /// it.
        /// </summary>
        private static readonly WorldBook<GolfBall, BallVel, SwingHit> book = new WorldBook<GolfBall, BallVel, SwingHit>();
        /// <summary>
        /// Players this host froze. They are thawed when they respawn or when Stop runs.
        /// </summary>
        private static readonly List<PlayerInfo> frozen = new List<PlayerInfo>();
        private static readonly Dictionary<Rigidbody, BallVel> items = new Dictionary<Rigidbody, BallVel>();
        /// <summary>
        /// Bodies freed early by a swing. Hold skips them so the next scan does not grab them again
        /// until ReleaseItems clears the set.
        /// </summary>
        private static readonly HashSet<Rigidbody> struck = new HashSet<Rigidbody>();
        /// <summary>
        /// Players whose ice is hidden and whose animator is paused. This list can outlive the
        /// window until ReleaseHeld empties it.
        /// </summary>
        private static readonly List<Held> held = new List<Held>();
        /// <summary>
        /// netIds already frozen when the window began. They are left alone and keep their frozen
        /// animation.
        /// </summary>
        private static readonly HashSet<uint> preFrozen = new HashSet<uint>();

        /// <summary>
        /// Speed is the animator speed to restore. Ice lists only the renderers this code disabled,
        /// so only those are turned back on.
        /// </summary>
        private sealed class Held {
            public PlayerInfo P;
            public Animator Anim;
            public FreezeBombIceBlock Block;
            public float Speed = 1f;
            public bool Local;
            public readonly List<Renderer> Ice = new List<Renderer>();
        }

        /// Other players' ice, hidden for the window and shown again when it ends. The game is told
        /// nothing, so it keeps its clock and the ice reappears at whatever remains.
        private static void HoldFrozen(uint user) {
            foreach (PlayerInfo p in Players()) {
                // The user and the pre-frozen players are never held.
                if (p.netId == user || preFrozen.Contains(p.netId)) continue;
                if (p.AsHittable.FrozenState != FrozenState.Frozen) continue;
                Held h = HeldOf(p);
                if (h == null) {
                    h = new Held { P = p, Local = p.isLocalPlayer, Anim = Game.AnimatorOf(p) };
                    // A paused animator is recorded as speed 1, so release does not restore a
                    // pause. For example, a speed of 0.8 is stored as 0.8, while a speed of 0 is
                    // stored as 1.
                    if (h.Anim != null) { h.Speed = h.Anim.speed > 0f ? h.Anim.speed : 1f; h.Anim.speed = 0f; }
                    held.Add(h);
                }
                // A new block replaces the one hidden before; the old one is shown again first.
                FreezeBombIceBlock block = p.AsHittable.IceBlock;
                if (block != null && h.Block != block) {
                    ShowIce(h);
                    h.Block = block;
                    foreach (Renderer r in block.GetComponentsInChildren<Renderer>())
                        if (r.enabled) { r.enabled = false; h.Ice.Add(r); }
                }
                // Only the local player's body is pinned. Release hands it back through
                // Game.SpecialStatePhysics rather than undoing the constraints here.
                if (h.Local && p.Movement != null) {
                    // Pin the local body to position and rotation and stop it while it is held.
                    Rigidbody rb = p.Rigidbody;
                    if (rb != null && !rb.isKinematic) {
                        rb.constraints = RigidbodyConstraints.FreezeAll;
                        rb.linearVelocity = Vector3.zero;
                        rb.angularVelocity = Vector3.zero;
                    }
                }
            }
        }

        /// Releases held players that are gone or no longer frozen; all of them when asked to or
        /// once the release deadline has passed.
        private static void ReleaseHeld(bool all) {
            // Worked out once per call, so every player in this pass is judged against the same
            // deadline.
            bool forced = Time.unscaledTime > releaseBy;
            // The loop runs backwards because entries are removed as it goes.
            for (int i = held.Count - 1; i >= 0; i--) {
                Held h = held[i];
                bool gone = h.P == null;
                // A player is kept only if release is not forced, the player still exists and is
                // still frozen.
                if (!all && !forced && !gone && h.P.AsHittable.FrozenState == FrozenState.Frozen) continue;
                // The entry is removed before Release runs, so a failing release is logged once
                // and never retried.
                held.RemoveAt(i);
                try { Release(h, gone); }
                catch (Exception e) { Safe.Fail("TheWorld.Release", e); }
            }
        }

        private static void Release(Held h, bool gone) {
            ShowIce(h);
            // Speed is restored only if it is still 0, so a speed changed by other code while held
            // is left as it is.
            if (h.Anim != null && h.Anim.speed == 0f) h.Anim.speed = h.Speed;
            if (!gone && h.Local && h.P.Movement != null) Game.SpecialStatePhysics(h.P.Movement);
        }

        private static void ShowIce(Held h) {
            foreach (Renderer r in h.Ice) if (r != null) r.enabled = true;
            h.Ice.Clear();
            // Clearing Block makes HoldFrozen treat the next block it sees for this player as new.
            h.Block = null;
        }

        /// <summary>
        /// Matches a block only while some of its renderers are actually hidden.
        /// </summary>
        private static Held HidingBlock(FreezeBombIceBlock b) {
            foreach (Held h in held)
                if (h.Block == b && h.Ice.Count > 0) return h;
            return null;
        }

        /// <summary>
        /// Turns hidden ice back on before the game handles the returned block, so the block does
        /// not keep renderers disabled by this code.
        /// </summary>
        private static void Pre_IceReturned(FreezeBombIceBlock __instance) {
            if (Rt.Dead) return;
            try {
                Held h = HidingBlock(__instance);
                if (h != null) ShowIce(h);
            } catch (Exception e) { Safe.Fail("TheWorld.Pre_IceReturned", e); }
        }

        /// No break effect is played for ice that is still hidden.
        private static bool Pre_IceBreakVfx(FreezeBombIceBlock __instance) {
            if (Rt.Dead) return true;
            // False suppresses the break effect for a block whose ice is still hidden.
            try { return HidingBlock(__instance) == null; }
            catch (Exception e) { Safe.Fail("TheWorld.Pre_IceBreakVfx", e); return true; }
        }

        /// While the window runs, only the user and players already frozen when it started
        /// get the frozen animation.
        private static bool Pre_SetIsFrozen(PlayerAnimatorIo __instance, bool isFrozen) {
            if (Rt.Dead) return true;
            try {
                Run r = run;
                // Unfreezing, an idle window or a closed gate all pass through unchanged.
                if (!isFrozen || r == null || !Rt.GateOn) return true;
                PlayerInfo p = __instance.GetComponentInParent<PlayerInfo>();
                // False suppresses the frozen animation for anyone who is neither the user nor
                // pre-frozen.
                return p == null || p.netId == r.User || preFrozen.Contains(p.netId);
            } catch (Exception e) { Safe.Fail("TheWorld.Pre_SetIsFrozen", e); return true; }
        }

        /// <summary>
        /// EndAt is network time. Hole lets the window end when the current hole changes. Host is
        /// fixed at start.
        /// </summary>
        private sealed class Run {
            public uint User;
            public double EndAt;
            public int Hole;
            public bool Host;
        }

        /// <summary>
        /// Desaturates the screen with a global volume, unless Ripple.Begin takes over the effect.
        /// </summary>
        internal static class Grey {
            private static GameObject go;
            private static ScriptableObject profile;

            public static void Show(uint user, Vector3 at) {
                if (Ripple.Begin(user, at)) return;
                try { Make(); }
                catch (Exception e) { Safe.Verbose("grey volume failed: " + e.Message); Hide(); }
            }

            /// <summary>
            /// Because Make is never inlined, a failure to load the render pipeline types it uses
            /// surfaces at the call inside Show's try.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static void Make() {
                // Repeated calls reuse the existing volume.
                if (go != null) return;
                go = new GameObject("SBGItems world volume");
                go.hideFlags = HideFlags.DontSave;
                // Kept across scene loads, so only Hide removes it.
                UnityEngine.Object.DontDestroyOnLoad(go);

                VolumeProfile p = ScriptableObject.CreateInstance<VolumeProfile>();
                p.hideFlags = HideFlags.DontSave;
                profile = p;

                Volume v = go.AddComponent<Volume>();
                v.isGlobal = true;
                v.priority = 1600f;
                v.weight = 1f;
                v.sharedProfile = p;
                ColorAdjustments c = p.Add<ColorAdjustments>(false);
                c.saturation.Override(-80f);
            }

            /// <summary>
            /// Ripple.End runs even when no volume was made. Errors during destroy are swallowed,
            /// and both fields are cleared regardless.
            /// </summary>
            public static void Hide() {
                Ripple.End();
                try {
                    if (go != null) UnityEngine.Object.Destroy(go);
                    if (profile != null) UnityEngine.Object.Destroy(profile);
                } catch (Exception) {}
                go = null;
                profile = null;
            }
        }

        // --- lifecycle ---

        public static bool Running { get { return run != null; } }

        /// <summary>
        /// Seconds remaining, clamped at 0. Clients count down one second early. For example, with
        /// EndAt 100 at time 95.5, the host returns 4.5 and a client returns 3.5.
        /// </summary>
        public static float Left() {
            Run r = run;
            return r == null ? 0f : (float)Math.Max(0, (r.EndAt - (r.Host ? 0.0 : 1.0)) - NetworkTime.time);
        }

        /// <summary>
        /// True on the driving range, or when WorldLogic treats the current match state as a live
        /// hole.
        /// </summary>
        private static bool Live() {
            return SingletonBehaviour<DrivingRangeManager>.HasInstance || WorldLogic.HoleLive((int)CourseManager.MatchState);
        }

        public static bool CanStart(uint player) {
            PlayerInfo p = Game.PlayerByNetId(player);
            PlayerMovement m = p == null ? null : p.Movement;
            return WorldLogic.CanStart(run != null, Live(), p != null,
                m != null && (m.IsKnockedOutOrRecovering || m.IsRespawning));
        }

        /// <summary>
        /// Refuses to start while a run, a book or held items remain, meaning the previous window
        /// has not finished tearing down.
        /// </summary>
        public static void OnStart(Fx f) {
            if (run != null || book.Active || items.Count > 0) return;
            try {
                PlayerInfo p = Game.PlayerByNetId(f.Player);
                if (p == null || !Live()) return;
                run = new Run {
                    User = f.Player,
                    EndAt = WorldLogic.EndAt(f.T0, f.Duration, NetworkServer.active),
                    Hole = CourseManager.CurrentHoleGlobalIndex,
                    Host = NetworkServer.active
                };
                // Snapshot of who was frozen at the start. It decides who keeps the frozen
                // animation and whose ice is left visible.
                preFrozen.Clear();
                foreach (PlayerInfo q in Players())
                    if (q.AsHittable.FrozenState == FrozenState.Frozen) preFrozen.Add(q.netId);
                // Num.WorldBalls acts as an on or off switch. The book is begun either way, with
                // an empty list when balls are not held.
                if (Rt.N(Num.WorldBalls) > 0.5f) HoldBalls(); else book.Begin(new List<(GolfBall, BallVel)>());
                HoldItems();
                // Only the host changes players' networked frozen state.
                if (run.Host) FreezePlayers();
                Grey.Show(f.Player, p.transform.position);
                Game.WorldStartSound(p.transform.position);
                Game.Vfx(VfxType.FreezeActivation, p.transform.position);
                Game.Vfx(VfxType.LaunchPawExplosion, p.transform.position + Vector3.up);
                Juice.Flash();
                Juice.Kick(new Vector3(0f, 0f, -0.2f), new Vector3(-0.8f, 0f, 0f), 0.04f, 0.2f);
            } catch (Exception e) { Safe.Fail("TheWorld.OnStart", e); Stop(WorldEnd.Failed); }
        }

        private static void HoldBalls() {
            List<(GolfBall, BallVel)> b = new List<(GolfBall, BallVel)>();
            foreach (GolfBall gb in UnityEngine.Object.FindObjectsByType<GolfBall>(FindObjectsSortMode.None)) {
                Rigidbody rb = gb == null || gb.AsEntity == null ? null : gb.AsEntity.Rigidbody;
                // Kinematic and hidden balls are skipped, so release never turns physics on for
                // them.
                if (rb == null || rb.isKinematic || gb.IsHidden) continue;
                b.Add((gb, new BallVel(rb.linearVelocity, rb.angularVelocity)));
            }
            // Velocities are captured in the list before any ball is made kinematic.
            book.Begin(b);
            // On every client, so the shooter sees the window too and the sim agrees with the host.
            foreach ((GolfBall, BallVel) s in b) s.Item1.AsEntity.Rigidbody.isKinematic = true;
        }

        private static void FreezePlayers() {
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values) {
                PlayerInfo p = conn == null || conn.identity == null ? null : conn.identity.GetComponent<PlayerInfo>();
                // The user is never frozen.
                if (p == null || p.netId == run.User) continue;
                Hittable h = p.AsHittable;
                PlayerMovement m = p.Movement;
                if (m == null) continue;
                int v;
                // Only players that can carry an ice block are frozen.
                if (WorldLogic.HasIceBlock(m.IsRespawning, p.ActiveGolfCartSeat.IsValid(), m.IsVisible)
                        && (v = WorldLogic.FreezeFor((int)h.FrozenState)) >= 0) {
                    // A negative result from WorldLogic.FreezeFor leaves the player untouched.
                    // Only players actually changed go into frozen.
                    h.NetworkfrozenState = (FrozenState)v;
                    frozen.Add(p);
                }
            }
        }

        public static void Tick() {
            Run r = run;
            // When idle, held players are still released once they thaw or the deadline passes.
            if (r == null) { if (held.Count > 0) ReleaseHeld(false); return; }
            // Other frozen players' ice stays hidden for as long as the window runs.
            HoldFrozen(r.User);
            PlayerInfo p = Game.PlayerByNetId(r.User);
            PlayerMovement m = p == null ? null : p.Movement;
            // Knocked-out or respawning status only ends the window on the host.
            WorldEnd why = WorldLogic.EndReason(NetworkTime.time, r.EndAt, p != null,
                r.Host && m != null && (m.IsKnockedOutOrRecovering || m.IsRespawning),
                CourseManager.CurrentHoleGlobalIndex == r.Hole, Live(), Rt.GateOn, Rt.Dead);
            if (why != WorldEnd.None) { Stop(why); return; }
            // Respawning players are thawed on the host only, matching FreezePlayers.
            if (r.Host) ThawRespawned();
            if (Time.unscaledTime >= scanAt) HoldItems();
            KeepItems();
        }

        private static void HoldItems() {
            scanAt = Time.unscaledTime + ScanEvery;
            // Items spawned late in the window are picked up by the next scan.
            foreach (PhysicalItem pi in UnityEngine.Object.FindObjectsByType<PhysicalItem>(FindObjectsSortMode.None))
                Hold(pi == null || pi.AsEntity == null ? null : pi.AsEntity.Rigidbody);
            // The weapons are not PhysicalItems, so they are held by their own bodies.
            foreach (FreezeBomb b in UnityEngine.Object.FindObjectsByType<FreezeBomb>(FindObjectsSortMode.None))
                Hold(b == null ? null : b.GetComponent<Rigidbody>());
            foreach (Rocket r in UnityEngine.Object.FindObjectsByType<Rocket>(FindObjectsSortMode.None))
                Hold(r == null ? null : r.GetComponent<Rigidbody>());
            foreach (ThrownUsedItem t in ThrownUsedItem.ActiveInstances)
                Hold(t == null ? null : t.Rigidbody);
        }

        private static void Hold(Rigidbody rb) {
            // Already-kinematic bodies are never captured, so release cannot wrongly set them to
            // non-kinematic.
            if (rb == null || rb.isKinematic || items.ContainsKey(rb) || struck.Contains(rb)) return;
            items[rb] = new BallVel(rb.linearVelocity, rb.angularVelocity);
            rb.isKinematic = true;
        }

        private static void KeepItems() {
            // Re-asserts kinematic on every tick in case anything cleared it. Destroyed bodies are
            // skipped.
            foreach (Rigidbody rb in items.Keys)
                if (rb != null && !rb.isKinematic) rb.isKinematic = true;
        }

        private static bool HoldsItem(Component c) {
            // Quick exit when nothing is held.
            if (items.Count == 0) return false;
            Rigidbody rb = c.GetComponent<Rigidbody>();
            return rb != null && items.ContainsKey(rb);
        }

        private static void ReleaseItems() {
            List<KeyValuePair<Rigidbody, BallVel>> all =
                new List<KeyValuePair<Rigidbody, BallVel>>(items);
            // The dictionary is copied and cleared first, so the release works from a fixed list.
            // Destroyed bodies are skipped.
            items.Clear();
            struck.Clear();
            WorldLogic.RunAll(all, kv => { if (kv.Key != null) FreeItem(kv.Key, kv.Value); },
                (kv, e) => Safe.Fail("TheWorld.ReleaseItem", e));
        }

        private static void FreeItem(Rigidbody rb, BallVel v) {
            rb.isKinematic = false;
            rb.linearVelocity = v.Linear;
            rb.angularVelocity = v.Angular;
        }

        // Held weapons skip their own fixed update.
        private static bool Pre_FreezeBombFixed(FreezeBomb __instance) {
            if (Rt.Dead) return true;
            // False skips the weapon's own fixed update while its body is held.
            try { return !HoldsItem(__instance); }
            catch (Exception e) { Safe.Fail("TheWorld.Pre_FreezeBombFixed", e); return true; }
        }

        private static bool Pre_RocketFixed(Rocket __instance) {
            if (Rt.Dead) return true;
            try { return !HoldsItem(__instance); }
            catch (Exception e) { Safe.Fail("TheWorld.Pre_RocketFixed", e); return true; }
        }

        private static void ThawRespawned() {
            for (int i = frozen.Count - 1; i >= 0; i--) {
                PlayerInfo p = frozen[i];
                // Entries for destroyed players are pruned. Respawning players are thawed and
                // dropped.
                if (p == null) frozen.RemoveAt(i);
                else if (p.Movement != null && p.Movement.IsRespawning) { Thaw(p); frozen.RemoveAt(i); }
            }
        }

        private static void Thaw(PlayerInfo p) {
            Hittable h = p.AsHittable;
            // WorldLogic.ShouldThaw decides, from the current state, whether this player is set
            // back to not frozen.
            if (WorldLogic.ShouldThaw((int)h.FrozenState)) h.NetworkfrozenState = FrozenState.NotFrozen;
        }

        // --- hooks ---

        /// A ball held by the window takes no swing: the hit is recorded and replayed once the
        /// window closes. A held item that is struck is let go with its captured velocity.
        public static bool OnSwing(Hittable target, PlayerGolfer hitter, in SwingHit hit, ref float power) {
            // A struck held item is freed with the velocity it had when captured. Returning false
            // lets the swing apply to the now-moving body.
            Entity te = target.AsEntity;
            Rigidbody trb = te == null ? null : te.Rigidbody;
            BallVel v;
            if (trb != null && items.TryGetValue(trb, out v)) {
                items.Remove(trb);
                struck.Add(trb);
                FreeItem(trb, v);
                return false;
            }
            GolfBall ball = te == null ? null : te.AsGolfBall;
            // Swings on any other target are not claimed.
            if (ball == null || !book.Holds(ball)) return false;
            book.Record(ball, hit);
            // Claims the hit, so the ball stays held until Stop replays the recorded swing.
            return true;
        }

        /// <summary>
        /// Runs after the game's physics update and forces held balls back to kinematic.
        /// </summary>
        private static void Post_UpdatePhysics(GolfBall __instance) {
            if (Rt.Dead) return;
            try {
                if (!book.Holds(__instance)) return;
                Rigidbody rb = __instance.AsEntity.Rigidbody;
                if (rb != null) rb.isKinematic = true;
            } catch (Exception e) { Safe.Fail("TheWorld.Post_UpdatePhysics", e); }
        }

        private static bool Pre_OnFixedBUpdate(GolfBall __instance) {
            if (Rt.Dead) return true;
            // False skips the fixed update of held balls.
            try { return !book.Holds(__instance); }
            catch (Exception e) { Safe.Fail("TheWorld.Pre_OnFixedBUpdate", e); return true; }
        }

        // --- shared ---

        private static IEnumerable<PlayerInfo> Players() {
            // Yields the local player first, then each remote player that is not null.
            PlayerInfo local = GameManager.LocalPlayerInfo;
            if (local != null) yield return local;
            List<PlayerInfo> remotes = GameManager.RemotePlayers;
            if (remotes != null) foreach (PlayerInfo p in remotes) if (p != null) yield return p;
        }

        private static Held HeldOf(PlayerInfo p) {
            foreach (Held h in held) if (h.P == p) return h;
            return null;
        }

        // --- release and end ---

        /// Puts the world together in one place: thaws, releases, the visual end and the replayed
        /// swings. Every path comes through here, so RestoreBall is never called twice for one ball.
        public static void Stop(WorldEnd why) {
            Run r = run;
            // Cleared first, so Running reads false and Tick stops the moment teardown begins.
            run = null;

            // Nothing is left to undo, so a second Stop call does nothing.
            if (r == null && !book.Active && items.Count == 0) return;

            // Replays and the host end need a run started as host and a server that is still
            // active.
            bool host = r != null && r.Host && NetworkServer.active;

            Effects.RemoveWorld();

            // Frozen players are thawed first, then held items and balls are released.
            List<PlayerInfo> snapshot = new List<PlayerInfo>(frozen);
            frozen.Clear();
            WorldLogic.RunAll(snapshot, p => { if (p != null) Thaw(p); },
                (p, e) => Safe.Fail("TheWorld.Thaw", e));

            ReleaseItems();

            List<WorldBook<GolfBall, BallVel, SwingHit>.Entry> done = book.End();
            // If restoring a ball fails, it is forced back to non-kinematic so it does not stay
            // frozen.
            WorldLogic.RunAll(done, b => RestoreBall(b, WorldLogic.ActionFor(b.HasHit, why)),
                (b, e) => { ForceFree(b.Ball); Safe.Fail("TheWorld.RestoreBall", e); });

            // Players still frozen are released by Tick once they thaw, or all at once after
            // ReleaseWait seconds.
            releaseBy = Time.unscaledTime + ReleaseWait;
            // These end reasons release every held player immediately.
            try { ReleaseHeld(why == WorldEnd.Dead || why == WorldEnd.Disconnected || why == WorldEnd.GateOff); }
            catch (Exception e) { Safe.Fail("TheWorld.ReleaseHeld", e); }

            Grey.Hide();
            if (r != null) EndSound(r.User);
            if (host && Rt.GateOn) {
                try { Effects.HostEnd(ModItem.TheWorld, r.User); }
                catch (Exception e) { Safe.Fail("TheWorld.HostEnd", e); }
            }
            // Replays run after the balls are restored and skip balls that have since been
            // destroyed.
            if (host && WorldLogic.ReplayHits(why))
                WorldLogic.RunAll(done, b => { if (b.HasHit && b.Ball != null) Game.ReplaySwing(b.Hit); },
                    (b, e) => Safe.Fail("TheWorld.Replay", e));
        }

        private static void EndSound(uint user) {
            try {
                PlayerInfo p = Game.PlayerByNetId(user);
                if (p != null) { Game.WorldEndSound(p.transform.position); Game.Vfx(VfxType.FreezeBreak, p.transform.position); }
            } catch (Exception) {}
        }

        /// Brings the ball's physics back; when the rule says so, the velocity captured at
        /// activation is restored.
        private static void RestoreBall(WorldBook<GolfBall, BallVel, SwingHit>.Entry b, BallAction a) {
            GolfBall ball = b.Ball;
            if (ball == null) return;
            Game.UpdateBallPhysics(ball);
            Rigidbody rb = ball.AsEntity.Rigidbody;
            if (rb == null || rb.isKinematic) return;
            if (a == BallAction.Replay) { rb.linearVelocity = b.State.Linear; rb.angularVelocity = b.State.Angular; }
        }

        /// <summary>
        /// Fallback used when RestoreBall throws. It makes a visible ball's body non-kinematic
        /// again and swallows any error.
        /// </summary>
        private static void ForceFree(GolfBall ball) {
            try { if (ball != null && !ball.IsHidden && ball.AsEntity.Rigidbody != null) ball.AsEntity.Rigidbody.isKinematic = false; }
            catch (Exception) {}
        }

        /// Ends a running window at once.
        public static void Abort() {
            // The Dead reason releases every held player at once. Exceptions are swallowed.
            if (run == null && !book.Active && items.Count == 0) return;
            try { Stop(WorldEnd.Dead); }
            catch (Exception) {}
        }
    }
}
