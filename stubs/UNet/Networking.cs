// Stand-in for Unity's networking library (UNet, UnityEngine.Networking): messages, connections and an in-process loopback server and client.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class MsgType
    {
        public const short Connect = 32;
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        public NetworkWriter() { writer = new BinaryWriter(stream); }
        public void Write(int value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }
        public int ReadInt32() => reader.ReadInt32();
        public float ReadSingle() => reader.ReadSingle();
    }

    public class NetworkMessage
    {
        public NetworkConnection conn;
        internal byte[] data;

        // Each read deserializes the received bytes afresh, so several handlers may read one message.
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(new NetworkReader(data));
            return msg;
        }
    }

    // One end of a link: what it sends is serialized and handed to the handlers of the other end.
    public class NetworkConnection
    {
        static int lastId;
        internal NetworkConnection peer;
        internal readonly Dictionary<short, NetworkMessageDelegate> handlers;
        public int connectionId { get; } = ++lastId;
        public bool isConnected => peer != null;

        internal NetworkConnection(Dictionary<short, NetworkMessageDelegate> handlers) { this.handlers = handlers; }

        public bool Send(short msgType, MessageBase msg)
        {
            if (peer == null) return false;
            var writer = new NetworkWriter();
            msg?.Serialize(writer);
            peer.Receive(msgType, writer.ToArray());
            return true;
        }

        internal void Receive(short msgType, byte[] data)
        {
            if (handlers.TryGetValue(msgType, out var handler))
                handler(new NetworkMessage { conn = this, data = data });
            else
                Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
        }
    }

    // The server of this process, listening on a port number that clients of the same process connect to.
    public static class NetworkServer
    {
        static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        public static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
        public static bool active { get; private set; }
        public static int listenPort { get; private set; }

        /// <summary>
        /// Only records the port and marks the server active; UNet's Listen binds a real socket and
        /// can fail.
        /// </summary>
        public static bool Listen(int port) { active = true; listenPort = port; return true; }
        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        public static void UnregisterHandler(short msgType) => handlers.Remove(msgType);

        public static void Reset()
        {
            foreach (var c in connections) c.peer.peer = null;
            connections.Clear();
            handlers.Clear();
            active = false;
        }

        internal static NetworkConnection Accept(NetworkConnection client)
        {
            var conn = new NetworkConnection(handlers) { peer = client };
            client.peer = conn;
            connections.Add(conn);
            if (handlers.ContainsKey(MsgType.Connect)) conn.Receive(MsgType.Connect, new byte[0]);
            return conn;
        }
    }

    public class NetworkClient
    {
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        public NetworkConnection connection { get; private set; }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

        // Connects to the server of this process when it listens on that port; the address must be this machine.
        public void Connect(string serverIp, int serverPort)
        {
            connection = new NetworkConnection(handlers);
            // Only a listening server in this process is reached. The link and both Connect
            // handlers run inside this call, whereas UNet connects over the network and reports
            // Connect later.
            if ((serverIp == "127.0.0.1" || serverIp == "localhost") && NetworkServer.active && NetworkServer.listenPort == serverPort)
            {
                NetworkServer.Accept(connection);
                if (handlers.ContainsKey(MsgType.Connect)) connection.Receive(MsgType.Connect, new byte[0]);
            }
        }
    }
}
