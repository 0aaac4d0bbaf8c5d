using System;
using System.Collections.Generic;
using TellaDor.Services.Network;
using TellaDor.Services.Network.Messages;
using UnityEngine.Networking;

namespace TellaDor.Services
{
    // The program's network message ids (UNet message types above the library's own).
    public enum NetMessageType : short { DEFORMABLEMESH_INITIALSTATUS = 100, VEHICLE_CAMERA_PIVOTS = 101 }

    public interface INetworkMessageService
    {
        void ServerSendMessageToClient(NetworkConnection conn, NetMessageType type, MessageBase msg);
        NetworkMessageID RegisterClientMessageHandler<T>(NetMessageType type, Action<BaseNetMessage> handler) where T : BaseNetMessage, new();
        void UnRegisterClientMessageHandler(NetworkMessageID id);
        void RegisterServerBroadcastOthers<T>(NetMessageType type) where T : BaseNetMessage, new();
        void ClientSendMessageToServer(NetMessageType type, BaseNetMessage msg);
    }

    // Sends the program's messages over the UNet connections.
    public class NetworkMessageService : INetworkMessageService
    {
        public void ServerSendMessageToClient(NetworkConnection conn, NetMessageType type, MessageBase msg) => conn.Send((short)type, msg);

        // The station's client (null while not linked); the handlers registered by type are kept and served through it.
        readonly List<NetworkMessageID> clientHandlers = new List<NetworkMessageID>();
        NetworkClient client;
        public NetworkClient Client
        {
            get => client;
            set { client = value; foreach (var h in clientHandlers) Listen(h); }
        }

        void Listen(NetworkMessageID id) => client?.RegisterHandler((short)id.Type, m =>
        {
            var msg = id.Read(m);
            foreach (var h in clientHandlers.ToArray()) if (h.Type == id.Type) h.Handler(msg);
        });

        public NetworkMessageID RegisterClientMessageHandler<T>(NetMessageType type, Action<BaseNetMessage> handler) where T : BaseNetMessage, new()
        {
            var id = new NetworkMessageID(type, handler, m => m.ReadMessage<T>());
            clientHandlers.Add(id);
            Listen(id);
            return id;
        }

        public void UnRegisterClientMessageHandler(NetworkMessageID id) => clientHandlers.Remove(id);

        // The server hands each message of this type on to every other connected station.
        public void RegisterServerBroadcastOthers<T>(NetMessageType type) where T : BaseNetMessage, new() =>
            NetworkServer.RegisterHandler((short)type, m =>
            {
                var msg = m.ReadMessage<T>();
                foreach (var c in NetworkServer.connections.ToArray()) if (c != m.conn) c.Send((short)type, msg);
            });

        public void ClientSendMessageToServer(NetMessageType type, BaseNetMessage msg) => client?.connection?.Send((short)type, msg);
    }
}

namespace TellaDor.Services.Network
{
    // A client handler registration, given back to unregister it.
    public class NetworkMessageID
    {
        public readonly NetMessageType Type;
        internal readonly Action<BaseNetMessage> Handler;
        internal readonly Func<NetworkMessage, BaseNetMessage> Read;
        internal NetworkMessageID(NetMessageType type, Action<BaseNetMessage> handler, Func<NetworkMessage, BaseNetMessage> read) { Type = type; Handler = handler; Read = read; }
    }
}

namespace TellaDor.Services.Network.Messages
{
    public class BaseNetMessage : MessageBase { }

    // A networked object's id.
    public class NetIdentityNetMessage : BaseNetMessage
    {
        public NetworkInstanceId instanceId;
        public NetIdentityNetMessage() { }
        public NetIdentityNetMessage(NetworkInstanceId instanceId) { this.instanceId = instanceId; }
        public override void Serialize(NetworkWriter writer) => writer.Write((int)instanceId.Value);
        public override void Deserialize(NetworkReader reader) => instanceId = new NetworkInstanceId((uint)reader.ReadInt32());
    }

    // A chunk of a deformable surface's map (red channel), sent to a newly connected station: surface id, total pixels, chunk.
    public class DefSurfInitialStatusMessage : MessageBase
    {
        public int id, pixelsLength;
        public float[] texture;

        public DefSurfInitialStatusMessage() { }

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
            writer.Write(texture.Length);
            foreach (var v in texture) writer.Write(v);
        }

        public override void Deserialize(NetworkReader reader)
        {
            id = reader.ReadInt32();
            pixelsLength = reader.ReadInt32();
            texture = new float[reader.ReadInt32()];
            for (int i = 0; i < texture.Length; i++) texture[i] = reader.ReadSingle();
        }
    }
}
