/*
 * Builds and tracks the route editors of an exercise: one RouteCreator manager for the user
 * vehicle and one for each traffic route, each made by a Zenject factory chosen by binding id.
 * Every manager gets a RouteEditor whose delegates read and act on that manager's current route,
 * and the route-completed events write results back into the Routes object held by the exercise.
 * InitializeInScene must run first, since it loads Routes and creates the user-vehicle manager
 * used by the public event and CreateUserVehicleRoute. FinalizeInScene tears the managers down,
 * and Validate checks traffic route names for duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using RouteCreator;
using UnityEngine;
using VehicleFactory;
using Zenject;

namespace TellaDor.Services.TrainingManager
{
    using System;

    public class RouteCreatorManager : MonoBehaviour
    {
        /// <summary>
        /// Both injected factories share this type and differ only by their binding id.
        /// </summary>
        public class Factory : Zenject.Factory<RouteCreator.RouteCreatorManager> {}
        
        [Inject] private TrainingManagerEditorGlobalService _tmEditorGlobalService;

        [Inject(Id = "userVehicle")] private Factory userVehicleRouteFactory;
        [Inject(Id = "traffic")] private Factory trafficRouteFactory;

        [Inject] private ITrainingManagerEditorGlobalService trainingManagerGlobalService;
        
        /// <summary>
        /// Forwards subscriptions to the user-vehicle manager, so it can be used only after
        /// InitializeInScene has created that manager.
        /// </summary>
        public event Action<Route> onUserVehicleRouteCompleted
        {
            add => userVehicle.onRouteCompleted += value;
            remove => userVehicle.onRouteCompleted -= value;
        }

        Routes routes;

        RouteCreator.RouteCreatorManager userVehicle;

        readonly List<RouteCreator.RouteCreatorManager> trafficManagers = new List<RouteCreator.RouteCreatorManager>();

        public void InitializeInScene()
        {
            // The field points at the exercise's Routes object, so the completion handlers write
            // straight into the exercise.
            routes = trainingManagerGlobalService.Exercise.TrainingManagerExercise.Routes;

            InitUserVehicleRoute();
            foreach (var route in routes.GetTrafficRoutes())
            {
                var traffic = CreateTrafficRouteManager(route);

                // Saved traffic routes are shown with the route visor, while new ones made through
                // CreateTrafficRoute start with CreateRoute.
                traffic.RebuildWithRouteVisor();
            }
        }

        void InitUserVehicleRoute()
        {
            userVehicle = userVehicleRouteFactory.Create();

            var userRoute = routes.userVehicle;
            // getRoute reads userVehicle.Route on every call instead of capturing userRoute, so
            // the editor follows whatever route the manager currently holds.
            var editor = new RouteEditor
            {
                getRoute = () => userVehicle.Route,
                edit = () => userVehicle.RebuildWithEditableLanes(),
                delete = () =>
                {
                    // Deleting removes the route's root and stores a fresh empty Route instead of
                    // null, so routes.userVehicle stays non-null.
                    userVehicle.RemoveRoot();
                    routes.userVehicle = new Route();
                }
            };
            
            userVehicle.Initialize(userRoute, editor);
            userVehicle.RebuildWithRouteVisor();
            userVehicle.onRouteCompleted += UserRouteCompletedHandler;
        }

        RouteCreator.RouteCreatorManager CreateTrafficRouteManager(Route trafficRoute)
        {
            var traffic = trafficRouteFactory.Create();
            var editor = new RouteEditor
            {
                getRoute = () => traffic.Route,
                edit = traffic.RebuildWithEditableLanes,
                delete = () =>
                {
                    // Deletion removes the route from Routes, drops the manager from the tracked
                    // list and disposes it.
                    RemoveTrafficRoute(traffic);
                }
            };
            
            traffic.Initialize(trafficRoute, editor);
            traffic.onRouteCompleted += TrafficRouteCompletedHandler;
            trafficManagers.Add(traffic);
            
            // Registers this instance on the global service each time a traffic manager is
            // created.
            _tmEditorGlobalService.TMRouteCreatorManager = this;   
            
            return traffic;
        }
        
        public void CreateUserVehicleRoute()
        {
            userVehicle.CreateRoute();
            userVehicle.onRouteCompleted += UserRouteCompletedHandler;
        }

        public void CreateTrafficRoute(IEnumerable<TrafficVehicleInfo.Id> trafficVehicles)
        {
            var route = new Route();
            // The selected vehicle ids are stored as an int array; the route joins Routes only
            // when its manager reports completion.
            route.info.vehicleType = trafficVehicles.Cast<int>().ToArray();
            var traffic = CreateTrafficRouteManager(route);
            
            traffic.CreateRoute();
        }

        void UserRouteCompletedHandler(Route newRoute)
        {
            routes.SetUserVehicle(newRoute);
        }
        
        void TrafficRouteCompletedHandler(Route newRoute)
        {
            routes.AddTraffic(newRoute);
        }

        void RemoveTrafficRoute(RouteCreator.RouteCreatorManager routeManager)
        {
            routes.RemoveTraffic(routeManager.Route);
            trafficManagers.Remove(routeManager);
            routeManager.Dispose();
        }

        public void FinalizeInScene()
        {
            userVehicle.onRouteCompleted -= UserRouteCompletedHandler;
            // The route managers are destroyed rather than disposed, because Dispose clears the
            // route, which the exercise keeps.
            Destroy(userVehicle.gameObject);

            foreach (var traffic in trafficManagers)
            {
                traffic.onRouteCompleted -= TrafficRouteCompletedHandler;
                Destroy(traffic.gameObject);
            }
            // The list is emptied after the loop because removing items inside a foreach would
            // invalidate its enumerator.
            trafficManagers.Clear();
        }

        /// <summary>
        /// True only when exactly one traffic route has the name; with names A, B, A the count for
        /// "A" is 2, so it returns false.
        /// </summary>
        bool Unique(string name)
        {
            var count = 0;
            foreach (var route in _tmEditorGlobalService.Exercise.TrainingManagerExercise.Routes.traffic)
            {
                if (route.info.name.Equals(name))
                {
                    count++;
                }
            }

            if (count != 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 15 as soon as any traffic route name is not unique, and 0 otherwise, including
        /// for an empty traffic list.
        /// </summary>
        public int Validate()
        {
            foreach (var route in _tmEditorGlobalService.Exercise.TrainingManagerExercise.Routes.traffic)
            {
                if (!Unique(route.info.name))
                {
                    return 15;
                }
            }

            return 0;
        }
    }

    public class RouteEditor : IRouteEditor
    {
        public System.Action edit;
        public System.Action delete;
        
        public System.Func<Route> getRoute;
        /// <summary>
        /// Evaluated on every access, so each property acts on the route getRoute returns at that
        /// moment.
        /// </summary>
        Route Route => getRoute();

        public string Name
        {
            get => Route.info.name;
            set => Route.info.name = value;
        }
        
        public int[] VehicleType
        {
            get => Route.info.vehicleType;
            set => Route.info.vehicleType = value;
        }
        
        public int LoopType
        {
            get => Route.info.loopType;
            set => Route.info.loopType = value;
        }
        
        public float Speed
        {
            get => Route.info.speed;
            set => Route.info.speed = value;
        }
        
        public int Amount
        {
            get => Route.info.amount;
            set => Route.info.amount = value;
        }

        public float Frecuency
        {
            get => Route.info.frecuency;
            set => Route.info.frecuency = value;
        }

        public void Edit() => edit();

        public void Delete() => delete();
    }

    
    /// <summary>
    /// The constructor starts with an empty user route and an empty traffic list, so neither field
    /// is null at first.
    /// </summary>
    public class Routes
    {
        public Route userVehicle;
        public List<Route> traffic;

        public Routes()
        {
            userVehicle = new Route();
            traffic = new List<Route>();
        }

        public bool HasTrafficRoutes { get { return traffic.Count > 0; } }
        
        public void SetUserVehicle(Route newUserVehicleRoute)
        {
            userVehicle = newUserVehicleRoute;
        }
        
        /// <summary>
        /// Matches by GetHashCode: an entry with an equal hash is replaced in place, otherwise the
        /// route is appended. For example, [r1, r2] plus a route hashing like r2 gives [r1, new].
        /// </summary>
        public void AddTraffic(Route newTrafficRoute)
        {
            var index = traffic.FindIndex(route => route.GetHashCode() == newTrafficRoute.GetHashCode());
            
            if (index != -1)
            {
                traffic[index] = newTrafficRoute;
                return;
            }

            traffic.Add(newTrafficRoute);
        }
        
        /// <summary>
        /// Removes only the first entry with an equal hash; when nothing matches, the list is left
        /// unchanged.
        /// </summary>
        public void RemoveTraffic(Route routeToRemove)
        {
            var index = traffic.FindIndex(route => route.GetHashCode() == routeToRemove.GetHashCode());
            
            if (index != -1)
            {
                traffic.RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers change Routes.
        /// </summary>
        public IList<Route> GetTrafficRoutes() { return traffic; }

        /// <summary>
        /// Each route is cleared before the list is emptied, so Route objects still referenced
        /// elsewhere are cleared too.
        /// </summary>
        public void Clear()
        {
            userVehicle.Clear();
            foreach (var route in traffic)
            {
                route.Clear();
            }
            
            traffic.Clear();
        }
    }
}
