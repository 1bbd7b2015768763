/*
 * Turns a landmine spawned through the gum item into sticky gum that never explodes and instead
 * catches golfers and moving balls and slings them back towards itself. Harmony patches on the
 * inventory, landmine and mine effects reroute planting into a toss, arm the new mine at once and
 * swap its explosion for Pop. On the host, sets and dictionaries keyed by Landmine track each
 * gum's catches, and GumSling and GumMark messages go to every client. Clients keep netId-keyed
 * state to redraw marked mines as gum, draw the strands and sling the local golfer. Tick drives
 * all per-frame work in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SBGItems
{
    // A landmine spawned through the gum item: it sticks where it lands, catches up to two golfers or balls
    // within its radius and slings them back towards itself on a stretchy strand.
    internal static class Gum
    {
        /// <summary>
        /// Distance beyond the catch rim, never negative; with a radius of 3, a point 4.5 from the
        /// centre gives 1.5 and any point inside gives 0. The sling steps and the strand snap test
        /// measure stretch with it.
        /// </summary>
        private static float Out (float fromCentre)
        {
            return Mathf.Max(0f, fromCentre - CatchRadius());
        }

        /// <summary>
        /// The larger of the tuned gum radius and the game's landmine detection range plus one;
        /// with a tuned 2 and a detection range of 3 this gives 4, and with no item settings only
        /// the tuned value counts.
        /// </summary>
        private static float CatchRadius ()
        {
            ItemSettings s = GameManager.ItemSettings;

            return Mathf.Max(Rt.N(Num.GumRadius), s == null ? 0f : s.LandmineDetectionRange + 1f);
        }
        /// <summary>
        /// Set by Pre_CmdSpawnLandmine only when the use hash belongs to a gum use and cleared by
        /// the finalizer, so Post_ServerInitialize arms only the mine made inside that call.
        /// </summary>
        private static bool spawning;
        /// <summary>
        /// Host-side live gums, thrown or planted, that Pop handles instead of an explosion.
        /// </summary>
        private static readonly HashSet<Landmine> gums = new HashSet<Landmine>();
        /// <summary>
        /// Gums and gumballs already announced with GumMark; HostMarks adds each one once.
        /// </summary>
        private static readonly HashSet<Landmine> marked = new HashSet<Landmine>();
        private static readonly List<Landmine> dead = new List<Landmine>();
        /// <summary>
        /// NetIds caught by the current Pop, reused for each broadcast.
        /// </summary>
        private static readonly List<uint> victims = new List<uint>();
        /// <summary>
        /// Time each gum was armed, used for the owner's grace period.
        /// </summary>
        private static readonly Dictionary<Landmine, float> born = new Dictionary<Landmine, float>();
        /// <summary>
        /// Catches each gum has left; a gum starts with 2 and is destroyed at 0.
        /// </summary>
        private static readonly Dictionary<Landmine, int> left = new Dictionary<Landmine, int>();
        /// <summary>
        /// NetIds each gum has already caught, so no golfer or ball is caught twice by the same
        /// gum.
        /// </summary>
        private static readonly Dictionary<Landmine, HashSet<uint>> done = new Dictionary<Landmine, HashSet<uint>>();
        /// <summary>
        /// A catch candidate: Ball stays null for golfers and holds the ball's sling for balls.
        /// </summary>
        private sealed class Cand { public uint Id; public Caught Ball; }
        /// <summary>
        /// cands and dists are parallel, so index i in dists names candidate i.
        /// </summary>
        private static readonly List<Cand> cands = new List<Cand>();
        private static readonly List<float> dists = new List<float>();
        /// <summary>
        /// Seconds after arming during which the owner and all balls are ignored.
        /// </summary>
        private const float OwnerGraceSeconds = 1.5f;
        /// <summary>
        /// Delegates bound once by reflection to the game's private methods.
        /// </summary>
        private static Action<Landmine> cancelArming;
        private static Func<PlayerInventory, IEnumerator> toss;
        /// <summary>
        /// A ball held on a strand: From is the gum position and S its sling state.
        /// </summary>
        private sealed class Caught { public GolfBall Ball; public Vector3 From; public Sling S; }
        /// <summary>
        /// Cached scene balls, refreshed at most every half second by Balls.
        /// </summary>
        private static readonly List<GolfBall> balls = new List<GolfBall>();
        private static float ballsAt;
        /// <summary>
        /// Copy of gums to iterate, since Pop can destroy a gum and change the set.
        /// </summary>
        private static readonly List<Landmine> scan = new List<Landmine>();
        private static float watchAt;
        /// <summary>
        /// caught holds balls being carried and stepped by StepBalls; found is scratch filled by
        /// FindBalls.
        /// </summary>
        private static readonly List<Caught> caught = new List<Caught>();
        private static readonly List<Caught> found = new List<Caught>();
        /// <summary>
        /// Ball tuning: BallTouch is how close a ball must come to pop a gum, and the others scale
        /// the golfer's stretch, sling speed and lift for balls, plus the reach used by loose
        /// gumballs.
        /// </summary>
        private const float BallTouch = 1.2f;
        private const float BallStretch = 0.6f;
        private const float BallSling = 0.8f;
        private const float BallUp = 0.6f;
        private const float BallReach = 1.6f;
        /// <summary>
        /// The local golfer's own sling and the gum position it pulls towards.
        /// </summary>
        private static Sling sling;
        private static Vector3 slingFrom;
        private const float SplatSize = 0.7f;
        private const float BallSize = 0.3f;
        private const float HeldBall = 0.24f;
        private const float HeldSeconds = 0.25f;
        private const float SnapSeconds = 0.35f;
        private const int StrandPoints = 12;

        /// <summary>
        /// A dropped gumball; HitAt stays -1 until someone swings at it, and Catch is the first
        /// other golfer it struck.
        /// </summary>
        private sealed class Loose { public uint Hitter; public uint Catch; public float HitAt = -1f; }
        private static readonly Dictionary<Landmine, Loose> loose = new Dictionary<Landmine, Loose>();
        private static readonly List<Landmine> looseScan = new List<Landmine>();
        /// <summary>
        /// Parallel lists for one homing choice; index i in each refers to homingPlayers[i].
        /// </summary>
        private static readonly List<float> homingX = new List<float>();
        private static readonly List<float> homingZ = new List<float>();
        private static readonly List<bool> homingExcluded = new List<bool>();
        private static readonly List<PlayerInfo> homingPlayers = new List<PlayerInfo>();
        /// <summary>
        /// Marked netIds not yet spawned on this client, retried until the deadline.
        /// </summary>
        private static readonly List<(uint netId, float deadline)> pending = new List<(uint netId, float deadline)>();
        /// <summary>
        /// Client-side netIds drawn as gum, the subset marked as gumballs, and each one's visual
        /// with whether it is a splat.
        /// </summary>
        private static readonly HashSet<uint> tinted = new HashSet<uint>();
        private static readonly HashSet<uint> balled = new HashSet<uint>();
        private static readonly Dictionary<uint, (GameObject go, bool splat)> vis = new Dictionary<uint, (GameObject go, bool splat)>();
        /// <summary>
        /// Scratch for raycasts; fitPts holds eight rim hits plus the centre point.
        /// </summary>
        private static readonly RaycastHit[] restHits = new RaycastHit[8];
        private static readonly Vector3[] restDirs = { Vector3.down, Vector3.forward, Vector3.back, Vector3.left, Vector3.right, Vector3.up };
        private static readonly Vector3[] fitPts = new Vector3[9];

        /// <summary>
        /// As a Harmony prefix, while the current use is the gum this returns the game's toss
        /// routine as the result and skips planting; on any error it returns true so planting runs
        /// as usual.
        /// </summary>
        private static bool Pre_PlantLandmineRoutine(PlayerInventory __instance, ref IEnumerator __result)
        {
            if (Rt.Dead) return true;

            try
            {
                if (!Rt.GateOn || Use.Current != ModItem.Gum) return true;

                // Bound once and reused for every later toss.
                if (toss == null) toss = (Func<PlayerInventory, IEnumerator>) Delegate.CreateDelegate(typeof(Func<PlayerInventory, IEnumerator>), AccessTools.Method(typeof(PlayerInventory), "TossLandmineRoutine"));

                __result = toss(__instance);

                return false;
            }
            catch (Exception e) { Safe.Fail("Gum.Pre_PlantLandmineRoutine", e); return true; }
        }

        /// <summary>
        /// Decides before the spawn command runs whether the mine it makes is a gum.
        /// </summary>
        private static void Pre_CmdSpawnLandmine(PlayerInventory __instance, ulong itemUseHash)
        {
            if (Rt.Dead) return;

            // Give.ModUses maps a use hash to the inventory and mod item; any other hash or item
            // leaves spawning false.
            try { spawning = Rt.GateOn && Give.ModUses.TryGetValue(itemUseHash, out (PlayerInventory u, ModItem i) g) && g.i == ModItem.Gum; }
            catch (Exception e) { spawning = false; Safe.Fail("Gum.Pre_CmdSpawnLandmine", e); }
        }

        /// <summary>
        /// Clears spawning before the Dead check, so the flag is reset even when the mod is shut
        /// down and cannot leak into a later, ordinary mine.
        /// </summary>
        private static void Fin_CmdSpawnLandmine()
        {
            spawning = false;
            if (Rt.Dead) return;

            try { spawning = false; } catch (Exception e) { Safe.Fail("Gum.Fin_CmdSpawnLandmine", e); }
        }

        /// <summary>
        /// Arms the mine only while spawning is set, that is, during a gum's spawn command.
        /// </summary>
        private static void Post_ServerInitialize(Landmine __instance)
        {
            if (Rt.Dead) return;

            try
            {
                if (!spawning) return;

                Arm(__instance);

                Safe.Verbose("gum spawned, armed, owner " + (__instance.Owner == null ? 0u : __instance.Owner.netId));
            }
            catch (Exception e) { Safe.Fail("Gum.Post_ServerInitialize", e); }
        }

        /// <summary>
        /// Registers a gum with two catches and a fresh birth time, cancels the game's arming
        /// delay, forces it Armed and blocks pickup; StepLoose reuses it when a gumball comes to
        /// rest.
        /// </summary>
        private static void Arm (Landmine lm)
        {
            gums.Add(lm);
            born[lm] = Time.time;
            left[lm] = 2;

            if (cancelArming == null) cancelArming = (Action<Landmine>) Delegate.CreateDelegate(typeof(Action<Landmine>), AccessTools.Method(typeof(Landmine), "ServerCancelArming"));
            cancelArming(lm);
            lm.NetworkarmingState = LandmineArmState.Armed;
            lm.AsEntity.AsItem.SetIsPickupSuppressed(true);
        }

        /// <summary>
        /// On the server, gums Pop instead of exploding and loose gumballs do nothing; other mines
        /// explode as usual. On error it returns !mine, so a known gum still never explodes.
        /// </summary>
        private static bool Pre_ServerExplode(Landmine __instance)
        {
            if (Rt.Dead) return true;

            bool mine = false;

            try
            {
                mine = Rt.GateOn && NetworkServer.active && gums.Contains(__instance);
                // A loose gumball never explodes; StepLoose alone decides what it catches.
                if (!mine && Rt.GateOn && NetworkServer.active && loose.ContainsKey(__instance)) { mine = true; return false; }
                if (!mine) return true;

                Pop(__instance); // a gum never explodes; it catches what is about it, if anything
                return false;
            }
            catch (Exception e) { Safe.Fail("Gum.Pre_ServerExplode", e); return !mine; }
        }

        // Catches the nearest golfers and moving balls in reach; returns whether anything was caught.
        private static bool Pop (Landmine __instance)
        {
            // A destroyed or frozen gum catches nothing and returns false, leaving its state
            // unchanged.
            Entity e = __instance.AsEntity;
            if (e.IsDestroyed || e.AsHittable.FrozenState == FrozenState.Frozen) return false;

            Vector3 p = __instance.transform.position;
            // 0 stands for no owner, which no golfer's netId matches, so grace then skips no one.
            uint o = __instance.Owner == null || __instance.Owner.PlayerInfo == null ? 0u : __instance.Owner.PlayerInfo.netId;
            bool grace = born.TryGetValue(__instance, out float at) && Time.time - at < OwnerGraceSeconds;
            // A gum with no entry in left, such as one armed by another route, gets the default
            // two catches.
            if (!left.TryGetValue(__instance, out int n)) n = 2;
            done.TryGetValue(__instance, out HashSet<uint> hit);
            float radius = CatchRadius();

            cands.Clear(); dists.Clear();

            foreach (NetworkConnectionToClient c in Net.Matched)
            {
                PlayerInfo info = c.identity == null ? null : c.identity.GetComponent<PlayerInfo>();
                if (info == null) continue;

                // During grace the owner is passed over, and already caught netIds are always
                // skipped.
                if (grace && info.netId == o) continue;
                if (hit != null && hit.Contains(info.netId)) continue;

                Vector3 d = info.transform.position - p;

                if (!AuraLogic.InRange(d.x, d.y, d.z, radius)) continue;

                cands.Add(new Cand { Id = info.netId });
                dists.Add(d.magnitude);
            }

            // Balls count only after grace, so a fresh gum never takes a ball near the owner.
            if (!grace)
            {
                FindBalls(p, radius);

                foreach (Caught b in found)
                {
                    if (hit != null && hit.Contains(b.Ball.netId)) continue;

                    cands.Add(new Cand { Id = b.Ball.netId, Ball = b });
                    dists.Add((b.Ball.transform.position - p).magnitude);
                }
            }

            // Nothing in range: no catch is spent and done is left untouched.
            if (cands.Count == 0) return false;

            victims.Clear();

            if (hit == null) done[__instance] = hit = new HashSet<uint>();

            // GumLogic.Nearest is given the distances and the catches left, and the indices it
            // returns pick the victims.
            foreach (int i in GumLogic.Nearest(dists, n))
            {
                victims.Add(cands[i].Id);
                hit.Add(cands[i].Id);
                // Caught balls join caught so StepBalls carries them on the host; golfers are
                // moved by their own clients after the broadcast.
                if (cands[i].Ball != null) caught.Add(cands[i].Ball);
            }

            // With 2 left and one golfer caught, 1 remains and the gum stays; a later Pop catching
            // one more brings it to 0 and destroys it.
            n -= victims.Count;
            left[__instance] = n;

            Safe.Verbose("gum caught " + victims.Count + ", " + n + " left, radius " + radius.ToString("0.0"));
            // Every client gets the position and victim netIds; the last flag is whether the gum
            // is still there.
            Net.Broadcast(Proto.GumSling(p.x, p.y, p.z, victims.ToArray(), n > 0));

            if (n <= 0) e.DestroyEntity();

            return true;
        }

        /// <summary>
        /// Scene search capped at twice a second; callers must skip null entries because balls can
        /// be destroyed between refreshes.
        /// </summary>
        private static List<GolfBall> Balls ()
        {
            if (Time.time > ballsAt)
            {
                ballsAt = Time.time + 0.5f;
                balls.Clear();
                balls.AddRange(Object.FindObjectsByType<GolfBall>(FindObjectsSortMode.None));
            }

            return balls;
        }

        // A resting gum pops as soon as a golfer or a ball comes onto it.
        private static void WatchBalls ()
        {
            if (gums.Count == 0 || Time.time < watchAt) return;
            watchAt = Time.time + 0.05f;

            scan.Clear(); scan.AddRange(gums);
            ItemSettings s = GameManager.ItemSettings;
            // Squared speed limit from the item settings, 4 when settings are missing.
            float arm = s == null ? 4f : s.LandmineTossingMaxArmSpeedSquared;

            foreach (Landmine g in scan)
            {
                if (g == null) continue;
                Rigidbody rb = g.AsEntity.Rigidbody;

                // A kinematic body counts as at rest whatever its velocity.
                if (rb != null && !rb.isKinematic && rb.linearVelocity.sqrMagnitude > arm) continue;

                Vector3 p = g.transform.position;

                if (PlayerOn(g, p)) { Pop(g); continue; }

                foreach (GolfBall ball in Balls())
                {
                    if (ball == null || ball.IsHidden) continue;
                    if ((ball.transform.position - p).sqrMagnitude > BallTouch * BallTouch) continue;

                    if (Pop(g)) break;
                }
            }
        }

        /// <summary>
        /// Uses the same owner-grace and already-caught filters as Pop, so true here means Pop
        /// would find a golfer.
        /// </summary>
        private static bool PlayerOn (Landmine g, Vector3 at)
        {
            uint o = g.Owner == null || g.Owner.PlayerInfo == null ? 0u : g.Owner.PlayerInfo.netId;
            bool grace = born.TryGetValue(g, out float t) && Time.time - t < OwnerGraceSeconds;
            done.TryGetValue(g, out HashSet<uint> hit);
            float radius = CatchRadius();

            foreach (NetworkConnectionToClient c in Net.Matched)
            {
                PlayerInfo info = c.identity == null ? null : c.identity.GetComponent<PlayerInfo>();
                if (info == null) continue;

                if (grace && info.netId == o) continue;
                if (hit != null && hit.Contains(info.netId)) continue;

                Vector3 d = info.transform.position - at;

                if (AuraLogic.InRange(d.x, d.y, d.z, radius)) return true;
            }

            return false;
        }

        // Every moving ball in reach, each with its own sling started from its current velocity.
        private static void FindBalls (Vector3 pos, float radius)
        {
            found.Clear();

            foreach (GolfBall ball in Balls())
            {
                Rigidbody rb = ball == null || ball.AsEntity == null ? null : ball.AsEntity.Rigidbody;
                if (rb == null || rb.isKinematic || ball.IsHidden) continue;

                Vector3 d = ball.transform.position - pos;
                if (!AuraLogic.InRange(d.x, d.y, d.z, radius)) continue;

                Vector3 v = rb.linearVelocity;
                Caught c = new Caught { Ball = ball, From = pos };

                c.S.Start(Time.timeAsDouble, v.x, v.z, d.x, d.z);

                found.Add(c);
            }
        }

        // Host only: carries each caught ball on its strand, then flings it.
        private static void StepBalls ()
        {
            for (int i = caught.Count - 1; i >= 0; --i)
            {
                Caught c = caught[i];
                Rigidbody rb = c.Ball == null || c.Ball.AsEntity == null ? null : c.Ball.AsEntity.Rigidbody;
                bool gone = rb == null || rb.isKinematic || c.Ball.IsHidden || !Rt.GateOn || !NetworkServer.active;

                switch (c.S.Step(Time.timeAsDouble, Out(Flat((c.Ball == null ? c.From : c.Ball.transform.position - c.From))), Rt.N(Num.GumStretch) * BallStretch, gone))
                {
                    case SlingStep.Carry:
                        // Carry replaces only the horizontal velocity, so gravity and bounces keep
                        // working on y.
                        rb.linearVelocity = new Vector3(c.S.CarryX, rb.linearVelocity.y, c.S.CarryZ);
                        break;
                    case SlingStep.Fire:
                        // Balls fly at 0.8 of the golfer's sling speed and 0.6 of its lift, then
                        // leave the list.
                        float s = Rt.N(Num.GumSlingSpeed) * BallSling;
                        rb.linearVelocity = new Vector3(c.S.ImpulseX(s), Rt.N(Num.GumSlingUp) * BallUp, c.S.ImpulseZ(s));
                        caught.RemoveAt(i);
                        break;
                    default:
                        caught.RemoveAt(i);
                        break;
                }
            }
        }

        /// <summary>
        /// A dropped gum landmine becomes a loose gumball, tracked with no hitter yet and with
        /// pickup blocked.
        /// </summary>
        public static void HostDropped (PhysicalItem item)
        {
            if (!item.TryGetComponent<Landmine>(out Landmine lm)) return;

            loose[lm] = new Loose();
            item.SetIsPickupSuppressed(true);

            Safe.Verbose("gum dropped: a gumball");
        }

        // Host only: a swing at a loose gumball records the hitter and, if nothing else is homed on, aims it at the nearest golfer ahead.
        public static void OnSwing (Hittable target, PlayerGolfer hitter, Vector3 dir, ref Hittable homing)
        {
            if (loose.Count == 0 || !NetworkServer.active || hitter == null || target == null || hitter.PlayerInfo == null) return;

            Landmine lm = target.GetComponent<Landmine>();
            if (lm == null || !loose.TryGetValue(lm, out Loose l)) return;

            l.Hitter = hitter.PlayerInfo.netId;
            l.HitAt = Time.time;
            l.Catch = 0u;

            if (homing != null) return;

            homingX.Clear(); homingZ.Clear(); homingExcluded.Clear(); homingPlayers.Clear();
            Vector3 b = target.transform.position;

            foreach (NetworkConnectionToClient c in Net.Matched)
            {
                PlayerInfo info = c.identity == null ? null : c.identity.GetComponent<PlayerInfo>();
                if (info == null) continue;

                Vector3 d = info.transform.position - b;
                homingPlayers.Add(info); homingX.Add(d.x); homingZ.Add(d.z);
                // The hitter and golfers with no movement or knocked out are offered but excluded
                // from homing, keeping indices in line with homingPlayers.
                homingExcluded.Add(info.netId == l.Hitter || info.Movement == null || info.Movement.IsKnockedOutOrRecovering);
            }

            int i = GumLogic.HomingTarget(dir.x, dir.z, homingX, homingZ, homingExcluded);
            // A negative index means no golfer qualifies and homing stays null.
            if (i >= 0) homing = homingPlayers[i].AsHittable;

            Safe.Verbose("gumball hit, homing " + (i >= 0 ? homingPlayers[i].netId.ToString() : "none"));
        }

        /// <summary>
        /// When a loose gumball strikes a golfer, the first victim who is not the hitter is kept
        /// for StepLoose; returning false skips the game's own projectile hit for every golfer it
        /// strikes.
        /// </summary>
        private static bool Pre_HitWithSwingProjectile(Hittable __instance, Hittable hitter)
        {
            if (Rt.Dead) return true;

            try
            {
                if (!Rt.GateOn || !NetworkServer.active || loose.Count == 0 || hitter == null || __instance == null || !__instance.AsEntity.IsPlayer) return true;

                Landmine lm = hitter.GetComponent<Landmine>();
                if (lm == null || !loose.TryGetValue(lm, out Loose l)) return true;

                uint victim = __instance.AsEntity.PlayerInfo.netId;
                if (l.Catch == 0u && victim != l.Hitter) l.Catch = victim;

                return false;
            }
            catch (Exception e) { Safe.Fail("Gum.Pre_HitWithSwingProjectile", e); return true; }
        }

        // A hit gumball catches the golfer it struck or one it flies close to; once it comes to rest it becomes a floor gum.
        private static void StepLoose ()
        {
            if (loose.Count == 0) return;

            looseScan.Clear(); looseScan.AddRange(loose.Keys);
            ItemSettings s = GameManager.ItemSettings;
            float stop = s == null ? 4f : s.LandmineTossingMaxArmSpeedSquared;

            foreach (Landmine lg in looseScan)
            {
                if (lg == null || lg.AsEntity.IsDestroyed)
                {
                    loose.Remove(lg);
                    continue;
                }

                Loose info = loose[lg];
                if (info.HitAt < 0f) continue;

                Vector3 at = lg.transform.position;

                PlayerInfo hit = null;

                foreach (NetworkConnectionToClient c in Net.Matched)
                {
                    PlayerInfo info2 = c.identity == null ? null : c.identity.GetComponent<PlayerInfo>();
                    if (info2 == null || info2.netId == info.Hitter) continue;

                    // Distance is taken from a point one unit above the golfer's feet; BallReach
                    // 1.6 means within about 2.56 squared.
                    if (info2.netId != info.Catch && (info2.transform.position + Vector3.up - at).sqrMagnitude >= BallReach * BallReach) continue;

                    hit = info2;
                    break;
                }

                if (hit != null)
                {
                    Vector3 q = hit.transform.position;

                    Safe.Verbose("gumball caught player " + hit.netId);
                    // A single catch, sent with the flag false, so clients build a splat at the
                    // golfer rather than keep a gum.
                    Net.Broadcast(Proto.GumSling(q.x, q.y, q.z, new[] { hit.netId }, false));

                    loose.Remove(lg);
                    lg.AsEntity.DestroyEntity();
                    continue;
                }

                Rigidbody rb = lg.AsEntity.Rigidbody;

                if (Time.time - info.HitAt > 0.5f && lg.AsEntity.AsHittable.SwingProjectileState == SwingProjectileState.NotBeingHit && rb != null && rb.linearVelocity.sqrMagnitude < stop)
                {
                    loose.Remove(lg);
                    Arm(lg);
                    rb.linearVelocity = rb.angularVelocity = Vector3.zero;
                    lg.NetworkisPlanted = true;
                    // Unmarking lets HostMarks announce it again, now as a floor gum and not a
                    // ball.
                    marked.Remove(lg);

                    Safe.Verbose("gumball landed: a floor gum");
                }
            }
        }

        /// <summary>
        /// Planting can re-enable pickup, so it is blocked again, and a tinted mine's visual is
        /// rebuilt so it turns into a splat.
        /// </summary>
        private static void Post_OnIsPlantedChanged(Landmine __instance)
        {
            if (Rt.Dead) return;

            try
            {
                if (__instance != null && Rt.GateOn && (gums.Contains(__instance) || tinted.Contains(__instance.netId)))
                {
                    __instance.AsEntity.AsItem.SetIsPickupSuppressed(true);
                    if (tinted.Contains(__instance.netId) && NetworkClient.spawned.TryGetValue(__instance.netId, out NetworkIdentity nib) && nib != null) Visual(__instance.netId, nib);
                }
            }
            catch (Exception e) { Safe.Fail("Gum.Post_OnIsPlantedChanged", e); }
        }

        // A thrown gum sticks to the first static thing it touches.
        private static void Post_OnCollisionEnter(Landmine __instance, Collision collision)
        {
            if (Rt.Dead) return;

            try
            {
                if (!Rt.GateOn || !NetworkServer.active || collision == null || collision.rigidbody != null || !gums.Contains(__instance) || __instance.IsPlanted) return;

                Rigidbody rb = __instance.AsEntity.Rigidbody;
                rb.linearVelocity = rb.angularVelocity = Vector3.zero;
                __instance.NetworkisPlanted = true;

                Safe.Verbose("gum stuck at " + __instance.transform.position.ToString("F2"));
            }
            catch (Exception e) { Safe.Fail("Gum.Post_OnCollisionEnter", e); }
        }

        /// <summary>
        /// Held gumball models per golfer netId; heldSeen collects the golfers still aiming this
        /// frame.
        /// </summary>
        private static readonly Dictionary<uint, Held> held = new Dictionary<uint, Held>();
        private static readonly HashSet<uint> heldSeen = new HashSet<uint>();
        private static readonly List<uint> heldGone = new List<uint>();

        private sealed class Held { public GameObject Go; public float T0; }

        /// <summary>
        /// Local offsets the held gumball eases through, from under the chin to the front and up on
        /// top.
        /// </summary>
        private static readonly Vector3 Chute = new Vector3(0f, -0.4f, -0.3f);
        private static readonly Vector3 Front = new Vector3(0f, -0.2f, -0.85f);
        private static readonly Vector3 Top = new Vector3(0f, 0.6f, -0.05f);

        /// <summary>
        /// heldSeen only gets netIds that also have an entry in held, so equal counts mean nothing
        /// was dropped and the cleanup is skipped.
        /// </summary>
        private static void StepHeld ()
        {
            heldSeen.Clear();

            if (Rt.GateOn)
            {
                PlayerInfo me = GameManager.LocalPlayerInfo;
                if (me != null) HeldFor(me, me.Inventory != null && me.Inventory.IsAimingItem);

                List<PlayerInfo> others = GameManager.RemotePlayers;
                if (others != null)
                {
                    foreach (PlayerInfo p in others)
                        if (p != null) HeldFor(p, p.NetworkedIsAimingItem);
                }
            }

            if (held.Count == heldSeen.Count) return;

            heldGone.Clear();
            foreach (uint id in held.Keys)
                if (!heldSeen.Contains(id)) heldGone.Add(id);

            foreach (uint id in heldGone)
            {
                if (held[id].Go != null) Object.Destroy(held[id].Go);
                held.Remove(id);
            }
        }

        // The gumball in the hand of a golfer aiming the gum, easing in from under the chin.
        private static void HeldFor (PlayerInfo p, bool aiming)
        {
            Transform hand = aiming && Looks.Held(p) == ModItem.Gum ? Looks.ModelOf(p) : null;
            if (hand == null) return;

            heldSeen.Add(p.netId);

            if (!held.TryGetValue(p.netId, out Held h) || h.Go == null)
            {
                GameObject go = new GameObject("SBGItemsHeldGumball");
                go.transform.SetParent(hand, false);
                go.layer = hand.gameObject.layer;
                Looks.Shape("gumball", go.transform);

                foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = hand.gameObject.layer;

                held[p.netId] = h = new Held { Go = go, T0 = Time.time };
            }

            float f = Mathf.Clamp01((Time.time - h.T0) / HeldSeconds);
            float eased = 1f - (1f - f) * (1f - f) * (1f - f);

            h.Go.transform.localPosition = Vector3.Lerp(Vector3.Lerp(Chute, Front, eased), Vector3.Lerp(Front, Top, eased), eased);
            h.Go.transform.localScale = Vector3.one * (HeldBall * Mathf.Max(0.05f, eased));
        }

        private static readonly List<Strand> strands = new List<Strand>();
        private static readonly Color Pink = new Color(1f, 0.5f, 0.78f);
        private static readonly Vector3[] arcPts = new Vector3[200];
        private static readonly Vector3[] ringPts = new Vector3[RingPoints];
        /// <summary>
        /// NaN makes the first distance check fail, so a new ring is always drawn once.
        /// </summary>
        private static Vector3 ringAt = new Vector3(float.NaN, 0f, 0f);
        private static Vector3 ringUp;
        private static LineRenderer arc;
        private static LineRenderer ring;
        private const int RingPoints = 48;
        /// <summary>
        /// The arc begins only once it is ArcSkip flat metres from the hand, and the start is
        /// lowered by up to ArcLower.
        /// </summary>
        private const float ArcSkip = 1f;
        private const float ArcLower = 0.6f;

        /// <summary>
        /// One strand line; Snap stays -1 until it breaks, and Ball picks the ball-sized stretch
        /// and no chest offset.
        /// </summary>
        private sealed class Strand
        {
            public GameObject Gum;
            public LineRenderer Line;
            public uint Victim;
            public Vector3 From;
            public float T0, Snap = -1f;
            public bool Ball;
        }

        // Client side: the gum's look for a marked landmine, a splat once it is planted and a gumball otherwise.
        private static void Visual (uint netId, NetworkIdentity ni)
        {
            bool onFloor = !balled.Contains(netId) && ni.TryGetComponent<Landmine>(out Landmine lm) && lm.IsPlanted;

            if (vis.TryGetValue(netId, out (GameObject go, bool splat) v) && v.go != null && v.splat == onFloor) return;
            if (v.go != null) Object.Destroy(v.go);

            GameObject go;

            if (onFloor) go = Splat(ni.transform.position);
            else
            {
                go = new GameObject("SBGItemsGumball");
                Collider col = ni.GetComponentInChildren<Collider>();
                go.transform.position = col != null ? col.bounds.center : ni.transform.position;
                go.transform.localScale = Vector3.one * BallSize;
                Looks.Shape("gumball", go.transform);
            }

            go.transform.SetParent(ni.transform, true);
            Juice.PopScale(go.transform, 1.25f, 0.2f);
            vis[netId] = (go, onFloor);
        }

        /// <summary>
        /// The splat's body gets a random yaw and is scaled so its widest horizontal extent matches
        /// the catch radius; with extent 0.5 and radius 3, k is 6. Height stays SplatSize.
        /// </summary>
        private static GameObject Splat (Vector3 at)
        {
            GameObject go = new GameObject("SBGItemsGum");
            go.transform.position = at;

            Transform body = new GameObject("SBGItemsGumBody").transform;
            body.SetParent(go.transform, false);
            body.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            Looks.Shape("gumfloor", body);

            MeshFilter mf = body.GetComponentInChildren<MeshFilter>();
            float ext = mf != null && mf.sharedMesh != null ? Mathf.Max(mf.sharedMesh.bounds.extents.x, mf.sharedMesh.bounds.extents.z) : 0.5f;
            float k = CatchRadius() / Mathf.Max(0.05f, ext);
            body.localScale = new Vector3(k, SplatSize, k);

            Rest(go, at);
            Fit(go.transform);

            return go;
        }

        // Tilts the splat to the average plane of the ground under its rim, when the whole rim lies on static ground.
        private static void Fit (Transform t)
        {
            Vector3 up = t.up;
            Vector3 c = t.position;
            Vector3 u = Vector3.Cross(up, Mathf.Abs(up.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
            Vector3 w = Vector3.Cross(up, u);
            float r = CatchRadius() * 0.85f;
            int mask = (int) GameManager.LayerSettings.BallGroundableMask;
            int n = 0;
            Vector3 sum = Vector3.zero;

            for (int i = 0; i < 8; ++i)
            {
                float a = i * Mathf.PI / 4f;

                if (!Physics.Raycast(c + (u * Mathf.Cos(a) + w * Mathf.Sin(a)) * r + up * 2f, -up, out RaycastHit h, 4f, mask, QueryTriggerInteraction.Ignore) || h.rigidbody != null) return;

                fitPts[n++] = h.point;
                sum += h.point;
            }

            Vector3 mid = sum / n;
            Vector3 normal = Vector3.zero;

            for (int i = 0; i < n; ++i) normal += Vector3.Cross(fitPts[i] - mid, fitPts[(i + 1) % n] - mid);

            if (Vector3.Dot(normal, up) < 0f) normal = -normal;
            if (normal.sqrMagnitude < 1e-6f) return;
            normal.Normalize();

            // The splat's own centre, below it by the lift, joins the points so a bump under the
            // middle also raises it.
            fitPts[n++] = c - up * Lift(t.gameObject);

            float high = 0f;
            for (int i = 0; i < n; ++i) high = Mathf.Max(high, Vector3.Dot(fitPts[i] - mid, normal));

            t.rotation = Quaternion.FromToRotation(up, normal) * t.rotation;
            t.position = mid + normal * (Mathf.Min(high, 0.5f) + Lift(t.gameObject));
        }

        // Lays the splat onto the nearest static surface around the spot, whichever way it faces.
        private static void Rest (GameObject go, Vector3 at)
        {
            float best = float.MaxValue;
            Vector3 point = default;
            Vector3 normal = default;

            foreach (Vector3 d in restDirs)
            {
                int n = Physics.RaycastNonAlloc(at - d * 0.3f, d, restHits, 0.8f, (int) GameManager.LayerSettings.BallGroundableMask, QueryTriggerInteraction.Ignore);

                for (int i = 0; i < n; ++i)
                {
                    RaycastHit h = restHits[i];
                    // A distance of zero means the ray began inside a collider, which gives no
                    // usable normal.
                    if (h.rigidbody != null || h.distance <= 0f) continue;

                    float dd = (h.point - at).sqrMagnitude;
                    if (dd < best)
                    {
                        best = dd;
                        point = h.point;
                        normal = h.normal;
                    }
                }
            }

            if (best == float.MaxValue) return;

            Transform t = go.transform;
            t.rotation = Quaternion.FromToRotation(Vector3.up, normal);
            t.position = point + normal * Lift(go);
        }

        /// <summary>
        /// Height that puts the mesh's lowest point on the surface: the bottom sits at center.y
        /// minus extents.y, so lift is their difference times SplatSize, less 0.01 to sink it
        /// slightly; 0.03 when there is no mesh.
        /// </summary>
        private static float Lift (GameObject go)
        {
            MeshFilter mf = go.GetComponentInChildren<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) return 0.03f;

            Bounds b = mf.sharedMesh.bounds;

            return (b.extents.y - b.center.y) * SplatSize - 0.01f;
        }

        /// <summary>
        /// When the gum stays, strands hang from a bare object at the spot; otherwise the splat
        /// already shown there is taken over, or a new one is made. One strand per victim, and the
        /// whole object is destroyed after 6.85 seconds, after the latest snap ends at 5.35.
        /// </summary>
        private static void StartStrands (Msg m)
        {
            Vector3 at = new Vector3(m.X, m.Y, m.Z);

            GameObject go = m.On ? new GameObject("SBGItemsGumStrands") : TakeSplat(at) ?? Splat(at);
            if (m.On) go.transform.position = at;

            Game.Vfx(VfxType.Respawn, at, Quaternion.LookRotation(Vector3.up));

            Material mat = Hud.Mat(Pink);

            foreach (uint v in m.Players)
            {
                GameObject cord = new GameObject("SBGItemsStrand");
                cord.transform.SetParent(go.transform, false);

                LineRenderer lr = cord.AddComponent<LineRenderer>();
                lr.useWorldSpace = true;
                lr.positionCount = StrandPoints;
                lr.numCapVertices = 4;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                if (mat != null) lr.sharedMaterial = mat;

                for (int i = 0; i < StrandPoints; ++i) lr.SetPosition(i, at);

                // Ball victims are told apart by a GolfBall component on the spawned object.
                bool ball = NetworkClient.spawned.TryGetValue(v, out NetworkIdentity bv) && bv != null && bv.GetComponent<GolfBall>() != null;

                strands.Add(new Strand { Gum = go, Line = lr, Victim = v, From = at + Vector3.up * 0.05f, T0 = Time.time, Ball = ball });
            }

            Object.Destroy(go, 6.85f);
        }

        // Takes over a splat already shown near the spot, so the gum is not drawn twice.
        private static GameObject TakeSplat (Vector3 at)
        {
            foreach (KeyValuePair<uint, (GameObject go, bool splat)> kv in vis)
            {
                GameObject go = kv.Value.go;
                if (!kv.Value.splat || go == null) continue;

                float d = (go.transform.parent != null ? go.transform.parent.position - at : go.transform.position - at).sqrMagnitude;
                if (d > 1f) continue;

                go.transform.SetParent(null, true);
                vis.Remove(kv.Key);

                return go;
            }

            return null;
        }

        /// <summary>
        /// Hides the reticle, destroys held gumballs and strands and stops the local sling.
        /// </summary>
        public static void Abort ()
        {
            if (arc != null) arc.enabled = false;
            if (ring != null) ring.enabled = false;

            foreach (Held h in held.Values)
                if (h.Go != null) Object.Destroy(h.Go);
            held.Clear();

            foreach (Strand s in strands)
                if (s.Line != null) Object.Destroy(s.Line.gameObject);
            strands.Clear();

            sling.Active = false;
        }

        private static Material lineMat;
        private static float lineLook = -10f;
        private static LineTextureMode lineMode = LineTextureMode.Stretch;

        // The local player's aiming arc for the gum toss and the catch ring where it would land.
        private static void Reticle ()
        {
            PlayerInfo p = GameManager.LocalPlayerInfo;
            if (!(p != null && Rt.GateOn && p.Inventory != null && p.Inventory.IsAimingItem && Looks.Held(p) == ModItem.Gum && p.RightHandEquipmentSwitcher != null && GameManager.ItemSettings != null))
            {
                if (arc != null) arc.enabled = false;
                if (ring != null) ring.enabled = false;

                return;
            }

            if (ring != null && ring.enabled) ring.widthMultiplier = BallSize * (1f + 0.18f * Mathf.Sin(Time.unscaledTime * 6f));
            if (arc != null && arc.enabled && Time.frameCount % 3 != 0) return;

            ItemSettings s = GameManager.ItemSettings;
            Transform t = p.transform;
            Vector3 at = p.RightHandEquipmentSwitcher.transform.position;
            Vector3 v = p.Rigidbody.linearVelocity + t.TransformDirection(s.LandmineTossingDirectionLocalRotation * Vector3.forward) * s.LandmineTossingSpeed;
            Vector3 g = Physics.gravity;
            int mask = (int) GameManager.LayerSettings.BallGroundableMask;

            Vector3 from = at; int n = 0;
            bool hit = false; RaycastHit r = default;

            while (n < arcPts.Length)
            {
                // g times 0.0002 is half g times the step squared (0.5 × 0.02²), so each step
                // follows the parabola exactly.
                Vector3 to = at + v * 0.02f + g * 0.0002f;
                v += g * 0.02f;

                bool up = Physics.Linecast(at, to, out r, mask, QueryTriggerInteraction.Ignore);
                Vector3 p2 = up ? r.point : to;

                if (n > 0 || Flat(p2 - from) >= ArcSkip || up) arcPts[n++] = p2;

                if (up) { hit = true; break; }
                at = to;
            }

            if (arc == null) arc = Line("SBGItemsGumArc", 0.45f, false, true);
            if (ring == null) { ring = Line("SBGItemsGumRing", BallSize, true, true); ringAt = new Vector3(float.NaN, 0f, 0f); }
            if (arc == null || ring == null) return;

            // Drops the start by ArcLower, falling linearly to none at the end; with n = 11, point
            // 5 is lowered by 0.3.
            for (int i = 0; i < n - 1; ++i) arcPts[i].y -= ArcLower * (1f - (float) i / (n - 1));

            // The arc gets its own copy of the shared line material, drawn in the overlay queue
            // with ZTest Always (8) so it shows through geometry; afterwards it no longer equals
            // lineMat and is not copied again.
            if (arc.sharedMaterial != null && arc.sharedMaterial == lineMat)
            {
                Material copy = new Material(lineMat);
                copy.name = "SBGItems gum arc";
                copy.renderQueue = 3100;

                if (copy.HasProperty("_ZTest")) copy.SetFloat("_ZTest", 8f);
                arc.sharedMaterial = copy;
            }

            Camera cam = Camera.main;
            // With TransformZ alignment, the line faces along this rotation, which is the camera's
            // view or straight down.
            arc.transform.rotation = cam != null ? Quaternion.LookRotation(cam.transform.forward) : Quaternion.LookRotation(Vector3.down, t.forward);
            arc.positionCount = n;
            arc.SetPositions(arcPts);
            arc.enabled = true;
            ring.enabled = hit;

            if (!hit) return;

            if (Time.frameCount % 30 == 0) Safe.Verbose("gum reticle at " + r.point.ToString("F2"));

            // The ring is rebuilt only if the landing spot moved more than 0.15 m (0.0225 squared)
            // or the normal turned more than about 5.7 degrees.
            if ((r.point - ringAt).sqrMagnitude < 0.0225f && Vector3.Dot(r.normal, ringUp) > 0.995f) return;

            ringAt = r.point; ringUp = r.normal;
            Circle(ring, r.point, ringUp, CatchRadius());
        }

        /// <summary>
        /// Each of the 48 points is dropped onto static ground by a ray from 0.75 above, 1.5 long,
        /// and falls back to the flat circle on a miss; all are lifted 0.06 to avoid z-fighting.
        /// </summary>
        private static void Circle (LineRenderer lr, Vector3 c, Vector3 up, float r)
        {
            Vector3 u = Vector3.Cross(up, Mathf.Abs(up.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
            Vector3 w = Vector3.Cross(up, u);

            for (int i = 0; i < RingPoints; ++i)
            {
                float a = i * Mathf.PI * 2f / RingPoints;
                Vector3 q = c + (u * Mathf.Cos(a) + w * Mathf.Sin(a)) * r;

                ringPts[i] = (Physics.Raycast(q + up * 0.75f, -up, out RaycastHit h, 1.5f, (int) GameManager.LayerSettings.BallGroundableMask, QueryTriggerInteraction.Ignore) && h.rigidbody == null ? h.point : q) + up * 0.06f;
            }

            lr.transform.rotation = Quaternion.LookRotation(-up);
            lr.positionCount = RingPoints;
            lr.SetPositions(ringPts);
        }

        // A pink copy of the game's own swing preview material, looked up at most every two seconds until found.
        private static Material LineMat ()
        {
            if (lineMat != null || Time.unscaledTime < lineLook) return lineMat;
            lineLook = Time.unscaledTime + 2f;

            SwingTrajectoryPreview p = Object.FindFirstObjectByType<SwingTrajectoryPreview>(FindObjectsInactive.Include);
            LineRenderer src = p == null ? null : p.GetComponentInChildren<LineRenderer>(true);
            if (src == null || src.sharedMaterial == null) return null;

            lineMat = new Material(src.sharedMaterial);
            lineMat.name = "SBGItems gum line";

            if (lineMat.HasProperty("_Color_A")) lineMat.SetColor("_Color_A", Pink * 0.85f);
            if (lineMat.HasProperty("_Color_B")) lineMat.SetColor("_Color_B", Pink);
            if (lineMat.HasProperty("_Base_Alpha")) lineMat.SetFloat("_Base_Alpha", 1f);

            lineMode = src.textureMode;

            Rt.Log.LogInfo("SBGItems gum lines use the swing preview's material: " + (lineMat.shader == null ? "?" : lineMat.shader.name) + ", texture mode " + lineMode);

            return lineMat;
        }

        /// <summary>
        /// Persistent lines are hidden from the hierarchy and survive scene loads; without the
        /// preview material a plain pink one is used, and open lines fade from full alpha to 0.6 at
        /// the end.
        /// </summary>
        private static LineRenderer Line (string name, float width, bool loop, bool persistent)
        {
            GameObject go = new GameObject(name);

            if (persistent)
            {
                go.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(go);
            }

            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.widthMultiplier = width;
            lr.numCapVertices = 4;
            lr.loop = loop;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.alignment = LineAlignment.TransformZ;

            Material mat = LineMat();

            if (mat != null)
            {
                lr.sharedMaterial = mat;
                lr.textureMode = lineMode;
            }
            else
            {
                mat = Hud.Mat(Pink);
                if (mat != null) lr.sharedMaterial = mat;
            }

            if (!loop) Fade(lr, 1f, 0.6f);

            return lr;
        }

        private static void Fade (LineRenderer lr, float a0, float a1)
        {
            Gradient g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(a0, 0f), new GradientAlphaKey(a1, 1f) });
            lr.colorGradient = g;
        }

        // Draws each strand from the gum to its victim, snapping it once stretched too far or after five seconds.
        private static void StepStrands ()
        {
            float stretch = Rt.N(Num.GumStretch);

            for (int i = strands.Count - 1; i >= 0; --i)
            {
                Strand s = strands[i];
                float age = Time.time - s.T0;
                Transform victim = NetworkClient.spawned.TryGetValue(s.Victim, out NetworkIdentity ni) && ni != null ? ni.transform : null;

                if (s.Line == null || !Rt.GateOn || victim == null || (s.Snap >= 0f && Time.time - s.Snap > SnapSeconds))
                {
                    if (s.Line != null) Object.Destroy(s.Line.gameObject);
                    strands.RemoveAt(i);
                    continue;
                }

                Vector3 end = victim.position + Vector3.up * (s.Ball ? 0f : 0.25f);

                if (s.Snap < 0f && (Out(Flat(end - s.From)) >= (s.Ball ? stretch * BallStretch : stretch) || age >= 5f))
                {
                    s.Snap = Time.time;
                    Game.GumSnapSound(end);
                    Game.Vfx(VfxType.JumpPad, s.From);
                    Game.Vfx(s.Ball ? VfxType.BallHit : VfxType.PlayerHit, end);

                    if (!s.Ball && ni != null && ni.TryGetComponent<PlayerInfo>(out PlayerInfo p)) Juice.Squash(p.netId, 0.85f, 1.25f, 0.3f, 0f);
                }

                float grow = 1f;
                bool snapped = s.Snap >= 0f;

                if (snapped)
                {
                    float f = (Time.time - s.Snap) / SnapSeconds;
                    // Damped spring back: at f = 0 the end sits on the victim and at f = 1,
                    // cos(2.5π) is 0, so it rests on the gum, overshooting on the way.
                    end = Vector3.LerpUnclamped(end, s.From, 1f - Mathf.Cos(f * Mathf.PI * 2.5f) * Mathf.Exp(-4f * f));
                    grow = f;
                }

                float len = Vector3.Distance(s.From, end);
                // Thinner as it lengthens: at length 0 it clamps to 0.18, and at 5 it is 0.22 / 4
                // = 0.055.
                float width = Mathf.Clamp(0.22f / (1f + len * 0.6f), 0.03f, 0.18f);
                s.Line.startWidth = width * BallReach;
                s.Line.endWidth = width;

                // Sag shrinks with length and is reached at the midpoint of the parabola 4t(1-t);
                // while snapping it grows back from a small 0.15 slack.
                float sag = Mathf.Max(0f, 0.5f - len * 0.12f) * grow + (snapped ? 0.15f * (1f - grow) : 0f);

                for (int k = 0; k < StrandPoints; ++k)
                {
                    float t = k / (StrandPoints - 1f);
                    s.Line.SetPosition(k, Vector3.Lerp(s.From, end, t) + Vector3.down * (sag * 4f * t * (1f - t)));
                }
            }
        }

        /// <summary>
        /// Every client draws the strands, but only a victim who is the local golfer, with no sling
        /// active, not blocked and not in a cart, starts their own sling from their current
        /// velocity and facing.
        /// </summary>
        public static void OnSling (Msg m)
        {
            if (!Rt.GateOn || m.Players == null || m.Players.Length == 0) return;

            Game.JumpPadSound(new Vector3(m.X, m.Y, m.Z));
            StartStrands(m);

            PlayerInfo me = GameManager.LocalPlayerInfo;
            if (me == null || sling.Active || Array.IndexOf(m.Players, me.netId) < 0)
            {
                Safe.Verbose("gum sling: not for me (" + m.Players.Length + " victims)");
                return;
            }

            PlayerMovement mv = me.Movement;
            if (mv == null || Blocked(me, mv) || me.ActiveGolfCartSeat.IsValid())
            {
                Safe.Verbose("gum sling: blocked");
                return;
            }

            Safe.Verbose("gum sling: start");

            Vector3 v = mv.Velocity;
            Vector3 fwd = me.transform.forward;
            slingFrom = new Vector3(m.X, m.Y, m.Z);
            sling.Start(Time.timeAsDouble, v.x, v.z, fwd.x, fwd.z);
        }

        private static float Flat (Vector3 d)
        {
            return new Vector2(d.x, d.z).magnitude;
        }

        /// <summary>
        /// Knocked out, recovering, respawning, frozen or the gate off all stop a sling from
        /// starting or going on.
        /// </summary>
        private static bool Blocked (PlayerInfo p, PlayerMovement mv)
        {
            return !Rt.GateOn || mv.IsKnockedOutOrRecovering || mv.IsRespawning || p.AsHittable.FrozenState == FrozenState.Frozen;
        }

        /// <summary>
        /// Carry sets the golfer's horizontal velocity and keeps the vertical part; Fire launches
        /// them with a local jump-pad hit at full sling speed and lift, unlike the scaled ball
        /// values. Losing the local golfer or movement stops it.
        /// </summary>
        private static void StepSling ()
        {
            if (!sling.Active) return;

            PlayerInfo me = GameManager.LocalPlayerInfo;
            PlayerMovement mv = me == null ? null : me.Movement;

            if (me == null || mv == null)
            {
                sling.Active = false;
                return;
            }

            switch (sling.Step(Time.timeAsDouble, Out(Flat(me.transform.position - slingFrom)), Rt.N(Num.GumStretch), Blocked(me, mv)))
            {
                case SlingStep.Carry:
                    Game.SetVelocity(mv, new Vector3(sling.CarryX, mv.Velocity.y, sling.CarryZ));
                    break;
                case SlingStep.Fire:
                    me.AsHittable.HitWithJumpPadLocalOnly(new Vector3(sling.ImpulseX(Rt.N(Num.GumSlingSpeed)), Rt.N(Num.GumSlingUp), sling.ImpulseZ(Rt.N(Num.GumSlingSpeed))));
                    break;
            }
        }

        /// <summary>
        /// True for host gums, loose gumballs or any mine tinted on this client, looked up from the
        /// mine component's parent.
        /// </summary>
        private static bool IsGum (Component c)
        {
            Landmine l = c.GetComponentInParent<Landmine>();

            return l != null && (gums.Contains(l) || loose.ContainsKey(l) || tinted.Contains(l.netId));
        }

        /// <summary>
        /// Gums skip the mine's arming effects.
        /// </summary>
        private static void Pre_Arm(MineVfx __instance, ref bool skipArmingEffects)
        {
            if (Rt.Dead) return;

            try
            {
                if (Rt.GateOn && IsGum(__instance)) skipArmingEffects = true;
            }
            catch (Exception e) { Safe.FailSoft("Gum.Pre_Arm", e); }
        }

        /// <summary>
        /// For gums it writes the current time into the blink timestamp and skips the blink.
        /// </summary>
        private static bool Pre_PlayArmedBlink(MineVfx __instance, ref double ___blinkTimestamp)
        {
            if (Rt.Dead) return true;

            try
            {
                if (!Rt.GateOn || !IsGum(__instance)) return true;

                ___blinkTimestamp = Time.timeAsDouble;
                return false;
            }
            catch (Exception e) { Safe.FailSoft("Gum.Pre_PlayArmedBlink", e); return true; }
        }

        /// <summary>
        /// Clearing the marks makes HostMarks announce every live gum again on the next tick.
        /// </summary>
        public static void HostSnapshot ()
        {
            marked.Clear(); // every live gum is announced again
        }

        /// <summary>
        /// Clients that are not the server drop all host-only state. The host then marks, watches
        /// and steps loose gumballs before the client visuals, pending tints, sling, strands and
        /// carried balls are updated.
        /// </summary>
        public static void Tick ()
        {
            if (!NetworkServer.active)
            {
                if (gums.Count > 0 || marked.Count > 0 || loose.Count > 0)
                {
                    gums.Clear(); marked.Clear(); born.Clear(); left.Clear(); done.Clear();
                    loose.Clear();
                }
            }

            if (NetworkServer.active && Rt.GateOn)
            {
                HostMarks();
                WatchBalls();
                StepLoose();
            }

            Reticle();
            StepHeld();

            // Each pending mark is retried every tick until it tints or its one-second deadline
            // passes.
            for (int i = pending.Count - 1; i >= 0; --i)
            {
                if (Tint(pending[i].netId) || Time.unscaledTime > pending[i].deadline) pending.RemoveAt(i);
            }

            StepSling();
            StepStrands();

            if (caught.Count > 0) StepBalls();
        }

        // Host only: tells clients about every gum and gumball once, and forgets destroyed gums.
        private static void HostMarks ()
        {
            dead.Clear();

            foreach (Landmine g in gums)
            {
                if (g == null) { dead.Add(g); continue; }

                if (g.netId != 0 && marked.Add(g)) Net.Broadcast(Proto.GumMark(g.netId, false));
            }

            foreach (Landmine l in loose.Keys)
            {
                if (l != null && l.netId != 0 && marked.Add(l)) Net.Broadcast(Proto.GumMark(l.netId, true));
            }

            foreach (Landmine g in dead)
            {
                gums.Remove(g);
                marked.Remove(g);
                born.Remove(g);
                left.Remove(g);
                done.Remove(g);
            }

            if (marked.Count > 64) marked.RemoveWhere(g => g == null);
        }

        /// <summary>
        /// The ball flag is set or cleared before tinting, so Visual picks the right shape.
        /// </summary>
        public static void OnMark (uint landmine, bool ball)
        {
            if (!Rt.GateOn) return;

            if (ball) balled.Add(landmine); else balled.Remove(landmine);

            if (!Tint(landmine)) pending.Add((landmine, Time.unscaledTime + 1f)); // not spawned here yet; retried for a second
        }

        // Hides the landmine's own look and shows the gum's instead; false while the landmine is not spawned on this client.
        private static bool Tint (uint netId)
        {
            if (!NetworkClient.spawned.TryGetValue(netId, out NetworkIdentity ni) || ni == null) return false;

            if (tinted.Add(netId))
            {
                foreach (Renderer r in ni.GetComponentsInChildren<Renderer>()) r.enabled = false;

                if (ni.TryGetComponent<PhysicalItem>(out PhysicalItem item)) item.SetIsPickupSuppressed(true);
            }

            Visual(netId, ni);

            if (tinted.Count > 64)
            {
                tinted.RemoveWhere(id => !NetworkClient.spawned.ContainsKey(id));
                balled.RemoveWhere(id => !tinted.Contains(id));

                foreach (uint id in new List<uint>(vis.Keys)) if (!tinted.Contains(id)) vis.Remove(id);
            }

            return true;
        }
    }
}
