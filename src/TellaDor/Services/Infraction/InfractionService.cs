/*
 * Wires the vehicle's infraction components to the session in a fixed order. InitializeInScene
 * loads the catalogue first. If that fails it reports a critical failure and returns before
 * resetting counts or subscribing to the vehicle, so nothing is watched. When it succeeds,
 * OnVehicleReady later stamps, subscribes and starts the components. Each breach then passes
 * through OnInfraction, which counts it, stores it in the context and fans it out. Counts persist
 * across OnExerciseEndInScene and are reset only by the next InitializeInScene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{
    // Scene service: once the vehicle is ready it gives each of the vehicle's infraction components its identity from
    // the catalogue (Data/Infractions.txt, lines "ComponentName=id;CATEGORY;locutionKey"), listens to it and calls its
    // Init; every breach is counted by id and handed to the subscribers as InfractionEventData, and kept in the context's
    // ExerciseInfractions. The components are disposed at the exercise's end.
    public class InfractionService : IInfractionService, ISceneService
    {
        /// <summary>
        /// Resolved against the application's base directory, not the current working directory.
        /// </summary>
        public static string CatalogFile => Path.Combine(AppContext.BaseDirectory, "Data", "Infractions.txt");

        [Inject] IVehicleService vehicleService;
        [Inject] ExerciseTimeManager timeManager;
        /// <summary>
        /// Optional: without a context service, breaches are still counted and broadcast but not
        /// stored.
        /// </summary>
        [InjectOptional] IContextService context;

        /// <summary>
        /// A callback appears at most once, because SubscribeAnyInfraction rejects duplicates.
        /// </summary>
        readonly List<Action<InfractionEventData>> subscribers = new List<Action<InfractionEventData>>();
        readonly List<InfractionMonobehaviour> components = new List<InfractionMonobehaviour>();
        /// <summary>
        /// Counts are per infraction id, so components sharing an id share one running count.
        /// </summary>
        readonly Dictionary<int, int> counts = new Dictionary<int, int>();
        /// <summary>
        /// Keyed by the component's type name, which OnVehicleReady looks up.
        /// </summary>
        Dictionary<string, (int id, InfractionCategory category, string key)> catalog;

        public string ServiceName => nameof(InfractionService);
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        public IReadOnlyList<InfractionMonobehaviour> Components => components;

        public void SubscribeAnyInfraction(Action<InfractionEventData> onInfraction)
        {
            if (onInfraction != null && !subscribers.Contains(onInfraction)) subscribers.Add(onInfraction);
        }

        public void UnSubscribeAnyInfraction(Action<InfractionEventData> onInfraction) => subscribers.Remove(onInfraction);

        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            // A malformed line throws and aborts initialization: a non-numeric id fails int.Parse,
            // an unknown category fails Enum.Parse (case-sensitive), and fewer than three fields
            // fail the index.
            try { catalog = ReadCatalog(CatalogFile); }
            catch (Exception e)
            {
                OnServiceFailed?.Invoke(this, FatalErrors.InstallationError, ErrorSeverity.Critical, "Infraction catalogue: " + e.Message);
                return;
            }
            counts.Clear();
            // Gives each scene a fresh list, so the previous exercise's breaches are no longer in
            // the context.
            if (context != null) context.ExerciseInfractions = new List<InfractionEventData>();
            vehicleService.SubscribeVehicleReady(OnVehicleReady);
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        static Dictionary<string, (int, InfractionCategory, string)> ReadCatalog(string file)
        {
            var result = new Dictionary<string, (int, InfractionCategory, string)>();
            // If a component name appears twice, the later line wins.
            foreach (var (name, entry) in FileManager.ReadKeyValueLines(file))
            {
                var f = entry.Split(';');
                // Fields are trimmed, so "Foo= 3 ;INFRACTION_EFFICIENCY; key" gives (3,
                // INFRACTION_EFFICIENCY, "key").
                result[name] = (int.Parse(f[0].Trim()), (InfractionCategory)Enum.Parse(typeof(InfractionCategory), f[1].Trim()), f[2].Trim());
            }
            return result;
        }

        void OnVehicleReady()
        {
            var vehicle = vehicleService.MainVehicle;
            if (vehicle == null) return;
            foreach (var c in vehicle.GetComponentsInVehicle<InfractionMonobehaviour>())
            {
                // Skips components already handled, so a repeated vehicle-ready call neither
                // subscribes twice nor calls Init again.
                if (components.Contains(c)) continue;
                // An id of 0 means unset. Components with their own id keep their identity, and
                // types missing from the catalogue keep their defaults.
                if (c.infractionId == 0 && catalog.TryGetValue(c.GetType().Name, out var entry))
                    (c.infractionId, c.category, c.locutionKey) = entry;
                components.Add(c);
                c.OnInfraction += OnInfraction;
                // A component whose Init throws is logged but stays in the list and stays
                // subscribed.
                try { c.Init(); }
                catch (Exception e) { Debug.LogError($"[InfractionService] {c.GetType().Name} could not start: {e.Message}"); }
            }
            Debug.Log($"[InfractionService] watching {components.Count} infraction(s) on {vehicle.Model3D.name}");
        }

        void OnInfraction(InfractionMonobehaviour source)
        {
            // The third breach of id 7 stores 3 and reports Count = 3.
            counts[source.infractionId] = counts.TryGetValue(source.infractionId, out int n) ? n + 1 : 1;
            var data = new InfractionEventData
            {
                Id = source.infractionId,
                Time = timeManager.GetCurrentTime(),
                Category = source.category,
                Count = counts[source.infractionId],
                LocutionKey = source.locutionKey
            };
            // Recreates the list if it is null, for example after the context was cleared
            // mid-exercise.
            if (context != null) (context.ExerciseInfractions ?? (context.ExerciseInfractions = new List<InfractionEventData>())).Add(data);
            Debug.Log($"[InfractionService] {source.GetType().Name} (id {data.Id}, {data.Category}) #{data.Count} at {data.Time:F1} s");
            // Iterates over a copy so that a subscriber may unsubscribe from inside its callback.
            foreach (var s in subscribers.ToList()) s(data);
        }

        void DisposeComponents()
        {
            foreach (var c in components)
            {
                // Skips components whose GameObjects were destroyed, which Unity reports as null.
                if (c == null) continue;
                c.OnInfraction -= OnInfraction;
                c.Dispose();
            }
            components.Clear();
        }

        /// <summary>
        /// Stops the components but leaves the service ready; FinalizeInScene also marks it not
        /// ready.
        /// </summary>
        public void OnExerciseEndInScene() => DisposeComponents();

        public void FinalizeInScene()
        {
            DisposeComponents();
            IsServiceReady = false;
        }
    }
}
