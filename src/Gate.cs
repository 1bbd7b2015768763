/*
 * Decides whether the mod's item features are on for a session and keeps host and clients in step.
 * Once Rt.Dead is set, Tick closes the gate and tags the player's own lobby member attribute as
 * dead, at most once per lobby. Otherwise it runs the config, client and server parts in that
 * order. The client part publishes Rt.Tag as its lobby attribute and derives a reason from the
 * owner's attribute. The server part reads each remote member's attribute through its EOS product
 * user id, asks GateLogic.Decide, then opens or closes. Net.Matched and Rt.GateOn are the state
 * these methods share.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Lobby;
using Mirror;
using UnityEngine;

namespace SBGItems;

internal static class Gate
{
    private const string Attr = "SBGITEMS";
    private const string DeadTag = "dead";
    private static string deadTagLobby;

    /// <summary>
    /// Maps a connection id to its EOS product user id. ReadVersion fills it on the first
    /// successful lookup, Prune trims it and HostStopped empties it.
    /// </summary>
    private static readonly Dictionary<int, ProductUserId> puids = [];
    /// <summary>
    /// Holds the last logged attribute value per connection id, so a connection is logged again
    /// only when its value changes.
    /// </summary>
    private static readonly Dictionary<int, string> logged = [];
    /// <summary>
    /// These lists are cleared and refilled on each use rather than allocated.
    /// </summary>
    private static readonly List<NetworkConnectionToClient> conns = [];
    private static readonly List<NetworkConnectionToClient> next = [];
    private static readonly List<NetworkConnectionToClient> old = [];
    /// <summary>
    /// This list runs parallel to conns: the version at index i belongs to conns[i], and names is
    /// built in the same order for GateLogic.Mismatches.
    /// </summary>
    private static readonly List<string> versions = [];
    private const float EvalInterval = 0.25f;

    /// <summary>
    /// The client connection is compared by reference, like serverLocal below, to notice a new
    /// session and register the message handler again.
    /// </summary>
    private static NetworkConnection clientConn;
    private static string attrLobbyId;
    /// <summary>
    /// Holds the time for a single lobby cache log after the attribute write; 0 means no check is
    /// pending.
    /// </summary>
    private static float attrCheckAt;
    private static object serverLocal;
    private static bool hostActive;
    /// <summary>
    /// Holds a hash of the server's connection ids from the last evaluation.
    /// </summary>
    private static int sig;
    private static float nextEval;
    private static bool gameVersionOk;

    public static void SetGameVersionOk(bool ok) => gameVersionOk = ok;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Tick()
    {
        if (Rt.Dead)
        {
            // Dead must silence everything, including the switches already sent to clients.
            try { if (Rt.GateOn || Net.Matched.Count > 0) Close(); }
            catch (System.Exception) { Rt.GateOn = false; Net.Matched.Clear(); } // Close() itself may be what's failing
            try
            {
                // The catch sets deadTagLobby to "?", so a later tick tries again for any lobby
                // whose id differs.
                var lob = BEosLobbyManager.CurrentLobby;
                if (lob != null && lob.IsValid() && lob.Id != deadTagLobby)
                {
                    deadTagLobby = lob.Id;
                    lob.SetOwnMemberAttribute(new BEosAttribute(Attr, DeadTag, LobbyAttributeVisibility.Public));
                    Rt.Log.LogInfo("SBGItems: set own lobby member attribute SBGITEMS=dead (lobby " + lob.Id + ")");
                }
            }
            catch (System.Exception) { deadTagLobby = "?"; }
            return;
        }
        Safe.Run("Gate.Tick", tick);
    }

    private static readonly System.Action tick = TickInner;

    private static void TickInner()
    {
        ConfigPart();
        ClientPart();
        ServerPart();
    }

    private static readonly Debouncer cfgDebounce = new(0.5f);

    private static void ConfigPart()
    {
        var now = Time.unscaledTime;
        // Each Cfg.Changed flag is consumed and marks cfgDebounce. The refresh and resend below
        // run only when cfgDebounce.Fire returns true for the current time.
        if (Cfg.Changed) { Cfg.Changed = false; cfgDebounce.Touch(now); }
        if (!cfgDebounce.Fire(now)) return;
        Cfg.Refresh();
        // Host numbers are sent again only while hosting with the gate on and at least one matched
        // connection.
        if (NetworkServer.active && Rt.GateOn && Net.Matched.Count > 0)
        {
            Net.Broadcast(Proto.Gate(true, Rt.Tag, Cfg.HostNums()));
            Rt.Log.LogInfo("SBGItems: config changed, host numbers sent again");
        }
    }

    private static void ClientPart()
    {
        if (!NetworkClient.active)
        {
            // Clearing both forces handler registration and the attribute write on the next
            // connection. A pure client turns the gate off here, while a host leaves that to
            // ServerPart.
            clientConn = null;
            attrLobbyId = null;
            if (!NetworkServer.active && Rt.GateOn) SetOff();
            return;
        }
        if (!ReferenceEquals(NetworkClient.connection, clientConn))
        {
            // A different connection object means a new session, so the lobby attribute must be
            // written again.
            clientConn = NetworkClient.connection;
            attrLobbyId = null;
            Rt.ClientSince = Time.unscaledTime;
            Net.RegisterClient();
            Safe.Verbose("client handler registered");
        }
        var lobby = BEosLobbyManager.CurrentLobby;
        UpdateClientReason(lobby);
        // Without a valid lobby nothing is written. Clearing attrLobbyId makes the write happen
        // once a lobby appears.
        if (lobby == null || !lobby.IsValid()) { attrLobbyId = null; return; }

        if (lobby.Id == attrLobbyId)
        {
            // Logs the lobby cache once, three seconds after the write, then zeroes attrCheckAt so
            // it does not repeat.
            if (attrCheckAt > 0 && Time.unscaledTime >= attrCheckAt)
            {
                attrCheckAt = 0;
                LogOwnAttribute();
            }
            return;
        }
        attrLobbyId = lobby.Id;
        attrCheckAt = Time.unscaledTime + 3f;
        lobby.SetOwnMemberAttribute(new BEosAttribute(Attr, Rt.Tag, LobbyAttributeVisibility.Public));
        Rt.Log.LogInfo("SBGItems: set own lobby member attribute " + Attr + "=" + Rt.Tag + " (lobby " + lobby.Id + "); the game logs the EOS result");
    }

    // Client side of the same verdict, read from the lobby owner's attribute.
    private static float nextClientReason;
    private static void UpdateClientReason(BEosLobby lobby)
    {
        // Runs only for a client waiting on the gate, at most every half second; it is skipped
        // while the gate is on or while this process hosts.
        if (Rt.GateOn || NetworkServer.active || Time.unscaledTime < nextClientReason) return;
        nextClientReason = Time.unscaledTime + 0.5f;
        var active = lobby != null && lobby.IsValid();
        string owner = null;
        // owner stays null when there is no owner id, or the owner is missing from the member
        // cache, or the owner has no SBGITEMS attribute.
        if (active && lobby.OwnerId != default && lobby.Members.TryGetValue(lobby.OwnerId, out var m)
            && m.Attributes.TryGetValue(Attr, out var a)) owner = a.StringValue;
        Rt.ClientReason = GateLogic.ClientReason(active, owner, Rt.Tag);
    }

    private static readonly List<string> names = [];

    private static void ServerPart()
    {
        if (!NetworkServer.active)
        {
            serverLocal = null;
            // hostActive makes HostStopped run once, on the first tick after the server stops.
            if (hostActive) HostStopped();
            return;
        }
        hostActive = true;
        if (!ReferenceEquals(NetworkServer.localConnection, serverLocal))
        {
            serverLocal = NetworkServer.localConnection;
            Net.RegisterServer();
            Safe.Verbose("server handler registered");
        }

        var all = NetworkServer.connections;
        int s = all.Count;
        // Builds an order-dependent rolling hash of the count and ids that wraps on overflow. For
        // example, ids 0 then 5 give 2, then 2*31+0 = 62, then 62*31+5 = 1927.
        foreach (var id in all.Keys) unchecked { s = s * 31 + id; }
        // Joins and leaves are evaluated at once; attribute changes are seen within EvalInterval.
        if (s == sig && Time.unscaledTime < nextEval) return;
        sig = s;
        nextEval = Time.unscaledTime + EvalInterval;
        Evaluate(all);
    }

    private static void HostStopped()
    {
        hostActive = false;
        Net.Matched.Clear();
        TheWorld.Stop(WorldEnd.Disconnected);
        Give.ModUses.Clear();
        Drop.Clear();
        puids.Clear();
        logged.Clear();
        Effects.All.Clear();
        if (Rt.GateOn) SetOff();
    }

    private static void Evaluate(Dictionary<int, NetworkConnectionToClient> all)
    {
        conns.Clear();
        versions.Clear();
        var local = NetworkServer.localConnection;
        foreach (var pair in all)
        {
            var c = pair.Value;
            // The host's own connection has no attribute read; its version enters Decide as
            // Rt.Tag.
            if (ReferenceEquals(c, local)) continue;
            conns.Add(c);
            var v = ReadVersion(c);
            versions.Add(v);
            // v is null when ReadVersion found nothing; Why then adds the lookup step that stopped
            // it.
            if (!logged.TryGetValue(c.connectionId, out var prev) || prev != v)
            {
                logged[c.connectionId] = v;
                Rt.Log.LogInfo("SBGItems: connection " + c.connectionId + " lobby attribute SBGITEMS = "
                    + (v ?? "(not set) " + Why(c)));
            }
        }
        // More cached ids than remote connections means at least one id belongs to a connection
        // that has left.
        if (puids.Count > conns.Count) Prune(all);
        Drop.Prune();

        var reason = GateLogic.Decide(Cfg.Enabled.Value, Rt.Dead, gameVersionOk,
            IsEos(local), BNetworkManager.LobbyMode == LobbyMode.Public, versions, Rt.Tag);
        // The detail is only worth the walk when it is what the caller has to read.
        var why = "";
        // Player names are gathered only for the two member reasons; for any other reason
        // ReasonDetail is emptied.
        if (reason == GateReason.MemberMissing || reason == GateReason.MemberVersion)
        {
            names.Clear();
            foreach (var c in conns) names.Add(NameOf(c));
            why = GateLogic.Mismatches(names, versions, Rt.Tag);
        }
        Rt.ReasonDetail = why;
        if (reason != Rt.Reason)
        {
            Rt.Reason = reason;
            Rt.Log.LogInfo("SBGItems gate: " + GateLogic.Text(reason) + (why.Length > 0 ? " (" + why + ")" : ""));
        }
        if (reason == GateReason.On) Open(local);
        else Close();
    }

    private static void Open(NetworkConnectionToClient local)
    {
        next.Clear();
        next.AddRange(conns);
        if (local != null) next.Add(local);

        // A broadcast is needed when the gate was off or a connection joined the set. A connection
        // that only left changes Net.Matched without a resend.
        bool changed = !Rt.GateOn;
        foreach (var c in next) if (!Net.Matched.Contains(c)) changed = true;
        Net.Matched.Clear();
        Net.Matched.AddRange(next);
        if (!changed) return;
        Net.Broadcast(Proto.Gate(true, Rt.Tag, Cfg.HostNums()));
        Effects.HostSnapshot();
    }

    private static void Close()
    {
        // When nothing is matched and the gate is off, there is nobody to tell, so repeated calls
        // from Evaluate cost nothing.
        if (Net.Matched.Count == 0 && !Rt.GateOn) return;
        old.Clear();
        // Net.Matched is copied before clearing so the off message still reaches the previous set.
        old.AddRange(Net.Matched);
        Net.Matched.Clear();
        // Drops remote connections the server no longer has and keeps the local one. For example,
        // matched ids 3 and 7 with only 3 still connected leave 3 and the local connection.
        old.RemoveAll(c => c is not LocalConnectionToClient && !NetworkServer.connections.ContainsKey(c.connectionId));
        Net.SendList(old, Proto.Gate(false, Rt.Tag, new float[0]));
        if (Rt.GateOn) SetOff();
    }

    // The player's name for the mismatch report. Null when the player object isn't there yet.
    private static string NameOf(NetworkConnectionToClient c)
    {
        var ni = c.identity;
        if (ni == null) return null;
        var info = ni.GetComponent<PlayerInfo>();
        return info != null && info.PlayerId != null ? info.PlayerId.PlayerNameNoRichText : null;
    }

    private static bool IsEos(NetworkConnectionToClient local)
    {
        var net = BNetworkManager.singleton;
        return net != null && local != null && net.ServerTryGetEosPlayerProductUserId(local, out _);
    }

    private static string ReadVersion(NetworkConnectionToClient c)
    {
        var net = BNetworkManager.singleton;
        // A failed user id lookup is not cached, so the next evaluation tries it again.
        if (net == null || !c.isAuthenticated) return null;
        if (!puids.TryGetValue(c.connectionId, out var puid))
        {
            if (!net.ServerTryGetEosPlayerProductUserId(c, out puid)) return null;
            puids[c.connectionId] = puid;
        }
        var lobby = BEosLobbyManager.CurrentLobby;
        // Returns null when the member or its SBGITEMS attribute is missing from the game's lobby
        // cache.
        return lobby != null && lobby.Members.TryGetValue(puid, out var m)
            && m.Attributes.TryGetValue(Attr, out var a) ? a.StringValue : null;
    }

    private static string Why(NetworkConnectionToClient c)
    {
        // Walks the same steps as ReadVersion, but reads the id cache instead of asking the
        // network manager.
        if (!c.isAuthenticated) return "[not authenticated yet]";
        if (!puids.TryGetValue(c.connectionId, out var puid)) return "[no EOS user id for this connection]";
        var lobby = BEosLobbyManager.CurrentLobby;
        if (lobby == null || !lobby.Members.TryGetValue(puid, out var m))
            return "[user id " + puid + " is not among the " + (lobby?.Members.Count ?? 0) + " lobby members the game knows]";
        return "[member found, its attributes: " + (m.Attributes.Count == 0 ? "none" : string.Join(",", m.Attributes.Keys)) + "]";
    }

    private static void LogOwnAttribute()
    {
        var lobby = BEosLobbyManager.CurrentLobby;
        if (lobby == null || !lobby.IsValid()) return;
        int withAttr = 0;
        foreach (var m in lobby.Members.Values) if (m.Attributes.ContainsKey(Attr)) withAttr++;
        Rt.Log.LogInfo("SBGItems: lobby cache shows SBGITEMS on " + withAttr + " of " + lobby.Members.Count + " members");
    }

    private static void Prune(Dictionary<int, NetworkConnectionToClient> all)
    {
        // Ids are collected first because removing from puids while enumerating its keys would
        // throw.
        var gone = new List<int>();
        foreach (var id in puids.Keys) if (!all.ContainsKey(id)) gone.Add(id);
        foreach (var id in gone) { puids.Remove(id); logged.Remove(id); }
    }

    public static void OnHostMessage(Msg m)
    {
        switch (m.Kind)
        {
            case Kind.Gate:
                // An off message is always obeyed. An on message is accepted only when the host's
                // version equals Rt.Tag and numbers came with it.
                if (!m.On) SetOff();
                else if (m.Version == Rt.Tag && m.Nums != null)
                {
                    // Copies up to the shorter length: with 4 local slots and 6 sent numbers, 4
                    // are copied and the rest are ignored.
                    for (int i = 0; i < Rt.Nums.Length && i < m.Nums.Length; i++) Rt.Nums[i] = m.Nums[i];
                    if (!Rt.GateOn) { Rt.GateOn = true; Rt.Log.LogInfo("SBGItems gate on (" + Rt.Tag + ")"); }
                }
                break;
            case Kind.Effect:
                if (Rt.GateOn) Effects.Start(m.Item, m.Player, m.T0, m.Duration);
                break;
            case Kind.EffectEnd:
                if (Rt.GateOn) Effects.End(m.Item, m.Player);
                break;
            case Kind.BoardFly: if (Rt.GateOn) Skate.OnBoardFly(m); break;
            // Gum messages are handled whether or not the gate is on.
            case Kind.GumMark: Gum.OnMark(m.Player, m.On); break;
            case Kind.GumSling: Gum.OnSling(m); break;
        }
    }

    public static void OnClientMessage(NetworkConnectionToClient conn, Msg m)
    {
        // The message is ignored unless the gate is on, the sender is in Net.Matched and it has a
        // player object. pid is that player's net id.
        if (!Rt.GateOn || !Net.Matched.Contains(conn) || conn.identity == null) return;
        var pid = conn.identity.netId;
        switch (m.Kind)
        {
            case Kind.ShieldBroke: Effects.HostEnd(ModItem.Headphones, pid); break;
            case Kind.InsightUsed: Effects.HostEnd(ModItem.Insight, pid); break;
            case Kind.SkateOff: Effects.HostEnd(ModItem.Skateboard, pid); break;
            case Kind.SkateBail: Skate.HostBail(pid, m); break;
        }
    }

    private static void SetOff()
    {
        // Repeated calls do nothing, so Effects.OnGateOff runs once per switch-off.
        if (!Rt.GateOn) return;
        Rt.GateOn = false;
        Effects.OnGateOff();
        Rt.Log.LogInfo("SBGItems gate off");
    }
}
