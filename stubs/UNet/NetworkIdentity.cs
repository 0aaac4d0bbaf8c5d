// Stand-in for Unity's networking library (UNet, UnityEngine.Networking): network ids of object identities, and the client's lookup of a local object by id.
using System.Linq;

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; }
        public static implicit operator NetworkInstanceId(uint value) => new NetworkInstanceId(value);
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public override bool Equals(object o) => o is NetworkInstanceId i && i.Value == Value;
        public override int GetHashCode() => (int)Value;
        public override string ToString() => Value.ToString();
    }

    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            Object.FindObjectsOfType<NetworkIdentity>().FirstOrDefault(i => i.netId == netId)?.gameObject;
    }
}
