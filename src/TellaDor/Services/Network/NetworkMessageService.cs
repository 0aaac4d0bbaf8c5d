using UnityEngine.Networking;

namespace TellaDor.Services
{
    // The program's network message ids (UNet message types above the library's own).
    public enum NetMessageType : short { DEFORMABLEMESH_INITIALSTATUS = 100 }

    public interface INetworkMessageService
    {
        void ServerSendMessageToClient(NetworkConnection conn, NetMessageType type, MessageBase msg);
    }

    // Sends the program's messages over the UNet connections.
    public class NetworkMessageService : INetworkMessageService
    {
        public void ServerSendMessageToClient(NetworkConnection conn, NetMessageType type, MessageBase msg) => conn.Send((short)type, msg);
    }
}

namespace TellaDor.Services.Network.Messages
{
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
