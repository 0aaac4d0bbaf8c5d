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
        TSMainManager lanes;
        Transform vehicle;
        LogicTrafficLight crossingLight;
        readonly List<NetworkMessage> serverGot = new List<NetworkMessage>();

        public TrafficTests() { BackboneScene.Reset(); NetworkServer.Reset(); }
        public void Dispose() { BackboneScene.Reset(); NetworkServer.Reset(); SimMode.Current = SimulatorMode.Simulation; }

        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();
        static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Step(0.02f); }
        int Active => traffic.TrafficSpawner.trafficCars.Count(c => c.gameObject.activeSelf);

        static TSLaneInfo Lane(Vector3 from, Vector3 step, int count, TSLaneInfo.VehicleType type, float maxSpeed = 50f) => new TSLaneInfo
        {
            vehicleType = type, maxSpeed = maxSpeed, totalDistance = step.magnitude * (count - 1), connectors = new TSLaneConnector[0],
            points = Enumerable.Range(0, count).Select(i => new TSPoints { point = from + step * i }).ToArray()
        };

        void Start(string scenario = "CITY", SimulatorMode mode = SimulatorMode.Simulation, TrafficSpeedsSetting speeds = null)
        {
            var cars = TSLaneInfo.VehicleType.Light | TSLaneInfo.VehicleType.Medium | TSLaneInfo.VehicleType.Heavy;
            lanes = new GameObject("Lanes").AddComponent<TSMainManager>();
            lanes.lanes = new[]
            {
                Lane(Vector3.zero, new Vector3(0, 0, 5), 30, cars), Lane(new Vector3(-3.5f, 0, 0), new Vector3(0, 0, 5), 30, cars),
                Lane(new Vector3(-20, 0, 100), new Vector3(5, 0, 0), 9, TSLaneInfo.VehicleType.Train, 100f)
            };
            lanes.lanes[0].laneLinkLeft = 1;
            lanes.lanes[1].laneLinkRight = 0;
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

            GameObject Prefab(string name) { var go = new GameObject(name); go.SetActive(false); return go; }
            var pedestrian = Prefab("Pedestrian");
            pedestrian.AddComponent<CrossingEntityMovement>().kmhSpeed = 4f;
            var setting = ScriptableObject.CreateInstance<TrafficSetting>();
            setting.AmountOfCars = 4;
            setting.VehiclesIds.Add(new TrafficSetting.AIVehicleProportion { Id = TrafficVehicleInfo.Id.Car, Proportion = 100 });
            setting.EmergencyCars.Add(new TrafficSetting.EmergencyCar { Id = TrafficVehicleInfo.Id.Ambulance });
            setting.CrossingEntities.Add(pedestrian);
            setting.CrashPrefab = Prefab("Crash");
            setting.BrokenCarPrefab = Prefab("BrokenCar");
            var installer = Make<TrafficInstaller>();
            installer.settings.AddRange(new ConfigurableSetting[] { setting, ScriptableObject.CreateInstance<BasicScenerySetting>(), speeds });

            NetworkServer.Listen(7777);
            foreach (NetMessageType t in new[] { NetMessageType.NET_ERROR }) NetworkServer.RegisterHandler((short)t, serverGot.Add);
            scene = BackboneScene.Start(null, new MonoInstaller[] { Make<VehicleGlobalInstaller>(), Make<InputInstaller>() },
                Make<VehicleInstaller>(), installer, Make<InfractionsInstaller>());
            scene.Resolve<IConfiguration>().DefaultExercise.Parameters["SCENARIO"] = scenario;
            SimMode.Current = mode;
            traffic = scene.Resolve<TrafficService>();
            for (int i = 0; i < 20 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step(0.02f);
            vehicle = scene.Resolve<IVehicleService>().MainVehicle.Model3D.transform;
        }

        List<string> History => scene.Resolve<EventHistoryLogger>().eventHistoryLog.Select(e => e.Id + " " + e.Body).ToList();

        [Fact]
        public void StartsInTheCityWithFilledPoolsThenClearsRebootsAndCleansUp()
        {
            Start();
            Assert.True(scene.Resolve<IOrchestrator>().IsLoadComplete);
            Assert.True(traffic.IsServiceReady);
            Assert.Equal(4, traffic.TrafficSpawner.trafficCars.Length);
            Assert.Equal(4, GameObject.Find("TrafficCarsContainer").transform.childCount);
            Frames(20);
            Assert.Equal(traffic.TrafficSpawner.Amount, Active);
            var car = traffic.TrafficSpawner.trafficCars.First(c => c.gameObject.activeSelf).transform;
            float z = car.position.z;
            Frames(100);
            Assert.True(car.position.z > z + 5f);

            traffic.ClearTraffic();
            Assert.Equal(0, Active);
            traffic.SpawnAccidentByDistance(20);
            var crash = GameObject.Find("Crash(Clone)").transform;
            Assert.Equal(new Vector3(0, 0, 20), crash.position);
            scene.Resolve<IOrchestrator>().InvokeReboot();
            Frames(1);
            Assert.Equal("EntitiesPool", crash.parent.name);
            Assert.Contains("24 Traffic cleared", History);
            Assert.Contains("116 Crossing cleared", History);

            traffic.FinalizeInScene();
            Frames(1);
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<JALTALORTrafficAI>(), c => c.name.StartsWith("Car"));
        }

        [Fact]
        public void SceneryWithoutLanesIsReadyAtOnceWithoutPools()
        {
            Start("WAREHOUSE");
            Assert.True(traffic.IsServiceReady);
            Assert.Null(traffic.TrafficSpawner);
        }

        [Fact]
        public void IntensityScalesTheCarsClearsAtZeroIsSavedAndCanBeLocked()
        {
            Start();
            traffic.TrafficIntensity = 0.66f;
            Assert.Equal(3, traffic.TrafficSpawner.Amount);
            Assert.Equal("0.66", scene.Resolve<IContextService>().ModifiedExerciseParameteres["TRAFFIC_INTENSITY"]);
            Frames(10);
            Assert.Equal(3, Active);
            Assert.Contains("8 Traffic intensity: medium", History);

            traffic.TrafficIntensity = 0f;
            Assert.Equal(0, Active);
            Assert.Contains("24 Traffic cleared", History);

            traffic.TrafficIntensityLocked = true;
            traffic.TrafficIntensity = 1f;
            Assert.Equal(0, traffic.TrafficSpawner.Amount);
            Assert.Equal((int)NetError.TRAFFIC, serverGot.Last().ReadMessage<ErrorNetMessage>().error);
        }

        [Fact]
        public void InstructorLightsMirrorWhatTheSimulationStationSendsThroughTheServer()
        {
            Start(mode: SimulatorMode.Instructor);
            Frames(2);
            Assert.Equal(TSTrafficLight.LightType.NoLights, crossingLight.LightOn());
            var station = new NetworkClient();
            station.Connect("127.0.0.1", 7777);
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
            instructor.connection.Send((short)NetMessageType.TRAFFICLIGHT_REQUEST, null);
            Frames(10);
            Assert.Contains(got, m => m.trafficLightId == 7 && m.lightOn == TSTrafficLight.LightType.Green);
        }
    }
}
