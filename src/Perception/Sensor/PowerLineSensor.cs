/*
 * Reports whether anything solid touches a perceived power line by watching the line's trigger
 * events. On each Update, every perceived entity tagged as a power line that is not yet registered
 * has its RigidBodyObservable subscribed, whatever its distance. A trigger entry by a collider
 * that is neither a trigger nor tagged Player adds that collider to the contact list, and exits
 * remove it. When the list empties on an exit, the line is unsubscribed and dropped from the
 * dictionary, so the next Update can register it again if it is still perceived. PowerLineDetected
 * is true while the contact list is not empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Perception.Stimulus;
using UnityEngine;
using VehicleDynamics;
using VehiclePhysics;

namespace Perception.Sensor
{
    [Serializable]
    public class PowerLineSensor : SensorBase
    {
        [Range(0.1f, 20f)]
        public float maxDistance;

        [HideInInspector]
        public bool PowerLineDetected => _powerLineInContact?.Count > 0;
        
        private IEnumerable<SightStimulus> EntitiesDetected { get; set; }

        /// <summary>
        /// A field that is overwritten for each entity; it holds only the last stimulus that was
        /// checked.
        /// </summary>
        private GameObject stimulusGO;
        
        private Dictionary<GameObject, RigidBodyObservable> _powerLineObservables;
        private List<GameObject> _powerLineInContact;


        /// <summary>
        /// Inicialización del sensor
        /// </summary>
        public void Init(IEnumerable<SightStimulus> entitiesDetected)
        {
            _powerLineObservables = new Dictionary<GameObject, RigidBodyObservable>();
            _powerLineInContact = new List<GameObject>();
            EntitiesDetected = entitiesDetected;
        }

        public override void Update()
        {
            if (!enabled)
            {
                return;
            }

            CheckEntities();
        }
        
        /// <summary>
        /// Funcionalidad del sensor
        /// </summary>
        public override void FinalizeInScene()
        {
            if (!enabled)
            {
                return;
            }
            
            // A copy is iterated because RemoveObservable removes keys from the dictionary.
            foreach (var observable in _powerLineObservables.ToList())
            {
                RemoveObservable(observable.Key, observable.Value);
            }
            // The dictionary is emptied but kept, while the contact list is dropped, so
            // PowerLineDetected reads false afterwards.
            _powerLineObservables.Clear();
            _powerLineInContact = null;
            _powerLineObservables.Clear();
            _powerLineInContact = null;
        }
        
        private void CheckEntities()
        {
            foreach (var entity in EntitiesDetected)
            {
                // Each stimulus source is taken to be a Transform, cast with as.
                stimulusGO = (entity.Source as Transform).gameObject;
                var isPowerLine = ObjectUtil.IsNotNull(entity.multiTag) && entity.multiTag.Tags.Contains(Tags.PowerLine);
                var isIncluded = _powerLineObservables.Keys.Contains(stimulusGO);

                // The inclusion check keeps Dictionary.Add from throwing on a line that is already
                // registered.
                if (isPowerLine && !isIncluded)
                {
                    var rigidbodyObservable = stimulusGO
                        .GetComponent<RigidBodyObservable>();
                
                    AddObservable(stimulusGO, rigidbodyObservable);
                }
            }
        }

        private void RemoveObservable(GameObject go, RigidBodyObservable rigidbodyObservable)
        {
            if (ObjectUtil.IsNotNull(rigidbodyObservable))
            {
                rigidbodyObservable.OnTriggerEnterObserver -= PowerLineInContact;
                rigidbodyObservable.OnTriggerExitObserver -= PowerLineOutContact;
            }

            _powerLineObservables.Remove(go);
        }

        private void AddObservable(GameObject go, RigidBodyObservable rigidbodyObservable)
        {
            if (ObjectUtil.IsNotNull(rigidbodyObservable))
            {
                rigidbodyObservable.OnTriggerEnterObserver += PowerLineInContact;
                rigidbodyObservable.OnTriggerExitObserver += PowerLineOutContact;
            }

            _powerLineObservables.Add(go, rigidbodyObservable);
        }

        private void PowerLineOutContact(Collider col, GameObject self)
        {
            // self is the line whose trigger was left; this is checked before the contact list
            // changes.
            var isIncluded = _powerLineObservables.Keys.Contains(self);

            // Remove drops only one occurrence, and entries are added without a duplicate check,
            // so each enter needs its own exit.
            if (_powerLineInContact.Contains(col.gameObject))
            {
                _powerLineInContact.Remove(col.gameObject);
            }

            // The line that was left is unsubscribed only once nothing touches, so the exits of the
            // other colliders still arrive.
            if (isIncluded && !PowerLineDetected)
            {
                RemoveObservable(self, _powerLineObservables[self]);
            }
        }

        private void PowerLineInContact(Collider col, GameObject self)
        {
            // Player-tagged colliders and trigger colliders never count as contact.
            if (!col.CompareTag("Player") && !col.isTrigger)
            {
                _powerLineInContact.Add(col.gameObject);
            }
        }
    }
}
