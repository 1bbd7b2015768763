using System.Collections.Generic;
using Mirror;
using static SBGItems.Ids;
using static SBGItems.Game;

namespace SBGItems
{
    // Expiry runs on every peer against synced NetworkTime, so a client's wall clock never matters.
    internal static class Effects
    {
        /// <summary>
        /// At most one entry per player and item, because Start removes any earlier entry before
        /// adding.
        /// </summary>
        public static readonly List<Fx> All = new();
        /// <summary>
        /// Grants this peer ended itself, keyed by item, player and t0. The whole set is cleared
        /// once it passes 64 entries, so its size stays bounded.
        /// </summary>
        private static readonly HashSet<(ModItem, uint, double)> endedOwn = new();
        private static float nextCleanup;

        public static Fx Find(uint player, ModItem item)
        {
            foreach (var fx in All) if (fx.Player == player && fx.Item == item) return fx;
            return null;
        }

        /// <summary>
        /// False while the gate is off, even though the host keeps its entries then.
        /// </summary>
        public static bool IsActive(uint player, ModItem item) => Rt.GateOn && Find(player, item) != null;

        // t0 identifies the grant, so a repeated snapshot of the same grant does not trigger the start again.
        public static void Start(ModItem item, uint player, double t0, float duration)
        {
            var prev = Find(player, item);
            if (prev != null)
            {
                // Same grant arriving again. A changed duration under the same t0 falls through
                // and replaces it.
                if (prev.T0 == t0 && prev.Duration == duration) return;
                // The old entry is dropped without End's hooks, so no shield clear or item end
                // callback runs for it.
                All.Remove(prev);
            }

            // The host may already have ended this exact item we are ending; its later broadcast must not
            // put it back. A different pickup carries a new t0 and starts normally.
            if (endedOwn.Contains((item, player, t0))) { var req = EndRequest(item); if (req != null) Net.SendToHost(req); return; }

            var fx = new Fx { Item = item, Player = player, T0 = t0, Duration = duration };
            All.Add(fx);
            if (item == ModItem.Headphones && player == Game.LocalNetId()) Headphones.Shield.Raise();
            if (item == ModItem.BrianJr) BrianJr.OnStart(fx);
            if (item == ModItem.TheWorld) TheWorld.OnStart(fx);
            Safe.Verbose($"effect start {item} player {player}");
        }

        // Tells the host that a player-authored effect has ended.
        private static byte[] EndRequest(ModItem item) => item switch
        {
            ModItem.Skateboard => Proto.SkateOff(),
            ModItem.Headphones => Proto.ShieldBroke(),
            ModItem.Insight => Proto.InsightUsed(),
            _ => null
        };

        public static void EndOwn(ModItem item, uint player)
        {
            var fx = Find(player, item);
            // t0 has to be read before End removes the entry.
            if (fx != null) { if (endedOwn.Count > 64) endedOwn.Clear(); endedOwn.Add((item, player, fx.T0)); }
            End(item, player);
            var req = EndRequest(item);
            if (req != null) Net.SendToHost(req);
        }

        public static void End(ModItem item, uint player)
        {
            // TheWorld is stopped even when this player has no entry for it.
            if (item == ModItem.TheWorld) TheWorld.Stop(WorldEnd.Ended);
            var fx = Find(player, item);
            if (fx == null) return;
            All.Remove(fx);
            if (item == ModItem.Headphones && player == Game.LocalNetId()) Headphones.Shield.Clear();
            if (item == ModItem.Insight) Insight.Ended(player);
            Safe.Verbose($"effect end {item} player {player}");
        }

        public static void OnGateOff()
        {
            TheWorld.Stop(WorldEnd.GateOff);
            if (!NetworkServer.active) { All.Clear(); Headphones.Shield.Clear(); }
            Gum.Abort();
            Use.Current = ModItem.None;
        }

        public static void Tick()
        {
            var t = NetworkTime.time;
            for (int i = All.Count - 1; i >= 0; i--)
            {
                var fx = All[i];
                // Duration 0 never expires here and waits for an explicit end. With T0 100 and
                // Duration 5, the entry goes on the first tick after time 105.
                if (fx.Duration > 0 && t > fx.T0 + fx.Duration) All.RemoveAt(i);
            }

            // At most once per second of unscaled time, effects whose player object is no longer
            // spawned are dropped.
            if (UnityEngine.Time.unscaledTime < nextCleanup) return;
            nextCleanup = UnityEngine.Time.unscaledTime + 1f;
            for (int i = All.Count - 1; i >= 0; i--)
                if (!NetworkClient.spawned.ContainsKey(All[i].Player)) All.RemoveAt(i);
        }

        public static void HostStart(ModItem item, uint player)
        {
            // These have no timed window.
            if (item is ModItem.Gum or ModItem.SilencedPistol) return;
            if (item == ModItem.BrianJr && !BrianJr.CanStart(player)) return;
            if (item == ModItem.TheWorld && !TheWorld.CanStart(player)) return;
            // Curry's window spans its delay and its effect, so delay 2 and duration 6 give 8.
            // TheWorld gets one extra second on top of its course-based length.
            float d = item == ModItem.Insight ? Rt.N(Num.InsightSeconds)
                : item == ModItem.TheWorld ? WorldLogic.Seconds(Rt.N(Num.WorldDuration), CourseManager.CurrentHoleCourseIndex) + 1f
                : item == ModItem.BrianJr ? Rt.N(Num.BrianJrDuration)
                : item == ModItem.Curry ? Rt.N(Num.CurryDelay) + Rt.N(Num.CurryDuration)
                : 0f;
            Net.Broadcast(Proto.Effect(item, player, NetworkTime.time, d));
        }

        public static void RemoveWorld() => All.RemoveAll(f => f.Item == ModItem.TheWorld);

        public static void HostEnd(ModItem item, uint player)
        {
            Safe.Verbose($"host end {item} player {player}");
            Net.Broadcast(Proto.EffectEnd(item, player));
        }

        // T0 is carried through, so a client that already has the effect keeps it as it is.
        public static void HostSnapshot()
        {
            // Iterates a copy, so a change to All during a broadcast cannot break the loop.
            foreach (var fx in All.ToArray())
                Net.Broadcast(Proto.Effect(fx.Item, fx.Player, fx.T0, fx.Duration));
            Gum.HostSnapshot();
        }
    }
}
