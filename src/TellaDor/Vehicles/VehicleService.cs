/*
 * Turns the chosen menu key into a spawned vehicle chain and tells waiting code the outcome.
 * InitializeInScene resolves the static info and either fails at once or starts the spawn;
 * OnSpawned stores the chain and, on the first spawn, marks the service ready and runs the queued
 * callbacks. SubscribeVehicleReady answers at once when the outcome is known and queues the
 * callbacks otherwise. FinalizeInScene unhooks, despawns and clears readiness.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TellaDor.Configuration;
using TellaDor.Services;
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Vehicles
{
    // The user's vehicle for the exercise: on scene start it looks up the chosen vehicle in the database (explicit
    // MenuKey, else the exercise's or the context's VEHICLE_TYPE, else the configuration's VehicleMenuKey, else the
    // first one),
    // has the spawner build it at the default spawn point, and reports ready once it exists (or failed, to the services
    // waiting for it too, when the database lacks it).
    public class VehicleService : IVehicleService
    {
        public const string ContextKey = "VEHICLE_TYPE", ConfigurationKey = "VehicleMenuKey";

        [Inject] IVehicleSpawnerService spawner;
        [Inject] IVehicleDatabaseService database;
        [Inject] ISpawnPointService spawnPoints;
        [InjectOptional] IContextService context;
        [InjectOptional] IConfiguration configuration;

        /// <summary>
        /// Kept in spawn order: index 0 is the main vehicle and the rest are trailers. It is empty
        /// until a spawn, so MainVehicle and LastVehicle are null until then.
        /// </summary>
        IUserVehicle[] vehicles = new IUserVehicle[0];
        readonly List<Action> readyCallbacks = new List<Action>();
        readonly List<Action<string>> failedCallbacks = new List<Action<string>>();
        /// <summary>
        /// Becomes non-null once the lookup has failed, so later subscribers get the failure at
        /// once instead of waiting.
        /// </summary>
        string failure;

        public string MenuKey { get; set; }
        public string ServiceName => nameof(VehicleService);
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;
        public event Action OnCompletedSpawn;

        public IUserVehicle MainVehicle => vehicles.FirstOrDefault();
        public IUserVehicle LastVehicle => vehicles.LastOrDefault();
        public IUserVehicle[] Trailers => vehicles.Skip(1).ToArray();
        public VehicleStaticInfo StaticInfo { get; private set; }
        public bool IsSpawning => spawner.IsSpawning;

        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            string key = ChooseMenuKey(exerciseConfiguration);
            // An explicit key that is absent from the database fails. With no key, the first
            // vehicle is used, which fails only for an empty database; the message then shows
            // empty quotes.
            StaticInfo = key != null ? database.GetByMenuKey(key) : database.Vehicles.FirstOrDefault();
            if (StaticInfo == null)
            {
                failure = $"Vehicle '{key}' is not in the vehicle database";
                OnServiceFailed?.Invoke(this, FatalErrors.InstallationError, ErrorSeverity.Critical, failure);
                // Iterates over a copy so a callback may subscribe or unsubscribe without breaking
                // the loop; each failure callback runs once and is then dropped.
                foreach (var callback in failedCallbacks.ToList()) callback(failure);
                failedCallbacks.Clear();
                return;
            }
            // Hooked before SpawnVehicle, so the result is seen even if the spawner raises
            // OnSpawned within that call.
            spawner.OnSpawned += OnSpawned;
            var point = spawnPoints.DefaultSpawnPoint;
            spawner.SpawnVehicle(StaticInfo, point.Pos, point.Rotation);
        }

        string ChooseMenuKey(IExerciseConfiguration exercise)
        {
            // An empty MenuKey or configuration value falls through to the next source. An empty
            // VEHICLE_TYPE from the exercise or the context, however, is returned as is and looked
            // up as is.
            if (!string.IsNullOrEmpty(MenuKey)) return MenuKey;
            if (exercise?.Parameters != null && exercise.Parameters.TryGetValue(ContextKey, out string fromExercise)) return fromExercise;
            if (context != null && context.OriginalExerciseParameteres != null && context.OriginalExerciseParameteres.TryGetValue(ContextKey, out string fromContext))
                return fromContext;
            if (configuration != null && configuration.TryGetValue<string>(ConfigurationKey, out string fromConfiguration) && !string.IsNullOrEmpty(fromConfiguration))
                return fromConfiguration;
            return null;
        }

        void OnSpawned(IUserVehicle[] spawned)
        {
            vehicles = spawned;
            // Only the first spawn after initialization raises ready and runs the callbacks; later
            // spawns just replace the chain and raise OnCompletedSpawn.
            if (!IsServiceReady)
            {
                IsServiceReady = true;
                Debug.Log($"[VehicleService] {StaticInfo.Name} ({StaticInfo.MenuKey}) ready at {MainVehicle.Dynamics.VehicleTransform.Position}");
                OnServiceReady?.Invoke(this);
                foreach (var callback in readyCallbacks.ToList()) callback();
                readyCallbacks.Clear();
                failedCallbacks.Clear();
            }
            OnCompletedSpawn?.Invoke();
        }

        public void SubscribeVehicleReady(Action onReady, Action<string> onFailed = null)
        {
            // Once the service is ready, onReady runs at once on the caller's stack. After a
            // failure, only onFailed runs, if given. Otherwise both are queued.
            if (IsServiceReady) onReady();
            else if (failure != null) onFailed?.Invoke(failure);
            else
            {
                readyCallbacks.Add(onReady);
                if (onFailed != null) failedCallbacks.Add(onFailed);
            }
        }

        /// <summary>
        /// Removes only the ready callback; a queued failure callback stays.
        /// </summary>
        public void UnSubscribeVehicleReady(Action onReady) => readyCallbacks.Remove(onReady);

        public void FinalizeInScene()
        {
            // Unhooked before Despawn, so any OnSpawned the spawner raises from then on is
            // ignored. Clearing readiness lets the next InitializeInScene report ready again.
            spawner.OnSpawned -= OnSpawned;
            spawner.Despawn();
            vehicles = new IUserVehicle[0];
            IsServiceReady = false;
        }

        public void OnExerciseEndInScene() { }

        /// <summary>
        /// Yields the current chain in spawn order; it is empty before the first spawn and after
        /// FinalizeInScene.
        /// </summary>
        public IEnumerator<IUserVehicle> GetEnumerator() => ((IEnumerable<IUserVehicle>)vehicles).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
