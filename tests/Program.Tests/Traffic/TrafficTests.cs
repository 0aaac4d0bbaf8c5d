/*
 * Exercises the traffic service of a small city scene that Start builds: three hand-made lanes, a
 * level crossing with a logic light, a traffic setting with prefabs for its pools, and a network
 * server whose NET_ERROR messages are collected. Each test calls Start with a scenario, a
 * simulator mode, optional speed limits and a hook that changes the setting. It then steps 0.02 s
 * frames and checks the pooled cars, hazards, the train, jams, light messages sent through the
 * server, and the tracking of the trainee's lane. Event history is read back as id-and-body
 * strings. The backbone scene, the server and the simulator mode are reset around every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using TellaDor;
using TellaDor.EventLog;
using TellaDor.Graphics;
using TellaDor.Services;
using TellaDor.Services.Network.Messages;
using TellaDor.Services.SceneryService;
using TellaDor.Configuration;
using TellaDor.SimulatorModes;
using UnityEngine;
using UnityEngine.Networking;
using VehicleDynamics;
using VehicleFactory;
using Xunit;
using Zenject;

namespace Program.Tests
{
    // A city scene: lane 0 runs north from the forklift (30 points 5 m apart, 50 km/h), lane 1 beside it on the left,
    // lane 2 a 40 m railway crossing at z=100 with a level crossing whose light has id 7; the traffic of the scene is a pool
    // of cars, an ambulance, a pedestrian, the crash and the broken car.
    public class TrafficTests : IDisposable
    {
        SceneContext scene;
        TrafficService traffic;
        /// <summary>
        /// Kept so tests can change lanes, links, lights or point reservations after the scene has
        /// started.
        /// </summary>
        TSMainManager lanes;
        Transform vehicle;
        /// <summary>
        /// The logic light with id 7 that sits on the crossing; the light, train and lane tests
        /// read its state.
        /// </summary>
        LogicTrafficLight crossingLight;
        /// <summary>
        /// Every NET_ERROR message the server gets, in arrival order; tests read the last one to
        /// see which request was refused.
        /// </summary>
        readonly List<NetworkMessage> serverGot = new List<NetworkMessage>();

        public TrafficTests() { BackboneScene.Reset(); NetworkServer.Reset(); }
        public void Dispose() { BackboneScene.Reset(); NetworkServer.Reset(); SimMode.Current = SimulatorMode.Simulation; }

        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();
        /// <summary>
        /// Steps n frames of 0.02 s, so 50 frames are one second of game time.
        /// </summary>
        static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Step(0.02f); }
        /// <summary>
        /// The number of pool cars whose object is active, that is, the cars currently in traffic.
        /// </summary>
        int Active => traffic.TrafficSpawner.trafficCars.Count(c => c.gameObject.activeSelf);

        /// <summary>
        /// Builds a straight lane of count points, one step apart starting at from; totalDistance
        /// spans the first to the last point, so 30 points 5 m apart give 145 m.
        /// </summary>
        static TSLaneInfo Lane(Vector3 from, Vector3 step, int count, TSLaneInfo.VehicleType type, float maxSpeed = 50f) => new TSLaneInfo
        {
            vehicleType = type, maxSpeed = maxSpeed, totalDistance = step.magnitude * (count - 1), connectors = new TSLaneConnector[0],
            points = Enumerable.Range(0, count).Select(i => new TSPoints { point = from + step * i }).ToArray()
        };

        /// <summary>
        /// Builds and loads the whole scene; every traffic test calls it first, so the fields above
        /// are set only after this runs.
        /// </summary>
        void Start(string scenario = "CITY", SimulatorMode mode = SimulatorMode.Simulation, TrafficSpeedsSetting speeds = null, Action<TrafficSetting> configure = null)
        {
            // Lanes 0 and 1 take the three car sizes, and the crossing lane takes only trains, at
            // 100.
            var cars = TSLaneInfo.VehicleType.Light | TSLaneInfo.VehicleType.Medium | TSLaneInfo.VehicleType.Heavy;
            lanes = new GameObject("Lanes").AddComponent<TSMainManager>();
            lanes.lanes = new[]
            {
                Lane(Vector3.zero, new Vector3(0, 0, 5), 30, cars), Lane(new Vector3(-3.5f, 0, 0), new Vector3(0, 0, 5), 30, cars),
                Lane(new Vector3(-20, 0, 100), new Vector3(5, 0, 0), 9, TSLaneInfo.VehicleType.Train, 100f)
            };
            // The links point both ways: lane 1 is lane 0's left neighbour, and lane 0 is lane 1's
            // right neighbour.
            lanes.lanes[0].laneLinkLeft = 1;
            lanes.lanes[1].laneLinkRight = 0;
            // The crossing points at lane 2, and its lamps and the logic light share id 7, the id
            // that light messages carry.
            var crossing = new GameObject("Crossing").AddComponent<LevelCrossingDescriptor>();
            crossing.lane = 2;
            var graphic = new GameObject("Lamps").AddComponent<GraphicTrafficLight>();
            graphic.ID = 7;
            graphic.greenLight = new GameObject("Green");
            graphic.transform.SetParent(crossing.transform);
            var lightGo = new GameObject("CrossingLight");
            lightGo.AddComponent<TSTrafficLight>();
            crossingLight = lightGo.AddComponent<LogicTrafficLight>();
            crossingLight._id = 7;
            crossingLight.barrier = new GameObject("Barrier");

            // Prefabs are made inactive so nothing of theirs runs until the service spawns copies
            // of them.
            GameObject Prefab(string name) { var go = new GameObject(name); go.SetActive(false); return go; }
            var pedestrian = Prefab("Pedestrian");
            pedestrian.AddComponent<CrossingEntityMovement>().kmhSpeed = 4f;
            var setting = ScriptableObject.CreateInstance<TrafficSetting>();
            // A pool of eight cars, all of type Car by a proportion of 100.
            setting.AmountOfCars = 8;
            setting.VehiclesIds.Add(new TrafficSetting.AIVehicleProportion { Id = TrafficVehicleInfo.Id.Car, Proportion = 100 });
            setting.EmergencyCars.Add(new TrafficSetting.EmergencyCar { Id = TrafficVehicleInfo.Id.Ambulance });
            setting.CrossingEntities.Add(pedestrian);
            setting.CrashPrefab = Prefab("Crash");
            setting.BrokenCarPrefab = Prefab("BrokenCar");
            // The hook runs after the defaults are set, so a test can change or remove any of them
            // before the installer gets the setting.
            configure?.Invoke(setting);
            var installer = Make<TrafficInstaller>();
            installer.settings.AddRange(new ConfigurableSetting[] { setting, ScriptableObject.CreateInstance<BasicScenerySetting>(), speeds });

            NetworkServer.Listen(7777);
            // Error messages the scene sends to the server land in serverGot.
            foreach (NetMessageType t in new[] { NetMessageType.NET_ERROR }) NetworkServer.RegisterHandler((short)t, serverGot.Add);
            scene = BackboneScene.Start(null, new MonoInstaller[] { Make<VehicleGlobalInstaller>(), Make<InputInstaller>() },
                Make<VehicleInstaller>(), installer, Make<InfractionsInstaller>());
            // The scenario is set right after the start and before any loading frame is stepped.
            scene.Resolve<IConfiguration>().DefaultExercise.Parameters["SCENARIO"] = scenario;
            SimMode.Current = mode;
            traffic = scene.Resolve<TrafficService>();
            // At most twenty frames for the load; nothing is asserted here, since the tests check
            // readiness themselves.
            for (int i = 0; i < 20 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step(0.02f);
            // The trainee's vehicle; tests move this transform to place the trainee on a lane.
            vehicle = scene.Resolve<IVehicleService>().MainVehicle.Model3D.transform;
        }

        /// <summary>
        /// Each logged event as "id body", the form in which tests look for entries.
        /// </summary>
        List<string> History => scene.Resolve<EventHistoryLogger>().eventHistoryLog.Select(e => e.Id + " " + e.Body).ToList();

        [Fact]
        public void StartsInTheCityWithFilledPoolsThenClearsRebootsAndCleansUp()
        {
            Start();
            Assert.True(scene.Resolve<IOrchestrator>().IsLoadComplete);
            Assert.True(traffic.IsServiceReady);
            // The pool holds all eight cars before any frame has run, each one a child of the cars
            // container.
            Assert.Equal(8, traffic.TrafficSpawner.trafficCars.Length);
            Assert.Equal(8, GameObject.Find("TrafficCarsContainer").transform.childCount);
            Frames(20);
            // After twenty frames the active cars match Amount, which is 4 at the starting
            // intensity rather than the full pool of 8.
            Assert.Equal(traffic.TrafficSpawner.Amount, Active);
            var car = traffic.TrafficSpawner.trafficCars.First(c => c.gameObject.activeSelf).transform;
            float z = car.position.z;
            Frames(100);
            // More than 5 m gained in 100 frames, or two seconds, shows that the car is driving.
            Assert.True(car.position.z > z + 5f);

            traffic.ClearTraffic();
            Assert.Equal(0, Active);
            // The trainee starts at lane 0's first point, so a crash 20 m ahead lands at z=20.
            traffic.SpawnAccidentByDistance(20);
            var crash = GameObject.Find("Crash(Clone)").transform;
            Assert.Equal(new Vector3(0, 0, 20), crash.position);
            // The reboot returns spawned hazards to the entities pool and logs that both traffic
            // and crossings are cleared.
            scene.Resolve<IOrchestrator>().InvokeReboot();
            Frames(1);
            Assert.Equal("EntitiesPool", crash.parent.name);
            Assert.Contains("24 Traffic cleared", History);
            Assert.Contains("116 Crossing cleared", History);

            // After finalizing and one more frame, no AI named Car is left in the scene.
            traffic.FinalizeInScene();
            Frames(1);
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<JALTALORTrafficAI>(), c => c.name.StartsWith("Car"));
        }

        // A car type whose share of the cars floors to none, an emergency entry with no vehicle, and no crossing
        // entities: the service still gets ready, and its crash goes back to the entities pool on a reboot.
        [Fact]
        public void StartsWithEmptyPoolsAndWithoutCrossingEntities()
        {
            Start(configure: s =>
            {
                // 10 percent of 8 cars is 0.8, which gives no car of that type.
                s.VehiclesIds[0].Proportion = 10;
                s.EmergencyCars.Add(new TrafficSetting.EmergencyCar { Id = TrafficVehicleInfo.Id.Police, VehiclesInScene = 0 });
                s.CrossingEntities.Clear();
            });
            Assert.True(traffic.IsServiceReady);
            traffic.SpawnAccidentByDistance(20);
            var crash = GameObject.Find("Crash(Clone)").transform;
            scene.Resolve<IOrchestrator>().InvokeReboot();
            Frames(1);
            Assert.Equal("EntitiesPool", crash.parent.name);
        }

        [Fact]
        public void WithoutCrashAndBrokenCarCrossingEntitiesStillComeAndGo()
        {
            // Both hazard prefabs are removed, so only the pedestrian can still be spawned.
            Start(configure: s => { s.CrashPrefab = null; s.BrokenCarPrefab = null; });
            Assert.True(traffic.IsServiceReady);
            traffic.SpawnCrossingEntityByDistance(distance: 30);
            var walker = GameObject.Find("Pedestrian(Clone)").transform;
            // A spawned walker sits in the spawned-entities container until the reboot moves it
            // back to the pool.
            Assert.Equal("SpawnedEntitiesContainer", walker.parent.name);
            scene.Resolve<IOrchestrator>().InvokeReboot();
            Frames(1);
            Assert.Equal("EntitiesPool", walker.parent.name);
        }

        [Fact]
        public void SceneryWithoutLanesIsReadyAtOnceWithoutPools()
        {
            // In the WAREHOUSE scenario the service is ready without a spawner, so code that
            // reaches TrafficSpawner must handle null there.
            Start("WAREHOUSE");
            Assert.True(traffic.IsServiceReady);
            Assert.Null(traffic.TrafficSpawner);
        }

        [Fact]
        public void IntensityScalesTheCarsClearsAtZeroIsSavedAndCanBeLocked()
        {
            Start();
            // The starting amount is 4 out of the pool of 8.
            Assert.Equal(4, traffic.TrafficSpawner.Amount);
            traffic.TrafficIntensity = 0.66f;
            // 0.66 times 8 is 5.28, which gives 5 cars; the intensity is also stored as the
            // exercise parameter text "0.66".
            Assert.Equal(5, traffic.TrafficSpawner.Amount);
            Assert.Equal("0.66", scene.Resolve<IContextService>().ModifiedExerciseParameteres["TRAFFIC_INTENSITY"]);
            Frames(10);
            Assert.Equal(5, Active);
            Assert.Contains("8 Traffic intensity: medium", History);

            // At zero intensity every car is deactivated at once, without a frame being stepped.
            traffic.TrafficIntensity = 0f;
            Assert.Equal(0, Active);
            Assert.Contains("24 Traffic cleared", History);

            // While the intensity is locked, a new value is refused: amount and intensity stay at
            // 0, and the server gets a TRAFFIC error.
            traffic.TrafficIntensityLocked = true;
            traffic.TrafficIntensity = 1f;
            Assert.Equal(0, traffic.TrafficSpawner.Amount);
            Assert.Equal(0f, traffic.TrafficIntensity);
            Assert.Equal((int)NetError.TRAFFIC, serverGot.Last().ReadMessage<ErrorNetMessage>().error);
        }

        [Fact]
        public void InstructorLightsMirrorWhatTheSimulationStationSendsThroughTheServer()
        {
            Start(mode: SimulatorMode.Instructor);
            Frames(2);
            // Before any message arrives, the instructor's crossing shows no lights.
            Assert.Equal(TSTrafficLight.LightType.NoLights, crossingLight.LightOn());
            var station = new NetworkClient();
            station.Connect("127.0.0.1", 7777);
            // A client sends a light state for id 7, and the asserts follow with no frame stepped:
            // red, timer 5, barrier turned 90 degrees about x, and the green lamp object off.
            station.connection.Send((short)NetMessageType.TRAFFICLIGHT_INFO, new TrafficLightNetMessage { trafficLightId = 7, lightOn = TSTrafficLight.LightType.Red, timer = 5, rotX = 90 });
            Assert.Equal(TSTrafficLight.LightType.Red, crossingLight.LightOn());
            Assert.Equal(5f, crossingLight.currentTime);
            Assert.Equal(90f, crossingLight.barrier.transform.localRotation.eulerAngles.x, 1);
            Assert.True(crossingLight.greenLight != null && !crossingLight.greenLight.activeSelf);
        }

        [Fact]
        public void SimulationStationStreamsItsLightsToTheClientsThatAsked()
        {
            Start();
            var got = new List<TrafficLightNetMessage>();
            var instructor = new NetworkClient();
            instructor.RegisterHandler((short)NetMessageType.TRAFFICLIGHT_INFO, m => got.Add(m.ReadMessage<TrafficLightNetMessage>()));
            instructor.Connect("127.0.0.1", 7777);
            // The request has no body; the asking client then receives the light states in the
            // frames that follow.
            instructor.connection.Send((short)NetMessageType.TRAFFICLIGHT_REQUEST, null);
            Frames(10);
            Assert.Contains(got, m => m.trafficLightId == 7 && m.lightOn == TSTrafficLight.LightType.Green);

            // Once the scene ends, the server no longer relays light states to them.
            scene.Resolve<IOrchestrator>().FinalizeScene();
            // The list is cleared only after finalizing, so anything that arrives from now on
            // would have been relayed after the scene ended.
            got.Clear();
            var station = new NetworkClient();
            station.Connect("127.0.0.1", 7777);
            station.connection.Send((short)NetMessageType.TRAFFICLIGHT_INFO, new TrafficLightNetMessage { trafficLightId = 7, lightOn = TSTrafficLight.LightType.Red });
            Assert.Empty(got);
        }
        [Fact]
        public void HazardsAppearAheadOrBehindTheTraineeOnItsLane()
        {
            Start();
            // Intensity drops to zero first, so no driving cars are around while hazards are
            // placed.
            traffic.TrafficIntensity = 0f;
            traffic.SpawnBrokenCarByDifficulty(TDifficulty.Hard);
            var broken = GameObject.Find("BrokenCar(Clone)").transform;
            // Hard puts the broken car 15 m ahead and Easy 50 m ahead; the same object is moved
            // rather than a second one made.
            Assert.Equal(15f, broken.position.z);
            traffic.SpawnBrokenCarByDifficulty(TDifficulty.Easy);
            Assert.Equal(50f, broken.position.z);

            // The trainee moves to z=60, and two frames let the service pick up the new spot.
            vehicle.position = new Vector3(0, 0.5f, 60);
            Frames(2);
            // An ambulance asked for at 10 m appears at z=50, behind the trainee, then creeps
            // forward to between 53 and 55.2 over 200 frames (4 s).
            traffic.SpawnVehicleByDistance(TrafficVehicleInfo.Id.Ambulance, 10);
            var ambulance = UnityEngine.Object.FindObjectsOfType<TrafficVehicleType>().Single(t => t.IsEmergencyVehicle());
            Assert.Equal(50f, ambulance.transform.position.z, 1);
            Frames(200);
            Assert.InRange(ambulance.transform.position.z, 53f, 55.2f);
            // 400 m either way leaves lane 0, which ends at z=145, so the request fails with a
            // TRAFFIC_ENTITIES error.
            traffic.SpawnVehicleByDistance(TrafficVehicleInfo.Id.Ambulance, 400);
            Assert.Equal((int)NetError.TRAFFIC_ENTITIES, serverGot.Last().ReadMessage<ErrorNetMessage>().error);

            traffic.SpawnCrossingEntityByDifficulty();
            var walker = GameObject.Find("Pedestrian(Clone)").transform;
            // The walker faces -x, so it crosses the lane from right to left.
            Assert.True(Vector3.Distance(new Vector3(-1, 0, 0), walker.forward) < 1e-3f);
            float x = walker.position.x;
            Frames(50);
            Assert.True(walker.position.x < x - 0.5f);
            traffic.SpawnCrossingEntityByDistance(distance: 30);
            // 30 m ahead of the trainee at z=60 gives z=90, 5 m to the right of the lane, and the
            // same walker object is reused.
            Assert.Equal(new Vector3(5, 0, 90), walker.position);
            Frames(50);
            Assert.True(walker.position.x < 4.5f);
            Assert.Contains("113 Traffic vehicle appeared", History);
            Assert.Contains("21 Crossing entity: pedestrian", History);
            Assert.Contains("20 Accident or broken-down car ahead", History);
        }

        [Fact]
        public void TrainCrossesWithItsCrossingLightRedAndUnlocksAtTheEndOfItsLane()
        {
            Start();
            traffic.SpawnTrainInLevelCrossing();
            Frames(2);
            var train = UnityEngine.Object.FindObjectsOfType<TrafficVehicleType>().Single(t => t.VehicleInfo == TrafficVehicleInfo.Id.Train).gameObject;
            // The train appears at lane 2's first point, raised to y=1, and the crossing light
            // turns red.
            Assert.Equal(new Vector3(-20, 1, 100), train.transform.position);
            Assert.Equal(TSTrafficLight.LightType.Red, crossingLight.tsTrafficLight.lightState);
            // A second request while the train is running adds no train.
            traffic.SpawnTrainInLevelCrossing();
            Frames(2);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<TrafficVehicleType>(), t => t.VehicleInfo == TrafficVehicleInfo.Id.Train);
            // After 600 frames (12 s) the train has left its lane and is deactivated; a later
            // request spawns a new one, so two trains exist when inactive ones are counted.
            Frames(600);
            Assert.False(train.activeSelf);
            traffic.SpawnTrainInLevelCrossing();
            Frames(2);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<TrafficVehicleType>(true).Count(t => t.VehicleInfo == TrafficVehicleInfo.Id.Train));
        }

        [Fact]
        public void JamFillsTheLaneAndItsNeighbourAndYieldsToTheSiren()
        {
            Start();
            traffic.TrafficIntensity = 0f;
            // The overtaking vehicle is a CRV with a max speed of 40, spawned while no other
            // traffic runs.
            traffic.SpawnVehicleForOvertaking();
            var crv = UnityEngine.Object.FindObjectsOfType<TrafficVehicleType>().Single(t => t.VehicleInfo == TrafficVehicleInfo.Id.CRV).GetComponent<TSTrafficAI>();
            Assert.Equal(40f, crv._maxCarSpeed);
            Assert.Contains("258 Vehicle overtaking", History);
            // The jam puts eight cars on lane 0 and its left neighbour, lane 1, which sit at x=0
            // and x=-3.5.
            traffic.CreateTrafficJam();
            Frames(40);
            var jam = UnityEngine.Object.FindObjectsOfType<JALTALORTrafficAI>().Where(c => c.jammed).ToList();
            Assert.Equal(8, jam.Count);
            // x is rounded to tenths so small drift does not split a lane into two values.
            Assert.Equal(new[] { -3.5f, 0f }, jam.Select(c => Mathf.Round(c.transform.position.x * 10) / 10).Distinct().OrderBy(v => v));
            Assert.Contains("260 Traffic jam ahead", History);
            // Holding H for two frames makes every jammed car take the emergency flag and move
            // sideways.
            Input.SetKey(KeyCode.H, true);
            Frames(2);
            Input.SetKey(KeyCode.H, false);
            Assert.All(jam, c => Assert.True(c.policeEmergency && c.lateralOffset != 0));

        }

        // The trainee is at z=20; where the left lane's jam spot (20 m ahead) is taken, that lane gets no jam cars.
        [Fact]
        public void JamLeavesOutANeighbourLaneWhoseSpotIsTaken()
        {
            Start();
            traffic.TrafficIntensity = 0f;
            vehicle.position = new Vector3(0, 0.5f, 20);
            Frames(2);
            // Lane 1's point 8 lies at z=40 (8 times 5 m), the jam spot 20 m ahead of the trainee,
            // and pool car 0 reserves it.
            lanes.lanes[1].points[8].Reserve(5, traffic.TrafficSpawner.trafficCars[0]);
            traffic.CreateTrafficJam();
            Frames(40);
            var jam = UnityEngine.Object.FindObjectsOfType<JALTALORTrafficAI>().Where(c => c.jammed).ToList();
            // Only lane 0's four jam cars remain, all of them ahead of the trainee.
            Assert.Equal(4, jam.Count);
            Assert.All(jam, c => Assert.True(c.transform.position.x == 0 && c.transform.position.z > 20));
        }

        [Fact]
        public void RouteCarsComeFromThePoolAndGoBackToIt()
        {
            Start();
            var routines = scene.Resolve<ICoroutineService>();
            var result = new CoroutineResult<TSTrafficAI>();
            ITrafficService service = traffic;
            // The spawn is a coroutine that fills result; three frames let it finish before the
            // van is read.
            routines.StartCoroutine(this, service.SpawnTrafficEntity(TrafficVehicleInfo.Id.Van, new Vector3(0, 0, 40), Quaternion.identity, 0, 8, result));
            Frames(3);
            var van = result.result;
            Assert.True(van.gameObject.activeSelf);
            Assert.Equal(TSLaneInfo.VehicleType.Medium, van.myVehicleType);
            // Release parks the van inactive 1000 m below the origin and keeps it, so the next van
            // spawn gives back the same object.
            service.ReleaseTrafficEntity(van);
            Assert.False(van.gameObject.activeSelf);
            Assert.Equal(new Vector3(0, -1000, 0), van.transform.position);
            var again = new CoroutineResult<TSTrafficAI>();
            routines.StartCoroutine(this, service.SpawnTrafficEntity(TrafficVehicleInfo.Id.Van, new Vector3(0, 0, 40), Quaternion.identity, 0, 8, again));
            Frames(2);
            Assert.Same(van, again.result);
        }

        [Fact]
        public void TraineeLaneIsTrackedWithItsLocalizedLimitLightsAndVehiclesBehind()
        {
            var speeds = ScriptableObject.CreateInstance<TrafficSpeedsSetting>();
            // A speed entry with id 50 and speed 30; lanes 0 and 1 have a max speed of 50, and the
            // user lane speed then reads 30.
            speeds.speeds.Add(new TrafficSpeedsSetting.TrafficSpeeds { id = 50, speed = 30 });
            Start(speeds: speeds);
            traffic.TrafficIntensity = 0f;
            var nodes = new List<int>();
            var lights = new List<TSTrafficLight>();
            var stops = new List<TSPoints>();
            var behind = new List<VehicleAroundEventsArg>();
            // Each node reached is stored as lane id times 100 plus the point index, so 2 is lane
            // 0, point 2 (z=10), and 102 is lane 1, point 2.
            traffic.NewNodeReached += l => nodes.Add(l.Id * 100 + traffic.PlayerFinder.pointFound);
            traffic.TrafficLightWatched += lights.Add;
            traffic.StopWatched += stops.Add;
            traffic.VehicleBehind += behind.Add;
            lanes.lanes[0].trafficLight = crossingLight.tsTrafficLight;
            // Lane 0 gets the crossing light and a forced-stop connector at z=150, just past its
            // last point at z=145.
            lanes.lanes[0].connectors = new[] { new TSLaneConnector { userForcedStop = true, points = new[] { new TSPoints { point = new Vector3(0, 0, 150) } } } };
            vehicle.position = new Vector3(0, 0.5f, 10);
            Frames(2);
            vehicle.position = new Vector3(-3.4f, 0.5f, 10);
            Frames(2);
            Assert.Equal(new[] { 2, 102 }, nodes);
            Assert.Equal(30f, traffic.GetUserLaneSpeed());
            Assert.Equal(1, traffic.CurrentLaneInfo().Id);
            Assert.Contains(TSLaneInfo.VehicleType.Medium, traffic.CurrentLaneInfo().AllowedVehicleTypes);
            vehicle.position = new Vector3(0, 0.5f, 10);
            Frames(2);
            // The light is reported again each time the trainee comes back onto lane 0.
            Assert.Equal(new[] { crossingLight.tsTrafficLight, crossingLight.tsTrafficLight }, lights);
            // Respawning the vehicle at the same spot reports the light and the stop once more,
            // which makes three of each.
            scene.Resolve<IVehicleSpawnerService>().RequestSpawnAt(new Vector3(0, 0.5f, 10), Quaternion.identity);
            Frames(4);
            Assert.Equal(3, lights.Count);
            Assert.Equal(3, stops.Count);

            // Reserving point 0, at z=0, puts a vehicle 10 m behind the trainee at z=10.
            lanes.lanes[0].points[0].Reserve(5, traffic.TrafficSpawner.trafficCars[0]);
            Frames(60);
            Assert.Equal(10f, behind.Last().Distance);
            // On a pedestrian lane the trainee has no speed limit, which reads as infinity.
            lanes.lanes[0].vehicleType = TSLaneInfo.VehicleType.Pedestrians;
            Assert.Equal(float.PositiveInfinity, traffic.GetUserLaneSpeed());
        }

        [Fact]
        public void LaneDataReadsFromXmlWithItsDefaults()
        {
            // Only a key, a type mask and one point are given; the mask 4 reads as Light, and the
            // width 2.5, speed 50, left link -1 and occupation 75 come from the defaults.
            var lane = (TSLaneInfo)new XmlSerializer(typeof(TSLaneInfo)).Deserialize(new StringReader(
                "<TSLaneInfo><key>L1</key><VehicleTypeMask>4</VehicleTypeMask><AllPoints><point><position><x>1</x><y>0</y><z>2</z></position></point></AllPoints></TSLaneInfo>"));
            Assert.Equal("L1", lane.key);
            Assert.Equal(TSLaneInfo.VehicleType.Light, lane.vehicleType);
            Assert.Equal(new Vector3(1, 0, 2), lane.StartingPoint);
            Assert.Equal(2.5f, lane.laneWidth);
            Assert.Equal(50f, lane.maxSpeed);
            Assert.Equal(-1, lane.laneLinkLeft);
            Assert.Equal(75f, lane.maxTotalOcupation);
        }

        [Fact]
        public void SuddenBrakeStopsTheCarAtItsStartingPointForItsTimeOnce()
        {
            Start();
            traffic.TrafficIntensity = 0f;
            TSTrafficAI car = null;
            // The factory hands back the car through a callback, and one frame lets it run.
            scene.Resolve<ITrafficVehicleFactoryService>().Create(TrafficVehicleInfo.Id.Car, go => car = go.GetComponent<TSTrafficAI>());
            Frames(1);
            var zone = new GameObject("BrakeZone");
            // The zone stays inactive while its trigger's starting point and stop time are set,
            // and only then is it turned on.
            zone.SetActive(false);
            var trigger = zone.AddComponent<TSEventTriggerSuddenBrake>();
            trigger.startingPoint.point = 12;
            trigger.stopTime = 3f;
            zone.SetActive(true);
            traffic.TrafficSpawner.AddCarAtPositionWithRotation(car, new Vector3(0, 0, 50), Quaternion.identity, 0, 10);
            zone.SendMessage("OnTriggerEnter");
            // 60 frames (1.2 s) in, the car is halted with its AI off; 120 more frames make 3.6 s
            // in total, past the 3 s stop, and it drives on.
            Frames(60);
            Assert.False(car.enabled);
            Assert.Equal(0f, car.GetComponent<TSSimpleCar>().speed);
            float z = car.transform.position.z;
            Frames(120);
            Assert.True(car.enabled);
            Assert.True(car.transform.position.z > z);
        }

        [Fact]
        public void LightSetTurnsItsChildLightsOffAndOn()
        {
            var set = new GameObject("Set");
            var lights = new[] { new GameObject("A").AddComponent<Light>(), new GameObject("B").AddComponent<Light>() };
            foreach (var l in lights) l.transform.SetParent(set.transform);
            var controller = set.AddComponent<LightSetController>();
            // Reset is sent by name before the switches, with no frame stepped in between.
            controller.SendMessage("Reset");
            controller.TurnOff();
            Assert.All(lights, l => Assert.False(l.enabled));
            controller.TurnOn();
            Assert.All(lights, l => Assert.True(l.enabled));
        }
    }
}
