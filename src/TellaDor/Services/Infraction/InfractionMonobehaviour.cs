using System;
using UnityEngine;

namespace TellaDor.Services.Infraction
{
    // Base of the vehicle's infraction components. Each carries its identity (id, category, locution key); the
    // infraction service sets it from the infraction catalogue when it is not set, subscribes OnInfraction and calls
    // Init once the vehicle is ready, and Dispose at the end.
    public abstract class InfractionMonobehaviour : MonoBehaviour, IDisposable
    {
        public int infractionId;
        public InfractionCategory category;
        public string locutionKey;

        protected bool _initialized;

        public event Action<InfractionMonobehaviour> OnInfraction;

        public abstract void Init();
        public abstract bool IsInfringing();

        public virtual void Dispose()
        {
            _initialized = false;
            enabled = false;
            StopAllCoroutines();
        }

        protected void FireInfractionEvent()
        {
            if (OnInfraction != null) OnInfraction(this);
            else Debug.LogWarning($"[Infraction] {GetType().Name} fired with no infraction service listening");
        }
    }
}
