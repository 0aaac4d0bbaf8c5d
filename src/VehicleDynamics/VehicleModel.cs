/*
 * Root component of a spawned user vehicle, which hands out itself for each vehicle sub-interface,
 * so every accessor reads live engine state instead of a stored copy. The factory fills
 * StaticInfo, Parts, size and roofed after adding it. The VP base and rigidbody are looked up on
 * first use and cached. Speed, braking distance and wheel states fall back to zero or empty when
 * those components are missing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VehiclePhysics;

namespace VehicleDynamics
{
    // Root component of a spawned vehicle: the vehicle's query side (IVehicle) and its user-facing side
    // (IUserVehicle). Every value is read live from the engine objects: transform, rigidbody, VP wheels.
    public class VehicleModel : MonoBehaviour, IUserVehicle, IVehicle, IVehicleWheels, IVehicleSizeQuery, IVehicleRigidbody,
        IVehicleTransform, Perception.IVehiclePerceptionController
    {
        public VehicleStaticInfo StaticInfo;
        public VehiclePartsInfo Parts;
        public Vector3 size = new Vector3(2f, 1.5f, 4f);
        public bool roofed;
        /// <summary>
        /// A fixed 0.8 g, about 7.85 m/s², which the theoretical braking distance assumes.
        /// </summary>
        const float BrakingDeceleration = 0.8f * 9.81f;

        VehicleBase vehicleBase;
        Rigidbody body;
        /// <summary>
        /// Unity's overloaded null check also treats a destroyed component as missing and looks it
        /// up again; the result stays null when none is attached.
        /// </summary>
        VehicleBase Base => vehicleBase != null ? vehicleBase : (vehicleBase = GetComponent<VehicleBase>());
        Rigidbody Body => body != null ? body : (body = GetComponent<Rigidbody>());

        public IVehicle Dynamics => this;
        public GameObject Model3D => gameObject;
        /// <summary>
        /// Looked up on every access, not cached.
        /// </summary>
        public IBreakdownController BreakdownController => GetComponent<Breakdown.BreakdownController>();
        public Perception.IVehiclePerceptionController PerceptionController => this;
        public bool IsRoofed => roofed;

        public T GetComponentInVehicle<T>() => (T)(object)GetComponentInChildren(typeof(T));
        public IEnumerable<T> GetComponentsInVehicle<T>() => GetComponentsInChildren(typeof(T)).Cast<T>();
        public void AddChild(Transform child) => child.SetParent(transform, false);

        public T GetInteriorComponent<T>() where T : class => GetComponentInChildren(typeof(T)) as T;
        public IVehicleWheels Wheels => this;
        public IVehicleSizeQuery VehicleSizeQuery => this;
        public IVehicleRigidbody VehicleRigidbody => this;
        public IVehicleTransform VehicleTransform => this;

        /// <summary>
        /// Gives an empty array without the VP base, so callers can enumerate without a null check.
        /// </summary>
        public IEnumerable<VehicleBase.WheelState> WheelStates() => Base != null ? Base.wheelState : new VehicleBase.WheelState[0];

        public Vector3 Size => size;
        /// <summary>
        /// Centre of the rear face at half height in local space; for the default 2×1.5×4 size it
        /// is (0, 0.75, -2).
        /// </summary>
        public Vector3 LocalBackPosition => new Vector3(0f, size.y * 0.5f, -size.z * 0.5f);

        // Signed: positive moving forward, negative in reverse.
        public float SpeedInMeterPerSecond() => Body != null ? Vector3.Dot(Body.velocity, transform.forward) : 0f;
        public float SpeedInKilometersPerHour() => SpeedInMeterPerSecond() * 3.6f;
        public float TheoricalBrakingDistanceInMeters()
        {
            float v = SpeedInMeterPerSecond();
            // v²/2a: at 20 m/s this is 400 / 15.7 ≈ 25.5 m, and squaring gives reverse speeds the
            // same positive distance.
            return v * v / (2f * BrakingDeceleration);
        }

        public Vector3 Position => transform.position;
        public Quaternion Rotation => transform.rotation;
        public Vector3 Forward => transform.forward;
    }
}
