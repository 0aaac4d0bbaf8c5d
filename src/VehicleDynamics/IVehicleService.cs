/*
 * Contracts for the user's vehicle: IVehicleService lists and announces the spawned vehicles, and
 * IUserVehicle wraps each one's model and controllers. IVehicle answers physics and interior
 * queries, the spawner builds or moves the vehicle, and ISpawnPointService names the poses to put
 * it at.
 */
using System;
using System.Collections.Generic;
using TellaDor.Services;
using UnityEngine;

namespace VehicleDynamics
{
    // The user's vehicles (main vehicle first, then its trailers), spawned for the exercise.
    public interface IVehicleService : ISceneService, IEnumerable<IUserVehicle>
    {
        IUserVehicle MainVehicle { get; }
        IUserVehicle LastVehicle { get; }
        IUserVehicle[] Trailers { get; }
        VehicleStaticInfo StaticInfo { get; }
        bool IsSpawning { get; }
        event Action OnCompletedSpawn;
        // onReady once the vehicle is ready; onFailed with the reason if the vehicle service failed.
        void SubscribeVehicleReady(Action onReady, Action<string> onFailed = null);
        void UnSubscribeVehicleReady(Action onReady);
    }

    public interface IUserVehicle
    {
        IVehicle Dynamics { get; }
        GameObject Model3D { get; }
        IBreakdownController BreakdownController { get; }
        Perception.IVehiclePerceptionController PerceptionController { get; }
        T GetComponentInVehicle<T>();
        IEnumerable<T> GetComponentsInVehicle<T>();
        void AddChild(Transform child);
    }

    public interface IVehicle
    {
        /// <summary>
        /// T is limited to reference types, so an implementation can return null for a part the
        /// vehicle lacks; Lifter reads ICargo with ?. and falls back to zero weight.
        /// </summary>
        T GetInteriorComponent<T>() where T : class;
        IVehicleWheels Wheels { get; }
        IVehicleSizeQuery VehicleSizeQuery { get; }
        IVehicleRigidbody VehicleRigidbody { get; }
        IVehicleTransform VehicleTransform { get; }
        float TheoricalBrakingDistanceInMeters();
    }

    public interface IVehicleWheels { IEnumerable<VehiclePhysics.VehicleBase.WheelState> WheelStates(); }
    public interface IVehicleSizeQuery { Vector3 Size { get; } Vector3 LocalBackPosition { get; } }
    public interface IVehicleRigidbody { float SpeedInKilometersPerHour(); float SpeedInMeterPerSecond(); }
    public interface IVehicleTransform { Vector3 Position { get; } Quaternion Rotation { get; } Vector3 Forward { get; } }

    public interface IBreakdownController
    {
        /// <summary>
        /// BreakdownController implements this: it raises OnBrokendown once per newly added fault
        /// and OnRepairedAll when the last one is removed.
        /// </summary>
        event Action<VehicleDynamics.Breakdown.Breakdown> OnBrokendown;
        event Action OnRepairedAll;
    }

    // Builds the user's vehicle and moves it to a pose; a respawn is physics-safe and takes two fixed steps.
    public interface IVehicleSpawnerService
    {
        event Action<IUserVehicle[]> OnSpawned;
        bool IsSpawning { get; }
        void SpawnVehicle(VehicleStaticInfo info, Vector3 position, Quaternion rotation);
        void RequestSpawnAt(Vector3 position, Quaternion rotation);
        void Despawn();
    }

    public class SpawnPoint
    {
        public string Name;
        /// <summary>
        /// Position and Angle hold x, y and z; Pos and Rotation build a new value on each read, and
        /// a shorter array throws when read.
        /// </summary>
        public float[] Position = new float[3];
        public float[] Angle = new float[3];
        public Vector3 Pos => new Vector3(Position[0], Position[1], Position[2]);
        /// <summary>
        /// Angle is read as Euler degrees: {0, 90, 0} turns the forward direction from +Z to +X.
        /// </summary>
        public Quaternion Rotation => Quaternion.Euler(Angle[0], Angle[1], Angle[2]);
    }

    public interface ISpawnPointService
    {
        SpawnPoint DefaultSpawnPoint { get; }
        SpawnPoint GetSpawnPointByName(string name);
        /// <summary>
        /// This one returns the exercise's own item type rather than SpawnPoint.
        /// </summary>
        TrainingManager.TMSpawnPoint GetTmSpawnPointByName(string name);
    }
}
