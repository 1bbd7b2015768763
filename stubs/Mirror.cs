// Stand-in for Mirror (networking): one process holds the host's server, its local client and any
// extra clients; a message sent to a connection is written, read back and handed to that side's handler.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    public static class Writer<T> { public static Action<NetworkWriter, T> write; }
    public static class Reader<T> { public static Func<NetworkReader, T> read; }

    public class NetworkWriter
    {
        internal readonly MemoryStream stream = new();
        internal readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream); }
        public byte[] ToArray() { w.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        internal readonly BinaryReader r;
        public NetworkReader(byte[] bytes) { r = new BinaryReader(new MemoryStream(bytes, false)); }
    }

    public static class NetworkWriterExtensions
    {
        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] buffer)
        {
            // as Mirror: the length plus one, 0 standing for null
            writer.w.Write(buffer == null ? 0u : checked((uint)buffer.Length + 1));
            if (buffer != null) writer.w.Write(buffer);
        }
    }

    public static class NetworkReaderExtensions
    {
        public static byte[] ReadBytesAndSize(this NetworkReader reader)
        {
            uint n = reader.r.ReadUInt32();
            if (n == 0) return null;
            var b = reader.r.ReadBytes((int)(n - 1));
            if (b.Length != n - 1) throw new EndOfStreamException("ReadBytesAndSize: not enough data");
            return b;
        }
    }

    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        public bool isAuthenticated;
        public NetworkIdentity identity { get; set; }
        protected NetworkConnection(int connectionId) { this.connectionId = connectionId; }

        /// <summary>
        /// Unlike Mirror, delivery here is synchronous: the receiving side's handler runs before
        /// Send returns, with no batching or transport in between. The channelId argument is
        /// ignored, so every channel behaves alike.
        /// </summary>
        public void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
        {
            var w = new NetworkWriter();
            if (Writer<T>.write == null) throw new InvalidOperationException("no writer for " + typeof(T).Name);
            Writer<T>.write(w, message);
            Deliver(typeof(T), w.ToArray());
        }

        internal abstract void Deliver(Type type, byte[] bytes);

        internal static T Read<T>(byte[] bytes) => Reader<T>.read(new NetworkReader(bytes));
    }

    /// The server's view of one client. A client that is not the host's own keeps what reaches it in Inbox.
    public class NetworkConnectionToClient : NetworkConnection
    {
        public readonly List<(Type type, byte[] bytes)> Inbox = new();
        public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId) { }
        internal override void Deliver(Type type, byte[] bytes) => Inbox.Add((type, bytes));
        public void Disconnect() => NetworkServer.RemoveConnection(connectionId);
    }

    /// The host's own client: what the server sends it goes to NetworkClient's handlers.
    public class LocalConnectionToClient : NetworkConnectionToClient
    {
        public LocalConnectionToClient() : base(0) { }
        internal override void Deliver(Type type, byte[] bytes) => NetworkClient.Receive(type, bytes);
    }

    /// The local client's way to the server; in one process it reaches NetworkServer's handlers as the host's connection.
    public class NetworkConnectionToServer : NetworkConnection
    {
        public NetworkConnectionToServer() : base(0) { }
        internal override void Deliver(Type type, byte[] bytes) => NetworkServer.Receive(NetworkServer.localConnection, type, bytes);
    }

    public static class NetworkServer
    {
        public static Dictionary<int, NetworkConnectionToClient> connections = new();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new();
        static readonly Dictionary<Type, (Action<NetworkConnectionToClient, byte[]> run, bool auth)> handlers = new();
        static uint nextNetId;
        static int nextConnectionId;
        public static LocalConnectionToClient localConnection { get; private set; }
        public static bool active { get; private set; }

        /// <summary>
        /// The maxConns argument is ignored. Unlike Mirror, where Listen only starts the server,
        /// this also registers the host's connection under id 0 and connects the local client.
        /// </summary>
        public static void Listen(int maxConns)
        {
            active = true;
            localConnection = new LocalConnectionToClient { isAuthenticated = true };
            connections[0] = localConnection;
            NetworkClient.ConnectHost();
        }

        public static NetworkConnectionToClient AddClient()
        {
            var c = new NetworkConnectionToClient(++nextConnectionId) { isAuthenticated = true };
            connections[c.connectionId] = c;
            return c;
        }

        internal static void RemoveConnection(int id)
        {
            if (connections.TryGetValue(id, out var c) && c.identity != null) Destroy(c.identity.gameObject);
            connections.Remove(id);
        }

        public static void Shutdown()
        {
            active = false; connections.Clear(); handlers.Clear(); spawned.Clear(); localConnection = null;
            NetworkClient.Shutdown();
        }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
            => handlers[typeof(T)] = ((c, b) => handler(c, NetworkConnection.Read<T>(b)), requireAuthentication);

        /// A message from a client's connection reaches the server's handler, as it would arrive over the wire.
        public static void Receive(NetworkConnectionToClient from, Type type, byte[] bytes)
        {
            // A message with no registered handler, or one from an unauthenticated connection
            // whose handler requires authentication, is silently dropped here. Mirror logs a
            // warning and disconnects the sender in such cases.
            if (!active || !handlers.TryGetValue(type, out var h)) return;
            if (h.auth && !from.isAuthenticated) return;
            h.run(from, bytes);
        }

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            // Mirror refuses to spawn an object with no NetworkIdentity and logs an error. This
            // stub instead adds the component.
            var ni = obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();
            if (ni.netId == 0) ni.netId = ++nextNetId;
            ni.connectionToClient = ownerConnection;
            if (ownerConnection != null && ownerConnection.identity == null) ownerConnection.identity = ni;
            ni.isLocalPlayer = ownerConnection is LocalConnectionToClient;
            spawned[ni.netId] = ni;
            if (NetworkClient.active) NetworkClient.spawned[ni.netId] = ni;
        }

        public static void Destroy(GameObject obj)
        {
            var ni = obj.GetComponent<NetworkIdentity>();
            if (ni != null) { spawned.Remove(ni.netId); NetworkClient.spawned.Remove(ni.netId); }
            UnityEngine.Object.Destroy(obj);
        }
    }

    public static class NetworkClient
    {
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new();
        static readonly Dictionary<Type, (Action<byte[]> run, bool auth)> handlers = new();
        public static bool active { get; private set; }
        public static NetworkConnectionToServer connection { get; private set; }

        internal static void ConnectHost() { active = true; connection = new NetworkConnectionToServer { isAuthenticated = true }; }
        internal static void Shutdown() { active = false; connection = null; handlers.Clear(); spawned.Clear(); }

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
            => handlers[typeof(T)] = (b => handler(NetworkConnection.Read<T>(b)), requireAuthentication);

        public static void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
        {
            if (connection == null) throw new InvalidOperationException("NetworkClient.Send with no connection");
            connection.Send(message, channelId);
        }

        internal static void Receive(Type type, byte[] bytes)
        {
            if (!active || !handlers.TryGetValue(type, out var h)) return;
            if (h.auth && !connection.isAuthenticated) return;
            h.run(bytes);
        }
    }

    public static class NetworkTime
    {
        /// <summary>
        /// This is only the local clock, unlike Mirror, which estimates the server's time from
        /// synchronised snapshots.
        /// </summary>
        public static double time => Time.timeAsDouble;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public uint netId => netIdentity == null ? 0 : netIdentity.netId;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool isServer => NetworkServer.active;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;
    }

    /// A list the server changes and every client mirrors; in one process both read the same list.
    public class SyncList<T> : List<T>
    {
        public void Set(int index, T value) { this[index] = value; }
    }
}
