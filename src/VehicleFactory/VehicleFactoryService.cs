using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TellaDor.Services;
using UnityEngine;
using VehicleDynamics;
using VehiclePhysics;
using Zenject;

namespace VehicleFactory
{
    public interface IUserVehicleFactory
    {
        VehicleModel Create(VehicleStaticInfo info, VehiclePartsInfo parts, Vector3 position, Quaternion rotation);
        GameObject IntantiateExternalCameraPivots();
    }

    public interface IVehicleFactoryService
    {
        IUserVehicleFactory UserVehicleFactory { get; }
    }

    // Builds a vehicle GameObject from its database entry: rigidbody, VP controller, one wheel collider per side
    // and axle, the vehicle model, breakdowns, and each named part (a component type of the program or of the
    // vehicle physics). The components are injected before the vehicle becomes active.
    public class VehicleFactoryService : IVehicleFactoryService, IUserVehicleFactory
    {
        [Inject] DiContainer container;
        static Dictionary<string, Type> partTypes;

        public IUserVehicleFactory UserVehicleFactory => this;

        public static Type PartType(string name)
        {
            if (partTypes == null)
                partTypes = new[] { typeof(VehicleModel).Assembly, typeof(VehicleBase).Assembly }.SelectMany(a => a.GetTypes())
                    .Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            return partTypes.TryGetValue(name, out var type) ? type : null;
        }

        public VehicleModel Create(VehicleStaticInfo info, VehiclePartsInfo parts, Vector3 position, Quaternion rotation)
        {
            var go = new GameObject(parts.Name ?? info.Name);
            go.SetActive(false);
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.AddComponent<Rigidbody>().mass = parts.Mass;
            var size = parts.SizeVector;
            // The body's volume, which the trigger zones it drives through meet (a trigger, as no physics is simulated here).
            var body = go.AddComponent<BoxCollider>();
            body.isTrigger = true;
            body.size = size;
            body.center = new Vector3(0f, size.y * 0.5f, 0f);
            for (int axle = 0; axle < parts.Axles; axle++)
                for (int side = 0; side < 2; side++)
                {
                    var wheel = new GameObject($"Wheel{axle}{(side == 0 ? "L" : "R")}");
                    wheel.transform.SetParent(go.transform, false);
                    float z = parts.Axles > 1 ? size.z * (0.35f - 0.7f * axle / (parts.Axles - 1)) : 0f;
                    wheel.transform.localPosition = new Vector3((side == 0 ? -0.5f : 0.5f) * size.x, 0f, z);
                    wheel.AddComponent<VPWheelCollider>();
                }
            var vp = go.AddComponent<VPVehicleController>();
            vp.gearbox.type = parts.SerializedSettings.automatic ? Gearbox.Type.Automatic : Gearbox.Type.Manual;
            vp.clutch.type = parts.SerializedSettings.automatic ? VehiclePhysics.Engine.ClutchType.TorqueConverter : VehiclePhysics.Engine.ClutchType.FrictionDisc;
            var model = go.AddComponent<VehicleModel>();
            model.StaticInfo = info;
            model.Parts = parts;
            model.size = size;
            model.roofed = info.Roofed;
            go.AddComponent<VehicleDynamics.Breakdown.BreakdownController>();
            foreach (var name in parts.Parts)
            {
                var type = PartType(name);
                if (type == null) Debug.LogError($"[VehicleFactory] {go.name}: unknown part '{name}'");
                else go.AddComponent(type);
            }
            container.InjectGameObject(go);
            go.SetActive(true);
            return model;
        }

        public GameObject IntantiateExternalCameraPivots() => TellaDor.Services.AWSCamera.VehicleCameraPivots.CreateExternalPivots();
    }

    // Spawns the user's vehicle and trailers at a pose, and respawns them physics-safe: kinematic for one fixed
    // step, the pose set, one more fixed step, then dynamic again.
    public class VehicleSpawnerService : MonoBehaviour, IVehicleSpawnerService
    {
        [Inject] IVehicleFactoryService factory;
        VehicleModel[] vehicles = new VehicleModel[0];

        public event Action<IUserVehicle[]> OnSpawned;
        public bool IsSpawning { get; private set; }

        public void SpawnVehicle(VehicleStaticInfo info, Vector3 position, Quaternion rotation)
        {
            Despawn();
            var list = new List<VehicleModel> { factory.UserVehicleFactory.Create(info, info.MotorVehicle, position, rotation) };
            float back = info.MotorVehicle.SizeVector.z * 0.5f;
            foreach (var trailer in info.Trailers)
            {
                back += trailer.SizeVector.z * 0.5f + 0.5f;
                list.Add(factory.UserVehicleFactory.Create(info, trailer, position - rotation * Vector3.forward * back, rotation));
                back += trailer.SizeVector.z * 0.5f;
            }
            vehicles = list.ToArray();
            Debug.Log($"[VehicleSpawner] {info.Name} spawned at {position} with {info.Trailers.Count} trailer(s)");
            OnSpawned?.Invoke(vehicles);
        }

        public void RequestSpawnAt(Vector3 position, Quaternion rotation)
        {
            if (vehicles.Length == 0 || vehicles[0] == null) return;
            StopAllCoroutines();
            StartCoroutine(Respawn(position, rotation));
        }

        IEnumerator Respawn(Vector3 position, Quaternion rotation)
        {
            IsSpawning = true;
            var bodies = vehicles.Select(v => v.GetComponent<Rigidbody>()).ToArray();
            foreach (var rb in bodies) rb.isKinematic = true;
            yield return new WaitForFixedUpdate();
            var root = vehicles[0].transform;
            var toLocal = Quaternion.Inverse(root.rotation);
            Vector3 origin = root.position;
            foreach (var v in vehicles)
            {
                var offset = toLocal * (v.transform.position - origin);
                var rot = rotation * (toLocal * v.transform.rotation);
                v.transform.position = position + rotation * offset;
                v.transform.rotation = rot;
                var rb = v.GetComponent<Rigidbody>();
                rb.position = v.transform.position;
                rb.rotation = rot;
                rb.velocity = Vector3.zero;
            }
            yield return new WaitForFixedUpdate();
            foreach (var rb in bodies) rb.isKinematic = false;
            IsSpawning = false;
            OnSpawned?.Invoke(vehicles);
        }

        public void Despawn()
        {
            StopAllCoroutines();
            IsSpawning = false;
            foreach (var v in vehicles) if (v != null) Destroy(v.gameObject);
            vehicles = new VehicleModel[0];
        }
    }

    // Spawn points from the vehicle database file, by name; the first is the default.
    public class SpawnPointService : ISpawnPointService
    {
        readonly List<SpawnPoint> points;

        public SpawnPointService(IVehicleDatabaseService database)
        {
            points = database.SpawnPoints.ToList();
        }

        public SpawnPoint DefaultSpawnPoint => points.FirstOrDefault() ?? new SpawnPoint { Name = "Origin" };
        public SpawnPoint GetSpawnPointByName(string name) => points.FirstOrDefault(p => p.Name == name);
        [InjectOptional] IContextService context;
        public TrainingManager.TMSpawnPoint GetTmSpawnPointByName(string name) => context?.CurrentExerciseConfiguration?.ExerciseTemplate?.TrainingManagerExercise.SpawnPoints.FirstOrDefault(p => p.Name == name);
    }
}
