/*
 * Tracks expansion joints near the vehicle in two ways and reports wheel entry and exit through
 * OnActivation. Each Update, CheckEntities scans the perceived stimuli for entities tagged as
 * expansion joints. It subscribes to the trigger events of those within maxDistance and
 * unsubscribes those farther away, and the trigger callbacks keep the list of snow-plow colliders
 * touching a joint. CheckWheelsContact then runs only while some tagged entity is perceived. It
 * tests every wheel of the main vehicle, first by the physic material of its last ground hit and
 * otherwise by a sphere sweep along its movement since the previous frame. Init must run before
 * Update, because it creates the collections and the ground layer mask that both passes use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VehicleDynamics;
using VehiclePhysics;
using static VehiclePhysics.VehicleBase;
using Perception;
using Perception.Stimulus;

namespace Perception.Sensor
{
    [Serializable]
    public class ExpansionJointSensor : SensorBase
    {
        /// <summary>
        /// Compared against each stimulus's minDistance: with 2, an entity at 1.5 gets its trigger
        /// events subscribed and one at 3 is unsubscribed.
        /// </summary>
        [Range(0.1f, 5f)]
        public float maxDistance;

        /// <summary>
        /// A collider is counted here only while it is inside a subscribed joint's trigger; before
        /// Init or after FinalizeInScene the list is null, so null &gt; 0 gives false.
        /// </summary>
        [HideInInspector]
        public bool ExpasionJointDetected => _expansionJointInContact?.Count > 0;

        // Métodos privados para facilitar la implementación de la interacción con Tags
        #region private methods to encapsulate tags
        private IEnumerable<SightStimulus> EntitiesDetected { get; set; }
        #endregion
        
        // Dictionary con todas las junta de dilatación de la escena con sus correspondientes observables
        private Dictionary<GameObject, RigidBodyObservable> _expansionJointObservables;
        // List de junta de dilatación que están en contacto
        private List<GameObject> _expansionJointInContact;
        
        /// <summary>
        /// Raised with true when some wheel starts touching a joint, and with false when wheels
        /// leave it or the joint area is no longer perceived.
        /// </summary>
        public event Action<bool> OnActivation;

        private IVehicleService vehicleService;
        

        /// <summary>
        /// Inicialización del sensor
        /// </summary>
        public void Init(IEnumerable<SightStimulus> entitiesDetected, IVehicleService vehicleService)
        {
            _expansionJointObservables = new Dictionary<GameObject, RigidBodyObservable>();
            _expansionJointInContact = new List<GameObject>();
            EntitiesDetected = entitiesDetected;
            
            this.vehicleService = vehicleService;
            // Two layer bits are ORed into one mask for the sphere casts; Unity's NameToLayer
            // returns -1 for an unknown name, and C# masks the shift count, so 1 << -1 sets bit
            // 31.
            pGroundLayer = 1 << LayerMask.NameToLayer("P_Ground");
            pGroundLayer |= 1 << LayerMask.NameToLayer("P_GroundTerrain");
        }

        public override void Update()
        {
            // While disabled, the last reported contact state and all subscriptions stay as they
            // are.
            if (!enabled)
            {
                return;
            }
            
            // The order matters: CheckEntities sets expansionJointInArea, and CheckWheelsContact
            // reads it in the same frame.
            CheckEntities();
            CheckWheelsContact();
        }

        private void CheckEntities()
        {
            // Cleared every frame, so a frame with no tagged stimulus makes CheckWheelsContact
            // force an exit.
            expansionJointInArea = false;
            foreach (var entity in EntitiesDetected)
            {
                if (ObjectUtil.IsNotNull(entity.multiTag) && entity.multiTag.Tags.Contains(Tags.ExpansionJoint))
                {
                    expansionJointInArea = true;
                    // A tagged entity beyond maxDistance still counts as in the area for the wheel
                    // checks; only its trigger subscription depends on the distance.
                    if (entity.minDistance <= maxDistance)
                    {
                        // The key check keeps Dictionary.Add in AddObservable from throwing on an
                        // entity that is already registered.
                        if (!_expansionJointObservables.Keys.Contains((entity.Source as Transform).gameObject))
                        {
                            // GetComponent may return null; the key is still stored, so the lookup
                            // is not repeated while the entity stays close.
                            var rigidbodyObservable = (entity.Source as Transform).gameObject.GetComponent<RigidBodyObservable>();
                            AddObservable((entity.Source as Transform).gameObject, rigidbodyObservable);
                        }
                        
                    }
                    else
                    {
                        if (_expansionJointObservables.Keys.Contains((entity.Source as Transform).gameObject))
                        {
                            RemoveObservable((entity.Source as Transform).gameObject, _expansionJointObservables[(entity.Source as Transform).gameObject]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The key is removed even when there is nothing to unsubscribe; entries already in the
        /// contact list are left in place.
        /// </summary>
        private void RemoveObservable(GameObject go, RigidBodyObservable rigidbodyObservable)
        {
            if (ObjectUtil.IsNotNull(rigidbodyObservable))
            {
                rigidbodyObservable.OnTriggerEnterObserver -= ExpansionJointInContact;
                rigidbodyObservable.OnTriggerExitObserver -= ExpansionJointOutContact;
            }

            _expansionJointObservables.Remove(go);
        }

        private void AddObservable(GameObject go, RigidBodyObservable rigidbodyObservable)
        {
            if (ObjectUtil.IsNotNull(rigidbodyObservable))
            {
                rigidbodyObservable.OnTriggerEnterObserver += ExpansionJointInContact;
                rigidbodyObservable.OnTriggerExitObserver += ExpansionJointOutContact;
            }

            _expansionJointObservables.Add(go, rigidbodyObservable);
        }
        
        /// <summary>
        /// Removes the colliding object whatever joint it leaves; the self argument is not used.
        /// </summary>
        private void ExpansionJointOutContact(Collider col, GameObject self)
        {
            if (_expansionJointInContact.Contains(col.gameObject))
            {
                _expansionJointInContact.Remove(col.gameObject);
            }
        }      

        /// <summary>
        /// Only colliders tagged SnowPlow are counted, and each once, so one exit clears an object
        /// even after several enters.
        /// </summary>
        private void ExpansionJointInContact(Collider col, GameObject self)
        {
            if (ObjectUtil.IsNotNull(col.gameObject.GetComponent<MultiTag>()))
            {
                if (col.gameObject.GetComponent<MultiTag>().Tags.Contains(Tags.SnowPlow))
                {
                    if (!_expansionJointInContact.Contains(col.gameObject))
                    {
                        _expansionJointInContact.Add(col.gameObject);
                    }
                }
            }
        }

        #region Movido

        /// <summary>
        /// Matched with exact Equals both against the wheel's ground hit and against the
        /// sphere-cast hits.
        /// </summary>
        private string expansionJointPhysicMaterialName = "ExpansionJoint";
        private float maxRaycastDistance = 10f;

        private int pGroundLayer;

        private bool expansionJointInArea;
        /// <summary>
        /// Holds the last state that was reported, so leaving the area sends false only if true was
        /// sent before.
        /// </summary>
        private bool expansionJointWheelContactDetected;

        /// <summary>
        /// Keyed by WheelState reference; a wheel seen for the first time starts as not in a joint.
        /// </summary>
        private Dictionary<WheelState, bool> isWheelInExpansionJoint = new Dictionary<WheelState, bool>();

        private void CheckWheelsContact()
        {
            if (expansionJointInArea)
            {
                // Collected over all wheels, so one frame can have both flags set.
                var enteringExpansionJoint = false;
                var exitingExpansionJoint = false;
                // With no dynamics controller, no wheel is checked and no event is raised this
                // frame.
                var controller = vehicleService.MainVehicle.Dynamics;
                if (controller != null)
                {
                    foreach (var wheelState in controller.Wheels.WheelStates())
                    {
                        CheckWheelContact(wheelState, ref enteringExpansionJoint, ref exitingExpansionJoint);
                    }
                }


                // Fires only on a one-way change: if one wheel enters while another leaves in the
                // same frame, nothing is reported.
                if (enteringExpansionJoint && !exitingExpansionJoint)
                {
                    expansionJointWheelContactDetected = true;
                    Debug.Log($">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>    ENTRANDO EN JUNTA DE DILATACIÓN {(OnActivation == null ? "(nadie registrado para recibir el evento)" : "")}");
                    OnActivation?.Invoke(true);
                }
                else if (exitingExpansionJoint && !enteringExpansionJoint)
                {
                    expansionJointWheelContactDetected = false;
                    Debug.Log($">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>    SALIENDO DE JUNTA DE DILATACIÓN {(OnActivation == null ? "(nadie registrado para recibir el evento)" : "")}");
                    OnActivation?.Invoke(false);
                }
            }
            else
            {
                // Leaving the perceived area reports false once; isWheelInExpansionJoint is not
                // cleared here.
                if (expansionJointWheelContactDetected)
                {
                    expansionJointWheelContactDetected = false;
                    Debug.Log(
                        $">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>    FORZANDO SALIDA DE JUNTA DE DILATACIÓN {(OnActivation == null ? "(nadie registrado para recibir el evento)" : "")}");
                    OnActivation?.Invoke(false);
                }
            }
        }

        private void CheckWheelContact(WheelState wheel, ref bool isEntering, ref bool isExiting)
        {
            var wheelInContact = false;
            if (!isWheelInExpansionJoint.ContainsKey(wheel))
            {
                isWheelInExpansionJoint[wheel] = false;
            }

            // The ground hit material is tried first; the sweep below runs only when this finds no
            // joint.
            if (wheel.lastGroundHit.physicMaterial != null)
            {
                wheelInContact = wheel.lastGroundHit.physicMaterial.name.Equals(expansionJointPhysicMaterialName);
                if (wheelInContact)
                {
                    Debug.Log($">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> DETECTADA JUNTA POR MATERIAL ({wheel.GetHashCode()})");
                }
            }
            else
            {
                Debug.Log($">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> NO hay material físico {(wheel.groundMaterial != null ? (wheel.groundMaterial.physicMaterial != null ? wheel.groundMaterial.physicMaterial.name : "groundMaterial.null") : "null")}({wheel.GetHashCode()})");
            }

            var currentWheelPosition = wheel.wheelCol.transform.position;
            if (!wheelPosition.ContainsKey(wheel))
            {
                // On a wheel's first frame the stored position equals the current one, so its
                // movement is zero.
                wheelPosition[wheel] = currentWheelPosition;
            }
            
            wheelMovement = currentWheelPosition - wheelPosition[wheel];

            if (!wheelInContact)
            {
                // Casts only when the wheel moved less than 10 units since the last frame.
                if (wheelMovement.magnitude < maxRaycastDistance)
                {
                    // The sweep starts at the previous position and runs for the length of the
                    // movement, so it covers the path since the last frame; for example, a wheel
                    // that moved 0.4 units is tested across those 0.4 units, with normalizedLoad
                    // as the sphere radius.
                    var hits = Physics.SphereCastAll(origin: wheelPosition[wheel],
                        radius: wheel.normalizedLoad,
                        direction: wheelMovement, maxDistance: wheelMovement.magnitude, layerMask: pGroundLayer);

                    // Only hits on the ground layers count, and the first one whose shared
                    // material has the joint name ends the search.
                    for (var i = 0; i < hits.Length; i++)
                    {
                        if (hits[i].collider.sharedMaterial != null &&
                            hits[i].collider.sharedMaterial.name.Equals(expansionJointPhysicMaterialName))
                        {
                            wheelInContact = true;
                            break;
                        }
                    }
                    if (wheelInContact)
                    {
                        Debug.Log($">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> DETECTADA JUNTA POR RAYO magnitude: {currentWheelPosition.magnitude}({wheel.GetHashCode()})");
                    }
                }
            }

            // Saved after the cast so that the next frame's sweep starts from here.
            wheelPosition[wheel] = currentWheelPosition;
            
            // Only a change of contact sets a flag; a wheel that stays on or off a joint adds
            // nothing.
            if (isWheelInExpansionJoint[wheel] != wheelInContact)
            {
                if (wheelInContact)
                {
                    isEntering = true;
                }
                else
                {
                    isExiting = true;
                }

                isWheelInExpansionJoint[wheel] = wheelInContact;
            }
        }
        
        private Dictionary<WheelState, Vector3> wheelPosition = new Dictionary<WheelState, Vector3>();
        /// <summary>
        /// A single field is reused for every wheel and is overwritten on each call.
        /// </summary>
        private Vector3 wheelMovement = Vector3.zero;

        #endregion
        
        /// <summary>
        /// Funcionalidad del sensor
        /// </summary>
        public override void FinalizeInScene()
        {
            // A disabled sensor keeps its subscriptions, because this cleanup is skipped.
            if (!enabled)
            {
                return;
            }
            
            // A copy is iterated because RemoveObservable removes keys, and changing a dictionary
            // while enumerating it throws.
            foreach (var observable in _expansionJointObservables.ToList())
            {
                RemoveObservable(observable.Key, observable.Value);
            }
            _expansionJointObservables.Clear();
            // After this an Init is needed before Update runs again, because CheckEntities reads
            // the dictionary.
            _expansionJointObservables = null;
            
            _expansionJointInContact.Clear();
            _expansionJointInContact = null;
        }
    }
}
