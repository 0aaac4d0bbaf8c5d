using System;
using UnityEngine;

namespace Perception
{
    // Relays the trigger messages of its object (or of the colliders of its rigidbody) as events: (other collider, self).
    public class RigidBodyObservable : MonoBehaviour
    {
        public event Action<Collider, GameObject> OnTriggerEnterObserver;
        public event Action<Collider, GameObject> OnTriggerExitObserver;

        void OnTriggerEnter(Collider other) => OnTriggerEnterObserver?.Invoke(other, gameObject);
        void OnTriggerExit(Collider other) => OnTriggerExitObserver?.Invoke(other, gameObject);
    }
}
