// Stand-in for Unity's UNet (UnityEngine.Networking): the network manager's count of connected players, set by the caller.
namespace UnityEngine.Networking
{
    public class NetworkManager
    {
        public static NetworkManager singleton = new NetworkManager();
        public int numPlayers;
    }
}
