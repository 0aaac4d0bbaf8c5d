using System.Linq;
using UnityEngine;

namespace TellaDor.Services
{
    /// <summary>
    /// Base of the services that live on a scene GameObject.
    /// </summary>
    public abstract class MonoService : MonoBehaviour, IService
    {
        public virtual string ServiceName => GetType().Name;
        public bool IsServiceReady { get; protected set; }
        public abstract event ServiceReady OnServiceReady;
        public abstract event ServiceInitializationFailed OnServiceFailed;

        // True when another live instance of this service exists (a second copy in the scene).
        protected bool CheckInstance() => FindObjectsOfType(GetType()).Any(o => o != this);
    }
}
