using System;
using System.Collections.Generic;
using Mirror;

namespace SBGItems
{
    // A client's item message to the host, and the host's reply, as one byte[] in an ItemsMsg on
    // channel 0.
    static class Net
    {
        // Mirror's reader and writer for ItemsMsg: the payload as bytes with its length.
        public static void Init()
        {
            // Must run before any ItemsMsg is sent or received; the payload goes as
            // length-prefixed bytes.
            Writer<ItemsMsg>.write = (w, m) => { w.WriteBytesAndSize(m.data); };
            Reader<ItemsMsg>.read = r => new ItemsMsg { data = r.ReadBytesAndSize() };
        }

        public static void RegisterClient()
        {
            // Replies are accepted without authentication.
            NetworkClient.RegisterHandler<ItemsMsg>((Action<ItemsMsg>)OnClient, false);
        }

        public static void RegisterServer()
        {
            // Messages from connections that are not authenticated are ignored by Mirror.
            NetworkServer.RegisterHandler<ItemsMsg>((Action<NetworkConnectionToClient, ItemsMsg>)OnServer, true);
        }

        // the host's reply
        static void OnClient(ItemsMsg m) { Handle(null, m.data); }

        // one from a player
        static void OnServer(NetworkConnectionToClient conn, ItemsMsg m) { Handle(conn, m.data); }

        // A null connection means the message came from the host; anything undecodable is dropped.
        static void Handle(NetworkConnectionToClient conn, byte[] data)
        {
            try
            {
                Msg msg;
                // Once the runtime is dead every message is dropped.
                if (Rt.Dead || !Proto.TryDecode(data, out msg)) return;
                if (conn == null) Gate.OnHostMessage(msg);
                else Gate.OnClientMessage(conn, msg);
            }
            catch (Exception e) { Safe.Fail("Net.Handle", e); }
        }

        // One payload to everyone in the match.
        public static void Broadcast(byte[] payload) { SendList(Matched, payload); }

        // To a list of connections; the host's own connection takes the direct call.
        public static void SendList(List<NetworkConnectionToClient> to, byte[] payload)
        {
            foreach (NetworkConnectionToClient c in to)
            {
                // The host's own client gets the message at once, as a reply from the host.
                if (c is LocalConnectionToClient) Handle(null, payload);
                else c.Send(new ItemsMsg { data = payload }, 0);
            }
        }

        // Only while gated.  On the host the message is handled at once as coming from its own connection.
        public static void SendToHost(byte[] payload)
        {
            // Outside the gate the message is dropped silently.
            if (!Rt.GateOn) return;
            // On the host the message goes straight to the server side under the host's own
            // connection, the way a client's would.
            if (NetworkServer.active && NetworkServer.localConnection != null) { Handle(NetworkServer.localConnection, payload); return; }
            NetworkClient.Send(new ItemsMsg { data = payload }, 0);
        }

        // The connections of everyone who currently plays, kept by the gate.
        public static readonly List<NetworkConnectionToClient> Matched = new List<NetworkConnectionToClient>();
    }
}
