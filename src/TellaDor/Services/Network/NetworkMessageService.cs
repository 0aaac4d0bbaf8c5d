/*
 * Sends and receives the program's messages over UNet. Client handlers are kept as
 * NetworkMessageID entries. For each message type, one UNet handler is registered on the client,
 * and it fans each message out to every entry of that type. Because of this, the entries outlive
 * client replacement and are re-registered by ListenAll. The server side registers directly on the
 * static NetworkServer. Each message class writes its fields in a fixed order, and its Deserialize
 * must read them back in the same order.
 */
using System;
using System.Collections.Generic;
using TellaDor.Configuration;
using TellaDor.Services.Network;
using TellaDor.Services.Network.Messages;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

namespace TellaDor.Services
{
    // The program's network message ids (UNet message types above the library's own).
    public enum NetMessageType : short { DEFORMABLEMESH_INITIALSTATUS = 100, VEHICLE_CAMERA_PIVOTS = 101, TRAFFICLIGHT_INFO, TRAFFICLIGHT_REQUEST, NET_ERROR, TELEMETRY_INFO }

    // Errors a station reports to the instructor (e.g. a refused traffic change).
    public enum NetError { TRAFFIC = 1, TRAFFIC_ENTITIES }

    public interface INetworkMessageService
    {
        void ServerSendMessageToClient(NetworkConnection conn, NetMessageType type, MessageBase msg);
        NetworkMessageID RegisterClientMessageHandler<T>(NetMessageType type, Action<BaseNetMessage> handler) where T : BaseNetMessage, new();
        void UnRegisterClientMessageHandler(NetworkMessageID id);
        void RegisterServerMessageHandler(NetMessageType type, NetworkMessageDelegate handler);
        void UnRegisterServerMessageHandler(NetMessageType type);
        void RegisterServerBroadcastOthers<T>(NetMessageType type) where T : BaseNetMessage, new();
        void ClientSendMessageToServer(NetMessageType type);
        void ClientSendMessageToServer(NetMessageType type, BaseNetMessage msg);
        void ClientSendErrorMessage(NetError error);
    }

    // Sends the program's messages over the UNet connections. Its client is the station's link to the server: set by
    // whoever links the station, else connected (again, when the link is down) to the configured Network_ServerIP and
    // Network_Port (this machine by default) when it first has to send.
    public class NetworkMessageService : INetworkMessageService
    {
        [InjectOptional] IConfiguration configuration;
        NetworkClient client;
        /// <summary>
        /// Owned here and independent of the current client, so a replacement client gets the same
        /// handlers.
        /// </summary>
        readonly List<NetworkMessageID> clientHandlers = new List<NetworkMessageID>();

        /// <summary>
        /// Sends on the given connection only; this path does not involve the client.
        /// </summary>
        public void ServerSendMessageToClient(NetworkConnection conn, NetMessageType type, MessageBase msg) => conn.Send((short)type, msg);

        public NetworkClient Client
        {
            get
            {
                // Any access while the connection is not up builds and connects a new client.
                if (client != null && client.connection.isConnected) return client;
                client = new NetworkClient();
                ListenAll();
                // UNet's Connect is asynchronous, so the returned client may not be connected yet.
                client.Connect(configuration?.GetValue("Network_ServerIP") ?? "127.0.0.1",
                    configuration != null && configuration.TryGetValue("Network_Port", out int port) ? port : 7777);
                return client;
            }
            // Re-registers every known message type on the assigned client.
            set { client = value; ListenAll(); }
        }

        /// <summary>
        /// The set removes repeats, so each message type gets one UNet handler however many entries
        /// share it.
        /// </summary>
        void ListenAll() { foreach (var t in new HashSet<NetMessageType>(clientHandlers.ConvertAll(h => h.Type))) Listen(t); }

        /// <summary>
        /// The entries are looked up when each message arrives. Entries added later for an already
        /// registered type are therefore reached, and removed ones are no longer called.
        /// </summary>
        void Listen(NetMessageType type) => client?.RegisterHandler((short)type, m => { foreach (var h in clientHandlers.FindAll(h => h.Type == type)) h.Handler(m); });

        public NetworkMessageID RegisterClientMessageHandler<T>(NetMessageType type, Action<BaseNetMessage> handler) where T : BaseNetMessage, new()
        {
            // Each entry reads its own copy of the message as T before calling the handler.
            var id = new NetworkMessageID(type, m => handler(m.ReadMessage<T>()));
            clientHandlers.Add(id);
            // The entry is added before Client is read, so if the getter builds a new client, its
            // ListenAll already covers this type.
            if (Client.connection.isConnected) Listen(type);
            return id;
        }

        /// <summary>
        /// Removes by reference; the UNet handler stays registered but no longer finds this entry.
        /// </summary>
        public void UnRegisterClientMessageHandler(NetworkMessageID id) => clientHandlers.Remove(id);

        public void RegisterServerMessageHandler(NetMessageType type, NetworkMessageDelegate handler) => NetworkServer.RegisterHandler((short)type, handler);

        public void UnRegisterServerMessageHandler(NetMessageType type) => NetworkServer.UnregisterHandler((short)type);

        // The server hands each message of this type on to every other connected station.
        public void RegisterServerBroadcastOthers<T>(NetMessageType type) where T : BaseNetMessage, new() =>
            NetworkServer.RegisterHandler((short)type, m =>
            {
                // Read once and the same message is sent to each other connection; the sender's
                // own connection is skipped.
                var msg = m.ReadMessage<T>();
                foreach (var c in NetworkServer.connections.ToArray()) if (c != m.conn) c.Send((short)type, msg);
            });

        public void ClientSendMessageToServer(NetMessageType type) => ClientSendMessageToServer(type, null);

        /// <summary>
        /// Goes through the Client getter, so sending may first build a client and start
        /// connecting.
        /// </summary>
        public void ClientSendMessageToServer(NetMessageType type, BaseNetMessage msg) => Client.connection.Send((short)type, msg);

        public void ClientSendErrorMessage(NetError error)
        {
            Debug.LogWarning("[Network] error " + error);
            // The error travels as its int value, for example TRAFFIC_ENTITIES as 2.
            ClientSendMessageToServer(NetMessageType.NET_ERROR, new ErrorNetMessage { error = (int)error });
        }
    }
}

namespace TellaDor.Services.Network
{
    // A client handler registration, given back to unregister it.
    public class NetworkMessageID
    {
        public readonly NetMessageType Type;
        internal readonly Action<NetworkMessage> Handler;
        /// <summary>
        /// Internal constructor: only this assembly creates registrations, through
        /// RegisterClientMessageHandler.
        /// </summary>
        internal NetworkMessageID(NetMessageType type, Action<NetworkMessage> handler) { Type = type; Handler = handler; }
    }
}

namespace TellaDor.Services.Network.Messages
{
    /// <summary>
    /// Common base that limits the generic register methods to the program's messages.
    /// </summary>
    public class BaseNetMessage : MessageBase { }

    public class ErrorNetMessage : BaseNetMessage
    {
        public int error;
        public override void Serialize(NetworkWriter writer) => writer.Write(error);
        public override void Deserialize(NetworkReader reader) => error = reader.ReadInt32();
    }

    // One traffic light's state: id, light on, seconds left in it, barrier angle (degrees about x).
    public class TrafficLightNetMessage : BaseNetMessage
    {
        public int trafficLightId;
        public TSTrafficLight.LightType lightOn;
        public int timer;
        public int rotX;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(trafficLightId);
            // The light is sent as its int value and cast back on reading, so both ends must share
            // the same LightType order.
            writer.Write((int)lightOn);
            writer.Write(timer);
            writer.Write(rotX);
        }

        public override void Deserialize(NetworkReader reader)
        {
            trafficLightId = reader.ReadInt32();
            lightOn = (TSTrafficLight.LightType)reader.ReadInt32();
            timer = reader.ReadInt32();
            rotX = reader.ReadInt32();
        }
    }

    // A networked object's id.
    public class NetIdentityNetMessage : BaseNetMessage
    {
        public NetworkInstanceId instanceId;
        public NetIdentityNetMessage() { }
        public NetIdentityNetMessage(NetworkInstanceId instanceId) { this.instanceId = instanceId; }
        /// <summary>
        /// The uint id is sent as its int bit pattern and cast back, so values above int.MaxValue
        /// round-trip.
        /// </summary>
        public override void Serialize(NetworkWriter writer) => writer.Write((int)instanceId.Value);
        public override void Deserialize(NetworkReader reader) => instanceId = new NetworkInstanceId((uint)reader.ReadInt32());
    }

    // A chunk of a deformable surface's map (red channel), sent to a newly connected station: surface id, total pixels, chunk.
    public class DefSurfInitialStatusMessage : BaseNetMessage
    {
        public int id, pixelsLength;
        public float[] texture;

        public DefSurfInitialStatusMessage() { }

        /// <summary>
        /// Copies only the first count values, so a chunk can be cut from a larger buffer. count
        /// must not exceed texture.Length, or Array.Copy throws.
        /// </summary>
        public DefSurfInitialStatusMessage(int id, int pixelsLength, int count, float[] texture)
        {
            this.id = id;
            this.pixelsLength = pixelsLength;
            this.texture = new float[count];
            System.Array.Copy(texture, this.texture, count);
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(id);
            writer.Write(pixelsLength);
            // The length is written before the values, so the reader allocates exactly that many.
            writer.Write(texture.Length);
            foreach (var v in texture) writer.Write(v);
        }

        public override void Deserialize(NetworkReader reader)
        {
            id = reader.ReadInt32();
            pixelsLength = reader.ReadInt32();
            // The array size comes from the length prefix that Serialize wrote.
            texture = new float[reader.ReadInt32()];
            for (int i = 0; i < texture.Length; i++) texture[i] = reader.ReadSingle();
        }
    }
}
