// Stand-in for Edy's vehicle physics (VehiclePhysics): vehicle base, data bus, wheels and behaviour hooks. No dynamics are simulated.
using System.Collections.Generic;
using UnityEngine;

namespace VehiclePhysics
{
    public enum Channel { Input, Vehicle, Settings, Custom }

    public static class InputData
    {
        public const int Steer = 0, Throttle = 1, Brake = 2, Handbrake = 3, Clutch = 4, ManualGear = 5, AutomaticGear = 6,
            GearShift = 7, Retarder = 8, Key = 9, AutomaticShift = 10, Ignition = 11;
    }

    public static class VehicleData
    {
        public const int Speed = 0, EngineRpm = 1, EngineState = 4, GearboxGear = 6, GearboxMode = 7, Fuel = 9;
    }

    public enum WheelPos { Default = 0, Left = 0, Right = 1 }

    // Stores and returns the integer values written per channel (Edy's convention: physical values scaled by 1000,
    // pedals 0..10000); unset values read 0.
    public class DataBus
    {
        readonly Dictionary<(Channel, int), int> values = new Dictionary<(Channel, int), int>();
        public int Get(Channel channel, int id) => values.TryGetValue((channel, id), out var v) ? v : 0;
        public void Set(Channel channel, int id, int value) => values[(channel, id)] = value;
    }

    public struct GroundHit { public Collider collider; public Vector3 point; public PhysicMaterial physicMaterial; }
    public class GroundMaterial { public PhysicMaterial physicMaterial; }

    public class VPWheelCollider : MonoBehaviour
    {
        public float radius = 0.4f;
        public float suspensionAnchor = 1f;
    }

    public class VehicleBase : MonoBehaviour
    {
        public class WheelState
        {
            public VPWheelCollider wheelCol;
            public float angularVelocity;
            public GroundHit lastGroundHit;
            public GroundMaterial groundMaterial;
            public float normalizedLoad;
        }

        public DataBus data = new DataBus();
        public WheelState[] wheelState = new WheelState[0];
        public Rigidbody cachedRigidbody;
        public bool initialized;

        // Wheels are the VPWheelCollider children, paired per axle (left, right).
        protected virtual void Awake()
        {
            cachedRigidbody = GetComponent<Rigidbody>();
            RefreshWheels();
            initialized = true;
        }

        public void RefreshWheels()
        {
            var cols = GetComponentsInChildren<VPWheelCollider>();
            wheelState = new WheelState[cols.Length];
            for (int i = 0; i < cols.Length; i++) wheelState[i] = new WheelState { wheelCol = cols[i] };
        }

        // Each fixed step a wheel finds its ground with a ray down from its centre (radius + 0.3 long) over the colliders
        // outside the vehicle: the hit's material, and a load of 1 on the ground or 0 in the air.
        void FixedUpdate()
        {
            foreach (var w in wheelState)
            {
                if (w.wheelCol == null) continue;
                bool hit = Physics.Raycast(w.wheelCol.transform.position, -transform.up, w.wheelCol.radius + 0.3f, c => !c.transform.IsChildOf(transform), out var h);
                w.lastGroundHit = hit ? new GroundHit { collider = h.collider, point = h.point, physicMaterial = h.collider.sharedMaterial } : default;
                w.normalizedLoad = hit ? 1f : 0f;
            }
        }

        public int GetWheelIndex(int axle, WheelPos position = WheelPos.Default) => axle * 2 + (int)position;
    }

    // Finds its vehicle on enable and relays the engine's calls to the vehicle hooks.
    public class VehicleBehaviour : MonoBehaviour
    {
        public VehicleBase vehicle { get; private set; }
        bool vehicleEnabled;

        void OnEnable()
        {
            vehicle = GetComponentInParent<VehicleBase>();
            OnEnableComponent();
            if (vehicle == null || !enabled) return;
            OnEnableVehicle();
            vehicleEnabled = enabled;
        }

        void OnDisable()
        {
            if (vehicleEnabled) OnDisableVehicle();
            vehicleEnabled = false;
        }

        void Update() { if (vehicle != null) UpdateVehicle(); }
        void FixedUpdate() { if (vehicle != null) FixedUpdateVehicle(); }

        public virtual void OnEnableComponent() { }
        public virtual void OnEnableVehicle() { }
        public virtual void OnDisableVehicle() { }
        public virtual void UpdateVehicle() { }
        public virtual void FixedUpdateVehicle() { }
    }
}
