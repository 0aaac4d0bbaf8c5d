/*
 * Brings the program's services up in two stages and drives the scene's lifecycle. A ServiceLoader
 * subscribes to each service's ready and failed events, calls its initializer, and raises
 * Completed once none is left pending. It also polls IsServiceReady each frame, for services that
 * never raise the event. GlobalOrchestrator runs one loader over the global services. Orchestrator
 * waits for that loader, then runs a second loader over the scene services with the chosen
 * exercise, and raises OnLoadComplete. Exercise end and scene finalization each run once, over the
 * scene services that loader was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TellaDor.Configuration;
using UnityEngine;
using Zenject;

namespace TellaDor.Services
{
    public interface IRebootable
    {
        System.Collections.IEnumerator Reboot();
    }

    public interface IOrchestrator
    {
        event Action OnLoadComplete;
        bool IsLoadComplete { get; }
        void InvokeReboot();
        void EndExercise();
        void FinalizeScene();
    }

    // Starts a set of services and waits until each has reported ready (event or IsServiceReady) or failed.
    public class ServiceLoader
    {
        /// <summary>
        /// Services that have not yet reported ready or failed; Completed fires when this becomes
        /// empty after Start.
        /// </summary>
        readonly List<IService> pending = new List<IService>();
        public List<IService> Ready { get; } = new List<IService>();
        public List<IService> Failed { get; } = new List<IService>();
        public bool Started { get; private set; }
        public bool Done { get; private set; }
        public event Action Completed;

        public void Start(IEnumerable<IService> services, Action<IService> initialize)
        {
            Started = true;
            // Nulls are dropped, and Distinct keeps a service bound under several contracts from
            // being initialized twice.
            var list = services.Where(s => s != null).Distinct().ToList();
            // Every service is added to pending before any is initialized. Otherwise the first
            // service to report ready inside its initializer would empty the list, and Completed
            // would fire before the rest were started.
            foreach (var s in list)
            {
                pending.Add(s);
                s.OnServiceReady += OnReady;
                s.OnServiceFailed += OnFailed;
            }
            foreach (var s in list)
            {
                try { initialize(s); }
                catch (Exception e) { OnFailed(s, FatalErrors.InstallationError, ErrorSeverity.Critical, e.ToString()); }
            }
            // Catches services that became ready without raising the event, and completes at once
            // when the list was empty.
            Poll();
        }

        public void Poll()
        {
            // Iterates a copy because OnReady removes from pending and re-enters Poll.
            foreach (var s in pending.ToArray()) if (s.IsServiceReady) OnReady(s);
            // Done keeps Completed to one invocation, even when nested Poll calls from OnReady
            // reach an empty list.
            if (Started && !Done && pending.Count == 0)
            {
                Done = true;
                Completed?.Invoke();
            }
        }

        void OnReady(IService s)
        {
            if (!Release(s)) return;
            Ready.Add(s);
            Debug.Log($"[Orchestrator] {s.ServiceName} ready");
            Poll();
        }

        void OnFailed(IService s, int error, int severity, string message)
        {
            if (!Release(s)) return;
            Failed.Add(s);
            Debug.LogError($"[Orchestrator] {s.ServiceName} failed (error {error}, severity {severity}): {message}");
            Poll();
        }

        bool Release(IService s)
        {
            // A service no longer pending is ignored, so a second report, or a failure after a
            // ready, changes nothing.
            if (!pending.Remove(s)) return false;
            s.OnServiceReady -= OnReady;
            s.OnServiceFailed -= OnFailed;
            return true;
        }
    }

    // Project context: initializes every bound global service once.
    public class GlobalOrchestrator : IInitializable, ITickable
    {
        readonly DiContainer container;
        public ServiceLoader Loader { get; } = new ServiceLoader();
        public GlobalOrchestrator(DiContainer container) { this.container = container; }

        public void Initialize()
        {
            // The Started guard lets both the container and Orchestrator.Start call this, while
            // the services are still initialized once.
            if (!Loader.Started) Loader.Start(container.ResolveAll<IGlobalService>(), s => ((IGlobalService)s).GlobalInitialization());
        }

        public void Tick() => Loader.Poll();
    }

    // Scene context: once the global services are done, initializes every scene service with the exercise (the context's,
    // else the configuration's default), waits for them and raises OnLoadComplete. Ends the exercise (when asked, or when a
    // training-manager scene service ends its exercise) and finalizes the scene.
    public class Orchestrator : MonoBehaviour, IOrchestrator, IDisposable
    {
        [Inject] DiContainer container;
        [InjectOptional] GlobalOrchestrator global;
        [InjectOptional] IContextService context;
        [InjectOptional] IConfiguration configuration;
        [InjectOptional] GUIService gui;
        List<ISceneService> sceneServices = new List<ISceneService>();
        bool ended, finalized;

        public event Action OnLoadComplete;
        public bool IsLoadComplete { get; private set; }
        public ServiceLoader Loader { get; } = new ServiceLoader();
        public IExerciseConfiguration Exercise { get; private set; }

        // The engine calls Start in the first frame after the scene context ran, so every context is installed and injected.
        void Start()
        {
            // Without an injected global orchestrator, one is built over the same container, so
            // the global services are still started.
            if (global == null) global = new GlobalOrchestrator(container);
            global.Initialize();
            Debug.Log("[Orchestrator] loading scene");
            // LoadScene is subscribed before the Done check, which covers global loading that is
            // already finished as well as loading that finishes later.
            global.Loader.Completed += LoadScene;
            if (global.Loader.Done) LoadScene();
        }

        void LoadScene()
        {
            // Detaches itself so a later global completion cannot start the scene again.
            global.Loader.Completed -= LoadScene;
            // Scene loading does not start a second time, and does not start after the scene was
            // finalized.
            if (Loader.Started || finalized) return;
            Exercise = context?.CurrentExerciseConfiguration;
            if (Exercise == null && configuration != null)
            {
                Exercise = configuration.DefaultExercise;
                // The default is written back to the context, so later readers of the context see
                // the exercise the services were given.
                context?.SetVariableValue(ContextParamKeys.PARAM_EXERCISE_CONFIGURATION, Exercise);
            }
            sceneServices = container.ResolveAll<ISceneService>().Distinct().ToList();
            // A training manager that ends its exercise triggers the same end sequence as a direct
            // EndExercise call.
            foreach (var tm in sceneServices.OfType<TrainingManager.ITrainingManagerSceneService>()) tm.OnExerciseEnded += EndExercise;
            // Subscribed before Start because the loader can complete within Start, when every
            // service reports ready synchronously.
            Loader.Completed += LoadComplete;
            Loader.Start(sceneServices, s => ((ISceneService)s).InitializeInScene(Exercise));
        }

        void LoadComplete()
        {
            IsLoadComplete = true;
            // For example, 4 global and 6 scene services ready with 1 scene failure logs "10
            // services ready, 1 failed".
            Debug.Log($"[Orchestrator] load complete: {global.Loader.Ready.Count + Loader.Ready.Count} services ready, {global.Loader.Failed.Count + Loader.Failed.Count} failed");
            gui?.LoadCompleted();
            OnLoadComplete?.Invoke();
        }

        void Update()
        {
            if (global == null) return;
            // Only one loader is polled per frame: the global one until it is done, then the scene
            // one.
            if (!global.Loader.Done) global.Loader.Poll();
            else if (!Loader.Done) Loader.Poll();
        }

        public void InvokeReboot()
        {
            Debug.Log("[Orchestrator] reboot");
            // The coroutines run on this component, so they stop if its game object is destroyed
            // or deactivated.
            foreach (var r in container.ResolveAll<IRebootable>().Distinct()) StartCoroutine(r.Reboot());
        }

        public void EndExercise()
        {
            // It runs once, and only after scene loading started, because sceneServices is filled
            // in LoadScene.
            if (ended || !Loader.Started) return;
            ended = true;
            Debug.Log("[Orchestrator] exercise end");
            foreach (var s in sceneServices) Run(s, s.OnExerciseEndInScene);
        }

        public void FinalizeScene()
        {
            if (finalized) return;
            finalized = true;
            // The flag is set even before loading, so a scene finalized early never loads its
            // services.
            if (!Loader.Started) return;
            Debug.Log("[Orchestrator] finalizing scene");
            foreach (var s in sceneServices) Run(s, s.FinalizeInScene);
        }

        static void Run(IService s, Action step)
        {
            // One failing service is logged and the rest still get their step.
            try { step(); }
            catch (Exception e) { Debug.LogError($"[Orchestrator] {s.ServiceName}: {e}"); }
        }

        public void Dispose() => FinalizeScene();
    }
}
