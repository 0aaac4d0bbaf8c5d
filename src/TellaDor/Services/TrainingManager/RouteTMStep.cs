/*
 * Runs the route part of an exercise through a training step that, when the template has user
 * route points or traffic routes, builds out-of-route and instruction helpers for the user vehicle
 * and a manager of scripted traffic spawners. The step manager calls InitializeInScene once, then
 * Update every frame, then FinalizeInScene. Update ends the exercise through routeEnd, which is
 * cleared on arrival. TrafficRouteManager holds one Spawner per traffic route, looked up by route
 * name. Each Spawner runs its spawn loops as coroutines that share a stop counter, so stopping a
 * route cancels loops and spawns already under way.
 */
using System.Collections.Generic;
using System.Linq;
using RouteCreator;
using TellaDor.Services.Locutions;
using TrainingManager;
using Traffic;
using UnityEngine;
using VehicleDynamics;
using VehicleFactory;
using Zenject;

namespace TellaDor.Services.TrainingManager
{
    /// <summary>
    /// Training step that guides the user vehicle along its planned route and drives scripted
    /// traffic routes. It is added only when the exercise has user route points or traffic routes.
    /// The exercise ends when the user vehicle reaches the last point of its route.
    /// </summary>
    public class RouteTMStep : BaseTrainingManagerStep
    {
        /// <summary>
        /// Distance in world units within which the user vehicle counts as having reached the last
        /// route point.
        /// </summary>
        private const float RouteEndDistance = 5f;

        [Inject]
        private IVehicleService vehicleService;

        [Inject]
        private IVehicleSpawnerService vehicleSpawner;

        [Inject]
        private IGlobalLocutionService locutionService;

        [Inject]
        private IGUIService guiService;

        [Inject]
        private ITrafficService trafficService;

        [Inject]
        private ILocalizationService localizationService;

        [Inject]
        private ICoroutineService coroutineService;

        private OutOfRouteManager outOfRouteManager;

        private InstructionsManager instructionsManager;

        private TrafficRouteManager trafficRouteManager;

        private IVehicleTransform vehicleTransform;

        /// <summary>
        /// Last point of the user route. It is null when the route has no points or after the
        /// exercise was ended, so EndExercise is called at most once per initialization.
        /// </summary>
        private Vector3? routeEnd;

        /// <summary>
        /// The step manager sorts steps by this value when it builds its step collection.
        /// </summary>
        public override int GetOrder()
        {
            return 1;
        }

        public override bool ShouldAddStep(IExerciseConfiguration exerciseConfiguration)
        {
            var routes = exerciseConfiguration.ExerciseTemplate.TrainingManagerExercise.Routes;
            // Without user route points and without traffic routes the step is not added, so none
            // of its other methods run.
            return routes.userVehicle.HasPoints || routes.HasTrafficRoutes;
        }

        public override void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            var routes = exerciseConfiguration.ExerciseTemplate.TrainingManagerExercise.Routes;
            var userVehicleRoute = routes.userVehicle;

            // Only a route with points gets the helpers and a route end. Without points those
            // fields stay null, and Update and FinalizeInScene skip them.
            if (userVehicleRoute.HasPoints)
            {
                // The interior transform of the main vehicle is what Update measures against
                // routeEnd.
                vehicleTransform = vehicleService.MainVehicle.Dynamics.GetInteriorComponent<IVehicleTransform>();
                routeEnd = userVehicleRoute.points.Last();
                var tm = exerciseConfiguration.ExerciseTemplate.TrainingManagerExercise;
                outOfRouteManager = new OutOfRouteManager(userVehicleRoute, vehicleTransform, vehicleSpawner, tm, guiService, localizationService, coroutineService);
                instructionsManager = new InstructionsManager(userVehicleRoute, 
                    vehicleService, 
                    vehicleTransform, 
                    locutionService, 
                    guiService, 
                    localizationService);
            }

            if (routes.HasTrafficRoutes)
            {
                // Stays null when the exercise has no traffic routes.
                trafficRouteManager = new TrafficRouteManager(routes.GetTrafficRoutes(), trafficService, coroutineService);
            }
        }

        public void PlayTrafficRoute(string routeName)
        {
            // Needs trafficRouteManager, so it only works in exercises with traffic routes, and
            // routeName must match a route.
            trafficRouteManager.Play(routeName);
        }

        public void StopTrafficRoute(string routeName)
        {
            // Removes every vehicle of the named route and raises that spawner's stop count, so
            // its spawn loop ends.
            trafficRouteManager.Stop(routeName);
        }

        public override void Update()
        {
            // While the vehicle service is spawning, no helper updates or end check run this
            // frame.
            if (vehicleService.IsSpawning) return;

            if (outOfRouteManager != null) outOfRouteManager.Update();
            if (instructionsManager != null) instructionsManager.Update();

            // Example: with the vehicle 4.2 units from the last point, 4.2 <= 5 ends the exercise.
            // routeEnd is cleared first, so later frames skip the check.
            if (routeEnd.HasValue && Vector3.Distance(vehicleTransform.Position, routeEnd.Value) <= RouteEndDistance)
            {
                routeEnd = null;
                TmService.EndExercise();
            }
        }

        public override void FinalizeInScene()
        {
            if (instructionsManager != null) instructionsManager.Finish();
            if (trafficRouteManager != null) trafficRouteManager.Finish();
        }
    }

    /// <summary>
    /// Owns one spawner per traffic route, built in the constructor in route order. Finish nulls
    /// the array, so Play and Stop are for use before Finish only.
    /// </summary>
    public class TrafficRouteManager
    {
        private Spawner[] spawners;


        public TrafficRouteManager(IList<Route> routes, ITrafficService trafficService, ICoroutineService coroutineService)
        {
            spawners = routes.Select(r => new Spawner(r, trafficService, coroutineService)).ToArray();
        }

        public void Play(string routeName)
        {
            GetSpawner(routeName).Play();
        }

        public void Stop(string routeName)
        {
            GetSpawner(routeName).StopAndRemoveAllVehicles();
        }

        private Spawner GetSpawner(string routeName)
        {
            // Returns the first spawner with that name, so with duplicate names the later spawners
            // are unreachable. An unknown name makes First throw InvalidOperationException.
            return spawners.First(spawner => spawner.RouteName == routeName);
        }

        public void Finish()
        {
            foreach (var spawner in spawners)
            {
                spawner.Finish();
            }
            spawners = null;
        }

        /// <summary>
        /// Spawns vehicles on one traffic route and tracks the route followers it started until
        /// they are removed.
        /// </summary>
        private class Spawner
        {
            public string RouteName { get { return route.info.name; } }

            readonly Route route;
            readonly ITrafficService trafficService;
            /// <summary>
            /// Lane table of the traffic system's main manager, read once here and handed to each
            /// follower.
            /// </summary>
            readonly TSLaneInfo[] lanes;
            readonly ICoroutineService coroutineService;

            /// <summary>
            /// Followers currently on the route. Entries leave only through StopAndRemove, and
            /// Finish nulls the list.
            /// </summary>
            List<TrafficRouteFollower> playingVehicles;

            // Counts the stops, so a spawn loop or a spawn under way when the route is stopped
            // ends there.
            int stops;

            public Spawner(Route route, ITrafficService trafficService, ICoroutineService coroutineService)
            {
                this.route = route;
                this.trafficService = trafficService;
                lanes = this.trafficService.TsMainManager.lanes;
                this.coroutineService = coroutineService;
                playingVehicles = new List<TrafficRouteFollower>();
            }

            public void Play()
            {
                // Each call starts its own loop, so calling Play twice on a route with a nonzero
                // amount runs two loops until the next stop.
                StartCoroutine(_Play());
            }

            IEnumerator<float> _Play()
            {
                // An amount of zero spawns a single vehicle. Any other amount spawns a vehicle,
                // waits the route frequency in seconds, and repeats until the route is stopped.
                if (route.info.amount == 0)
                {
                    StartCoroutine(_CreateAVehicleAndPlay());
                }
                else
                {
                    // The loop keeps the stop count it started with. Example: started at stops 2,
                    // a stop makes it 3, 2 == 3 is false after the current wait, and the loop
                    // exits.
                    int run = stops;
                    while (run == stops)
                    {
                        // The frequency delay is counted from the end of each spawn, not from its
                        // start.
                        yield return WaitUntilDone(_CreateAVehicleAndPlay());
                        yield return CoroutineUtils.WaitForSeconds(route.info.frecuency);
                    }
                }
            }

            /// <summary>
            /// Fire-and-forget spawn used when a looping vehicle finishes its route.
            /// </summary>
            void CreateAVehicleAndPlay()
            {
                coroutineService.StartCoroutine(this, _CreateAVehicleAndPlay());
            }

            IEnumerator<float> _CreateAVehicleAndPlay()
            {
                // The stop count is taken before the asynchronous spawn, so a stop that happens
                // while it is running can be detected afterwards.
                int run = stops;
                CoroutineResult<TSTrafficAI> coroutineResult = new CoroutineResult<TSTrafficAI>();
                yield return WaitUntilDone(_Create(coroutineResult));

                // A vehicle that arrives after the route was stopped goes straight back.
                if (run != stops)
                {
                    trafficService.ReleaseTrafficEntity(coroutineResult.result);
                    yield break;
                }

                // The follower is added to the spawned vehicle, subscribed for completion and
                // started on this route's lanes before it is tracked.
                var playingVehicle = coroutineResult.result.gameObject.AddComponent<TrafficRouteFollower>();
                playingVehicle.onRouteCompleted += RouteCompletedHandler;
                playingVehicle.Play(route, lanes);
                playingVehicles.Add(playingVehicle);
            }

            IEnumerator<float> _Create(CoroutineResult<TSTrafficAI> coroutineResult)
            {
                // Spawns a random vehicle type at the route's first point, with the route's
                // initial rotation and that point's lane and point ids. The vehicle is written
                // into coroutineResult for the caller.
                var id = PickRandom();
                var startPoint = route[0];
                var position = startPoint.position;
                var rotation = route.InitialRotation();
                var laneId = startPoint.laneId;
                var pointId = startPoint.pointId;

                yield return WaitUntilDone(trafficService.SpawnTrafficEntity(id, position, rotation, laneId, pointId, coroutineResult));
            }

            VehicleFactory.TrafficVehicleInfo.Id PickRandom()
            {
                // Picks one entry at random from the route's vehicleType collection and casts it
                // to the vehicle id type.
                return (VehicleFactory.TrafficVehicleInfo.Id)CollectionUtils.RandomPick(route.info.vehicleType);
            }

            void RouteCompletedHandler(TrafficRouteFollower follower)
            {
                // destroywhenfinish removes the follower, nothing halts it in place but keeps it
                // tracked, and loop removes it and spawns a fresh vehicle at the start. Any other
                // loop type leaves the follower untouched.
                if (route.info.loopType == LoopType.destroywhenfinish) StopAndRemove(follower);
                if (route.info.loopType == LoopType.nothing) Stop(follower);
                if (route.info.loopType == LoopType.loop)
                {
                    StopAndRemove(follower);
                    CreateAVehicleAndPlay();
                }
            }

            void StopAndRemove(TrafficRouteFollower playingVehicle)
            {
                if (playingVehicle == null) return;

                // Unsubscribing first keeps a removed follower from calling back. The TSTrafficAI
                // is read before the follower component is destroyed, then returned to the traffic
                // service.
                playingVehicle.onRouteCompleted -= RouteCompletedHandler;
                playingVehicles.Remove(playingVehicle);
                var tsTrafficAI = playingVehicle.GetComponent<TSTrafficAI>();
                GameObject.Destroy(playingVehicle);
                trafficService.ReleaseTrafficEntity(tsTrafficAI);
            }

            void Stop(TrafficRouteFollower playingVehicle)
            {
                if (playingVehicle == null) return;

                // The follower stays in playingVehicles, so a later StopAndRemoveAllVehicles still
                // releases its vehicle.
                playingVehicle.onRouteCompleted -= RouteCompletedHandler;
                playingVehicle.Stop();
            }

            public void Finish()
            {
                // The stop count is raised first, so spawns still under way release their vehicle
                // instead of adding to the list that is nulled here.
                StopAndRemoveAllVehicles();
                playingVehicles.Clear();
                playingVehicles = null;
            }

            public void StopAndRemoveAllVehicles()
            {
                // Raising the count first makes every running loop and every in-flight spawn see a
                // changed value.
                stops++;
                // Iterates over a copy because StopAndRemove removes entries from the list.
                foreach (var playingVehicle in playingVehicles.ToArray())
                {
                    StopAndRemove(playingVehicle);
                }
            }

            float WaitUntilDone(IEnumerator<float> operation)
            {
                // Starts the operation as a coroutine owned by this spawner and returns the value
                // the coroutine service uses to wait for its completion.
                return coroutineService.WaitUntilDone(this, StartCoroutine(operation));
            }

            IEnumerator<float> StartCoroutine(IEnumerator<float> operation)
            {
                return coroutineService.StartCoroutine(this, operation);
            }
        }
    }
}
