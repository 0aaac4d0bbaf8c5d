using UnityEngine;

namespace TellaDor.Services.Registry
{
    // The stable identity of a prefab in the registry.
    public class RegistrableIdentity : MonoBehaviour
    {
        public string GUID;
    }
}
