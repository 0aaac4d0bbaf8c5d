namespace TellaDor.Services
{
    using UnityEngine;
    using UnityEngine.Networking;
    using System.Collections.Generic;
    using System.Collections;
    using Zenject;
    using TellaDor.Graphics;
    using System.Linq;
    using Utils;
    using VehicleDynamics;
    using VehicleFactory;
    using Configuration;
    using SimulatorModes;
    using System;
    using Network;

    public partial class TrafficService : MonoService, ITrafficService, ISceneService, IService, IRebootable
    {
        #region injected

        /// <summary>
        /// Carries the traffic-light messages; every handler registered in NetTrafficLightsInit is
        /// removed again in NetDispose.
        /// </summary>
        [Inject]
        private INetworkMessageService netService;
        /// <summary>
        /// Handle returned when the client handler for TRAFFICLIGHT_INFO is registered; NetDispose
        /// passes it back to unregister exactly that handler.
        /// </summary>
        private NetworkMessageID trafficLightMessage;
        /// <summary>
        /// Server-side list of connections that sent TRAFFICLIGHT_REQUEST. This class never removes
        /// entries; BroadcastTrafficLight filters it against the server's live connections on each
        /// update instead.
        /// </summary>
        private List<NetworkConnection> connections = new List<NetworkConnection>();
        [Inject] protected IVehicleService _vehicleService;
        [Inject] private IGlobalSceneryService _globalSceneryService;
        [Inject] private ITrafficVehicleFactoryService _trafficVehicleFactoryService;
        [Inject] private DiContainer _container;
        [Inject] protected ColliderFactory _encapsuleColliderFactory;
        [Inject] protected PlayerFinderFactory _playerFinderFactory;
        [Inject] private IGameObjectCreationService _gameObjectCreationService;
        [Inject] private IContextService _contextService;
        [Inject] private ISimulatorModes simMode;
        [Inject] private IInputService _inputService;
        [Inject] private IConfiguration _configuration;
        [Inject] private ICoroutineService coroutineService;
        [Inject] private ILocalizationService _localizationService;

        /// <summary>
        /// Called from InitializeInScene in instructor mode and at the end of
        /// InitializeSimulationMode, in both cases after InitializeLightsManager has filled
        /// _trafficLightList, which the sync coroutine and the client-side setup both read.
        /// </summary>
        private void NetInitialize()
        {
            NetTrafficLightsInit();
        }

        /// <summary>
        /// Called from FinalizeInScene; server handlers are removed by message type, the client
        /// handler by its registration handle.
        /// </summary>
        public void NetDispose()
        {
            // StopAllCoroutines ends SyncLights and also every other coroutine started on this
            // component, such as WaitForBridges, FindVehicleBehind and CoroutineSpawn.
            StopAllCoroutines();
            netService.UnRegisterClientMessageHandler(trafficLightMessage);
            netService.UnRegisterServerMessageHandler(NetMessageType.TRAFFICLIGHT_REQUEST);
            netService.UnRegisterServerMessageHandler(NetMessageType.TRAFFICLIGHT_INFO);
        }

        /// <summary>
        /// Reports a failure to the server through the client channel; the spawn and intensity
        /// methods call this instead of throwing when a request cannot be met.
        /// </summary>
        private void SendError(NetError netError)
        {
            netService.ClientSendErrorMessage(netError);
        }

        //replicación de estado en MP: desactivar semáforos en proceso de instructor
        private void InitClientSide()
        {
            //desactivamos la luz inicialmente en modo instructor
            foreach (LogicTrafficLight lightLogic in _trafficLightList)
            {
                // Lights stay disabled until the first TRAFFICLIGHT_INFO relayed by the server
                // reaches SetTrafficLight, which sets their state through ApplyLight.
                lightLogic.DisableTrafficLight();
            }

            //solicitamos estado del servidor
            netService.ClientSendMessageToServer(NetMessageType.TRAFFICLIGHT_REQUEST);
        }

        /// <summary>
        /// All three handlers are registered whatever the mode; the branch then decides the role:
        /// in simulation mode this instance produces light state, otherwise it asks the server for
        /// state and consumes it.
        /// </summary>
        private void NetTrafficLightsInit()
        {
            //registro de mensajes
            trafficLightMessage = netService.RegisterClientMessageHandler<TellaDor.Services.Network.Messages.TrafficLightNetMessage>(
                NetMessageType.TRAFFICLIGHT_INFO, SetTrafficLight);

            // Server side: a requesting client is only remembered; it receives no immediate reply,
            // just every broadcast that follows.
            netService.RegisterServerMessageHandler(NetMessageType.TRAFFICLIGHT_REQUEST, AddToRequest);
            // Server side: each light update sent by the producing instance is fanned out to the
            // remembered clients.
            netService.RegisterServerMessageHandler(NetMessageType.TRAFFICLIGHT_INFO, BroadcastTrafficLight);

            if (simMode.IsSimulationMode())
            {
                StartCoroutine(SyncLights());
            }
            else
            {
                InitClientSide();
            }
        }

        /// <summary>
        /// Never ends by itself; it stops only through StopAllCoroutines, as in NetDispose. A
        /// single message object is reused for every send, its fields overwritten for each light.
        /// </summary>
        private IEnumerator SyncLights()
        {
            TellaDor.Services.Network.Messages.TrafficLightNetMessage tlNetMessage = new TellaDor.Services.Network.Messages.TrafficLightNetMessage();
            // Number of sends before handing back a frame: 20% of the light count, rounded by
            // Convert.ToInt32. With 20 lights that is 4, so one full pass is spread over five
            // frames before the 0.1 s wait.
            int amountPerFrame = System.Convert.ToInt32(_trafficLightList.Length * 0.2f);

            while (true)
            {
                // Nothing is sent until initialization has finished; while not ready, the loop
                // still waits 0.1 s between checks.
                if (IsServiceReady)
                {
                    int sentMessages = 0;

                    for (int i = 0; i < _trafficLightList.Length; i++)
                    {
                        // Lights without a green light object are skipped and do not count toward
                        // the per-frame batch.
                        if (ObjectUtil.IsNotNull(_trafficLightList[i].greenLight))
                        {
                            tlNetMessage.trafficLightId = _trafficLightList[i]._id;
                            tlNetMessage.lightOn = _trafficLightList[i].LightOn();
                            // Timer and barrier angle are truncated to whole numbers for the
                            // message; a barrier at 89.7 degrees goes out as 89.
                            tlNetMessage.timer = (int)_trafficLightList[i].currentTime;
                            tlNetMessage.rotX = (int)_trafficLightList[i].barrier.transform.localRotation.eulerAngles.x;
                            netService.ClientSendMessageToServer(TellaDor.Services.NetMessageType.TRAFFICLIGHT_INFO, tlNetMessage);

                            // The pre-increment makes the first send count as 1, so the check is
                            // made on 1, 2, 3 and so on; MathUtils.IsMultipleOf decides after
                            // which send the coroutine yields a frame.
                            if (MathUtils.IsMultipleOf(++sentMessages, amountPerFrame))
                            {
                                yield return null;
                            }
                        }
                    }
                }

                // Pause between full passes over the lights.
                yield return new WaitForSeconds(0.1f);
            }
        }

        //envio de información de players a server
        private void AddToRequest(NetworkMessage netmsg)
        {
            // Runs on the server for TRAFFICLIGHT_REQUEST; duplicates are not filtered here.
            connections.Add(netmsg.conn);
        }

        private void BroadcastTrafficLight(NetworkMessage netmsg)
        {
            TellaDor.Services.Network.Messages.TrafficLightNetMessage tlNetMessage = netmsg.ReadMessage<TellaDor.Services.Network.Messages.TrafficLightNetMessage>();
            // Intersect keeps only requesters the server still lists and yields each one once, so
            // a client that requested twice still receives one copy per update.
            IEnumerable<NetworkConnection> validConnections = connections.Intersect(NetworkServer.connections);

            // validConnections is a lazy query, so Count() and each ElementAt(i) evaluate the
            // intersection again.
            for (int i = 0; i < validConnections.Count(); i++)
            {
                // A connection present in both lists is still skipped when it reports that it is
                // not connected.
                if (validConnections.ElementAt(i).isConnected)
                {
                    netService.ServerSendMessageToClient(validConnections.ElementAt(i), TellaDor.Services.NetMessageType.TRAFFICLIGHT_INFO, tlNetMessage);
                }
            }

            validConnections = null;
        }

        //replierente se recibe mensaje, buscamos semaforo y aplicamos cambio
        private void SetTrafficLight(TellaDor.Services.Network.Messages.BaseNetMessage netmsg)
        {
            // The handler was registered with the TrafficLightNetMessage type, so the base message
            // is cast back to read the light fields.
            TellaDor.Services.Network.Messages.TrafficLightNetMessage tlnetmsg = netmsg as TellaDor.Services.Network.Messages.TrafficLightNetMessage;

            ApplyLight(tlnetmsg.trafficLightId, tlnetmsg.lightOn, tlnetmsg.timer, tlnetmsg.rotX);
        }

        private void ApplyLight(int trafficLightId, TSTrafficLight.LightType lightOn, int timer, int rotX)
        {
            // Linear search by _id; the id comes from the sender's LogicTrafficLight._id, so both
            // sides must load the same scene lights with the same ids.
            LogicTrafficLight logicTrafficLight = _trafficLightList.FirstOrDefault(tl => tl._id == trafficLightId);
            logicTrafficLight.SetTrafficLightOn(lightOn, timer, rotX);
        }




        #endregion

        #region protected fields

        /// <summary>
        /// Created in SetVehicleComponents and parented to the main vehicle; its laneFound,
        /// pointFound and connectorFound are the starting point for every lane walk below.
        /// </summary>
        protected JALTALORTrafficPlayerFinder _playerFinder;
        /// <summary>
        /// Component taken from the player finder's GameObject; its events feed StopWatched and
        /// TrafficLightWatched, and its Id tells the player's own reservations apart in
        /// OnPointChanged.
        /// </summary>
        protected JALTALORPlayerReservePoints _playerReservePoints;

        #endregion

        #region members

        public JALTALORTrafficPlayerFinder PlayerFinder
        {
            get { return _playerFinder; }
            set { _playerFinder = value; }
        }
        private static readonly string logTag = "TrafficService";
        private DeformableSurfaceTraffic _deformableSurfaceTraffic;
        private TSMainManager _tsMainManager;
        /// <summary>
        /// _carsContainer holds the pooled traffic cars, _emergencyContainer holds idle emergency
        /// vehicles (OnEmergencySpawn treats a vehicle parented to it as available), and
        /// _spawnedEntitiesContainer holds whatever has been placed in the scene; all three are
        /// created at unusedAssetsPosition.
        /// </summary>
        private GameObject _carsContainer, _emergencyContainer, _spawnedEntitiesContainer;
        private float _trafficIntensity;

        /// <summary>
        /// Every traffic car created for the pool, handed to the spawner in FinishInitialization;
        /// its Count is what OnTrafficVehicleCreated compares with the expected total.
        /// </summary>
        private List<GameObject> _trafficVehicles = new List<GameObject>();
        /// <summary>
        /// Emergency vehicles grouped by the id on their TrafficVehicleType, filled as factory
        /// callbacks arrive.
        /// </summary>
        private Dictionary<VehicleFactory.TrafficVehicleInfo.Id, List<GameObject>> _emergencyVehicles = new Dictionary<VehicleFactory.TrafficVehicleInfo.Id, List<GameObject>>();
        /// <summary>
        /// Cars per id, derived from the spawner's Amount and each proportion; built only when
        /// VehiclesIds is non-empty, otherwise it stays null.
        /// </summary>
        private Dictionary<VehicleFactory.TrafficVehicleInfo.Id, int> _maxVehiclePerType;
        /// <summary>
        /// These two, with _targetposition and _targetrotation, are shared scratch state: a
        /// position search writes them and the following spawn step reads them with .Value, so no
        /// other search may run in between, including before a factory callback that reads them.
        /// </summary>
        private int? _pointindex, _laneindex;
        /// <summary>
        /// Dynamics of the last vehicle reported ready by the vehicle service;
        /// CalculateVehicleLength measures from the main vehicle to it.
        /// </summary>
        private IVehicle _lastVehicleQuery;
        /// <summary>
        /// One instance, mutated in place by the lane handlers; subscribers to NewNodeReached and
        /// UpdatedLaneInfo receive this same object each time.
        /// </summary>
        private LaneInfo _currentLaneInfo = new LaneInfo();

        /// <summary>
        /// Distance limit used two ways: most spawns require the player to be within it of its
        /// found point, and the lane-indexed forward search rejects target lanes shorter than it.
        /// </summary>
        private float _spawnDistanceMargin = 36f;
        /// <summary>
        /// While set, writes to TrafficIntensity are refused with a NetError.TRAFFIC report.
        /// </summary>
        private bool _trafficIntensityLocked;
        private TrafficSetting _trafficSetting;
        private SceneryService.BasicScenerySetting _basicScenerySetting;
        /// <summary>
        /// Every LogicTrafficLight in the scene, found by InitializeLightsManager; positions in
        /// this array are not ids, and lookups match on _id.
        /// </summary>
        private LogicTrafficLight[] _trafficLightList;
        /// <summary>
        /// Found during simulation start-up; each descriptor whose lane is not -1 gives one train
        /// start point.
        /// </summary>
        private LevelCrossingDescriptor[] _levelCrossings;
        /// <summary>
        /// Trains placed during the current train event; emptied when the event unlocks.
        /// </summary>
        private List<GameObject> _trains = new List<GameObject>();
        /// <summary>
        /// Crossing lanes that already received a train, so each new train goes to the next unused
        /// crossing; emptied once every crossing has had one.
        /// </summary>
        private List<int> _lanesWithTrains = new List<int>();
        /// <summary>
        /// True from the first train spawn until UnlockTrainEvent; while set,
        /// SpawnTrainInLevelCrossing does nothing.
        /// </summary>
        private bool _lockTrain;
        /// <summary>
        /// First train of the current event; its reaching a dead-end lane ends the event before the
        /// 50-second timeout.
        /// </summary>
        private JALTALORTrafficAI _trainEndLane;
        /// <summary>
        /// Inactive holder at unusedAssetsPosition; anything parented here is hidden because its
        /// parent is inactive.
        /// </summary>
        private GameObject _entitiesPool;
        private List<GameObject> _crossingEntities = new List<GameObject>();
        /// <summary>
        /// Single instances: spawning one again only moves it, so at most one crash, one broken car
        /// and one overtaking vehicle are in the scene.
        /// </summary>
        private GameObject _crash, _brokenCar, _overtakingVehicle;
        /// <summary>
        /// Cars taken from the spawner for the current jam, in placement order.
        /// </summary>
        private List<GameObject> _jamVehicles = new List<GameObject>();
        /// <summary>
        /// Number of successful placements in the current jam; CoroutineSpawn activates that many
        /// entries, from the last to the first.
        /// </summary>
        private int jamVehiclesPlaced;
        /// <summary>
        /// One entry per pool being built; WaitForBridges waits until every entry is ready. A pool
        /// that registers no entry is not waited on.
        /// </summary>
        private Dictionary<TrafficComponentType, TrafficComponentReady> _trafficComponentsReady = new Dictionary<TrafficComponentType, TrafficComponentReady>();
        /// <summary>
        /// Vehicles created on demand by the id-based SpawnTrafficEntity; an inactive member is
        /// reused before the factory is asked for another, and ReleaseTrafficEntity parks members
        /// instead of returning them to the spawner.
        /// </summary>
        private Dictionary<TrafficVehicleInfo.Id, List<TSTrafficAI>> runtimePool = new Dictionary<TrafficVehicleInfo.Id, List<TSTrafficAI>>();

        //optimizaciones embotellamientos
        private List<int> populatedLanes = new List<int>();

        /// <summary>
        /// Keys of the readiness table, one per pool that InitializeSimulationMode can build.
        /// </summary>
        private enum TrafficComponentType
        {
            Traffic,
            Emergency,
            CrossingEntities,
            SpecialEntities,
        }

        /// <summary>
        /// Readiness of one pool: TotalElements is the number of callbacks expected, fixed at
        /// creation, and IsReady is set by the callback that reaches it.
        /// </summary>
        private class TrafficComponentReady
        {
            public bool IsReady;
            public readonly int TotalElements;

            public TrafficComponentReady(bool isReady, int totalElements)
            {
                IsReady = isReady;
                TotalElements = totalElements;
            }
        }

        #endregion

        #region public - properties

        /// <summary>
        /// Reads and writes the same field the start-up pool creation uses, so replacing it before
        /// initialization also changes which factory builds the pools.
        /// </summary>
        public ITrafficVehicleFactoryService FactoryService
        {
            get => _trafficVehicleFactoryService;
            set => _trafficVehicleFactoryService = value;
        }

        /// <summary>Intensity of traffic. From 0 to 1. Represents the percentage of vehicles that will be present in the scene.</summary>
        public float TrafficIntensity
        {
            get { return _trafficIntensity; }
            // Writing goes through SetTrafficIntensity, so the lock check applies and
            // TrafficSpawner.Amount is recomputed; reading returns the last value accepted.
            set { SetTrafficIntensity(value); }
        }

        public bool TrafficIntensityLocked
        {
            get { return _trafficIntensityLocked; }
            set { _trafficIntensityLocked = value; }
        }

        public TSMainManager TsMainManager
        {
            get
            {
                // Finds the first TSMainManager in the scene on first use and caches it; the
                // Select lambda writes the field as well. Code that reads _tsMainManager directly
                // depends on this getter having run, as it does at the start of
                // InitializeSimulationMode.
                return _tsMainManager == null ? _tsMainManager = FindObjectsOfType<TSMainManager>().Select(tsMainManager => _tsMainManager = tsMainManager).FirstOrDefault() : _tsMainManager;
            }
        }

        /// <summary>
        /// This class assigns it only in InitializeSimulationMode; the replay, instructor and
        /// no-lane start-ups leave it unset, so the spawn and clear methods depend on simulation
        /// start-up.
        /// </summary>
        public JALTALORTrafficSpawner TrafficSpawner { get; set; }

        #endregion

        #region public - events

        public override event ServiceReady OnServiceReady;
        public override event ServiceInitializationFailed OnServiceFailed;

        public event Action OnSpawnBrokenCar;
        /// <summary>
        /// Raised by SpawnVehicleByDistance after a successful position search, always with
        /// TVehicleType.emergency.
        /// </summary>
        public event Action<TVehicleType> OnVehicledSpawned;

        /// <summary>
        /// Parameter is the new Traffic Intensity
        /// </summary>
        public event Action<float> OnTrafficIntensityChanged;
        public event Action OnTrafficCleared;
        public event Action OnCrossingEntityCleared;
        public event Action<TCrossingEntityType> OnCrossingEntitySpawned;
        public event Action OnSpawnAccident;

        public event Action<TSLaneInfo> OnUserLaneChange;
        /// <summary>
        /// Raised from OnPointChanged when the player moves from a connector to one of higher
        /// priority at a point reserved by another car.
        /// </summary>
        public event Action<TSPoints> PlacedInPriorityNode;
        /// <summary>
        /// Raised when the reserve-points component reports a stop connector ahead.
        /// </summary>
        public event Action<TSPoints> StopWatched;
        /// <summary>
        /// StopCrossed fires at point 1 of a stop connector and StopFinished at its last point,
        /// both from OnPointChanged.
        /// </summary>
        public event Action<TSPoints> StopCrossed;
        public event Action<TSPoints> StopFinished;
        /// <summary>
        /// TrafficLightWatched comes from the reserve-points component; Crossed and Finished come
        /// from OnPointChanged on light-controlled connectors.
        /// </summary>
        public event Action<TSTrafficLight> TrafficLightWatched;
        public event Action<TSTrafficLight> TrafficLightCrossed;
        public event Action<TSTrafficLight> TrafficLightFinished;

        /// <summary>
        /// Raised on every lane or point change with the shared _currentLaneInfo.
        /// </summary>
        public event Action<LaneInfo> NewNodeReached;
        public event Action<LaneInfo> UpdatedLaneInfo;
        /// <summary>
        /// Raised by FindVehicleBehind, at most once a second, when a car holds a reservation
        /// within about 10 units behind the player on the same lane.
        /// </summary>
        public event Action<VehicleAroundEventsArg> VehicleBehind;

        public event Action OnVehicleOvertakingSpawned;
        public event Action OnTrafficJamCreated;
        #endregion

        #region public - methods

        /// <summary>
        /// Picks one of four start-up paths. Without traffic lanes nothing is set up; replay only
        /// links the lights; instructor links the lights and starts light replication; any other
        /// mode builds the full simulation. The first three report ready synchronously, the last
        /// only once WaitForBridges sees every pool ready.
        /// </summary>
        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            if (!HasTrafficLanes())
            {
                IsServiceReady = true;
                OnServiceReady?.Invoke(this);
                return;
            }

            if (simMode.IsReplayMode())
            {
                InitializeLightsManager();
                IsServiceReady = true;
                OnServiceReady?.Invoke(this);
                return;
            }

            if (simMode.IsInstructorMode())
            {
                InitializeLightsManager();
                NetInitialize();
                IsServiceReady = true;
                OnServiceReady?.Invoke(this);
                return;
            }
            InitializeSimulationMode();
        }

        /// <summary>
        /// Order matters: the spawner must hold its settings before CalculateTrafficCars reads
        /// Amount, TsMainManager is read here first and so fills the _tsMainManager field the lane
        /// walks use, and the lights must be found before NetInitialize reads _trafficLightList.
        /// </summary>
        private void InitializeSimulationMode()
        {
            _trafficSetting = _configuration.GetSetting<TrafficSetting>();
            _basicScenerySetting = _configuration.GetSetting<SceneryService.BasicScenerySetting>();

            TrafficSpawner = new GameObject("TrafficSpawner").AddComponent<JALTALORTrafficSpawner>();
            TrafficSpawner.manager = TsMainManager;
            TrafficSpawner.SetSettings(_trafficSetting, _basicScenerySetting);
            TrafficSpawner.Container = _container;

            //check settings
            if (ScenaryHasTraffic() && TrafficSpawner.Amount != 0)
            {
                // Pool size is fixed here from the spawner's configured Amount;
                // SetTrafficIntensity then only rescales Amount against totalAmountOfCars, and no
                // later intensity change in this class creates more pooled cars.
                CreateTrafficVehicles();
                SetTrafficIntensity();
            }

            // Emergency, crossing and special pools are built whether or not the scenario has
            // traffic; each registers a readiness entry only when it has something to create.
            CreateEmergencyVehicles();

            if (HasCrossingEntities())
            {
                CreateCrossingEntities();
            }

            // Always called, because it creates _spawnedEntitiesContainer, which the spawn methods
            // and ClearCrossingEntities parent into.
            CreateSpecialEntities();

            // Needs MainVehicle to exist; it attaches colliders, the spawner and the player finder
            // to it and starts FindVehicleBehind.
            SetVehicleComponents();
            InitializeLightsManager();
            _levelCrossings = FindObjectsOfType<LevelCrossingDescriptor>();
            // Rewrites each lane's localizedMaxSpeed, which GetUserLaneSpeed and
            // EnableOvertakingVehicle read.
            LocalizeSpeeds();
            // The siren button switches every jam vehicle to its police-emergency behaviour.
            _inputService.SubscribeButtonPressed(OnSiren, RewiredActions.Siren);
            NetInitialize();
            

            // Readiness is reported by this coroutine, not here; callers must wait for
            // OnServiceReady.
            StartCoroutine(WaitForBridges());
           
        }

        /// <summary>
        /// Polls once per frame until every registered pool entry is ready, then finishes. The
        /// first check comes a frame after start, so callbacks that fire synchronously during the
        /// create calls are already counted. If a pool's callbacks never all arrive, OnServiceReady
        /// is not raised.
        /// </summary>
        private IEnumerator WaitForBridges()
        {
            bool waiting;

            do
            {
                yield return null;

                waiting = false;

                foreach (KeyValuePair<TrafficComponentType, TrafficComponentReady> trafficComponentReady in _trafficComponentsReady)
                {
                    if (!trafficComponentReady.Value.IsReady)
                    {
                        waiting = true;
                        break;
                    }
                }
            } while (waiting);

            FinishInitialization();
        }

        /// <summary>
        /// Hands the car pool to the spawner only now, when every factory callback has added its
        /// car.
        /// </summary>
        private void FinishInitialization()
        {
            TrafficSpawner.InitializeMe(_trafficVehicles);
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void OnExerciseEndInScene()
        {
        }

        /// <summary>
        /// Tears down in order: network handlers and coroutines, the runtime pool lists, then
        /// traffic cars and emergency vehicles. Afterwards _trafficVehicles, _emergencyVehicles,
        /// _trafficLightList and _maxVehiclePerType are null.
        /// </summary>
        public void FinalizeInScene()
        {
            NetDispose();

            // Keys are copied with ToArray so the loop can assign into the dictionary while
            // iterating over them.
            foreach (TrafficVehicleInfo.Id key in runtimePool.Keys.ToArray())
            {
                // Only the lists are emptied; the pooled vehicle objects themselves are not
                // destroyed by this method.
                runtimePool[key].Clear();
                runtimePool[key] = null;
            }

            // runtimePool stays, empty: the training manager's route steps finish after this
            // service and release their vehicles, which then go back to the spawner.
            runtimePool.Clear();

            // Entries may already be destroyed with the scene; the UnityEngine.Object null
            // comparison skips them, and the log reports how many were still alive.
            int amountDestroyed = 0, totalToDestroy = _trafficVehicles.Count;
            for (int i = 0; i < totalToDestroy; i++)
            {

                if (_trafficVehicles[i] != null)
                {
                    Destroy(_trafficVehicles[i]);
                    amountDestroyed++;
                }
            }
            Debug.Log(logTag + string.Format(" Destroyed [{0}] of [{1}]", amountDestroyed, totalToDestroy));

            if (ObjectUtil.IsNotNull(_trafficVehicles))
            {
                _trafficVehicles.Clear();
            }

            _trafficVehicles = null;

            // Destroys every listed emergency vehicle, including those currently parented under
            // the spawned-entities container.
            foreach (KeyValuePair<VehicleFactory.TrafficVehicleInfo.Id, List<GameObject>> keyValuePair in _emergencyVehicles)
            {
                foreach (GameObject item in keyValuePair.Value)
                {
                    Destroy(item);
                }
            }

            if (ObjectUtil.IsNotNull(_emergencyVehicles))
            {
                _emergencyVehicles.Clear();
            }

            _emergencyVehicles = null;

            _trafficLightList = null;

            if (ObjectUtil.IsNotNull(_maxVehiclePerType))
            {
                _maxVehiclePerType.Clear();
            }
            _maxVehiclePerType = null;
        }

        /// <summary>
        /// Takes the first spawner car of that type without filtering on activeInHierarchy, unlike
        /// the other type-based overloads; First throws when no car matches.
        /// </summary>
        public void SpawnTrafficEntity(
            TSLaneInfo.VehicleType trafficentityType, int laneindex)
        {
            TSTrafficAI entity = TrafficSpawner.TrafficCars.First(item => item.myVehicleType == trafficentityType);
            SpawnOnNet(entity, laneindex);
        }

        /// <summary>
        /// Picks only an inactive car of the type and returns it to the caller after placing it at
        /// the lane start.
        /// </summary>
        public void SpawnTrafficEntity(
            TSLaneInfo.VehicleType trafficentityType, int laneindex, out TSTrafficAI entity)
        {
            entity = TrafficSpawner.TrafficCars.First(item =>
                item.myVehicleType == trafficentityType && !item.gameObject.activeInHierarchy);
            SpawnOnNet(entity, laneindex);
        }

        /// <summary>
        /// Places the car at a caller-given pose and path point instead of the lane start.
        /// </summary>
        public void SpawnTrafficEntity(
            TSLaneInfo.VehicleType trafficentityType,
            Vector3 pos, Quaternion rot, int laneIndex, int pointIndex, out TSTrafficAI entity)
        {
            entity = TrafficSpawner.TrafficCars.First(
                item => item.myVehicleType == trafficentityType && !item.gameObject.activeInHierarchy);
            TrafficSpawner.AddCarAtPositionWithRotation(entity, pos, rot, laneIndex, pointIndex);
        }

        /// <summary>
        /// Coroutine for the id-based pool: reuses an inactive vehicle of that id or asks the
        /// factory for one, waits frame by frame until the callback has set it, places it at the
        /// lane start and returns it through output.result. The callback records the vehicle in
        /// runtimePool, so ReleaseTrafficEntity recognises it later.
        /// </summary>
        public IEnumerator<float> SpawnTrafficEntity(
            VehicleFactory.TrafficVehicleInfo.Id id, int laneindex, CoroutineResult<TSTrafficAI> output)
        {
            TSTrafficAI vehicle = null;

            // The first request for an id creates its list, so the factory callback can always add
            // to it.
            if (!runtimePool.ContainsKey(id))
            {
                runtimePool[id] = new List<TSTrafficAI>();
            }

            if (runtimePool[id].Exists(item => !item.gameObject.activeInHierarchy))
            {
                vehicle = runtimePool[id].First(item => !item.gameObject.activeInHierarchy);
            } else
            {
                FactoryService.Create(id, go => { vehicle = go.GetComponent<TSTrafficAI>(); runtimePool[id].Add(vehicle); });
            }

            // If the factory answers synchronously, vehicle is already set and no frame passes.
            while (vehicle == null)
            {
                yield return CoroutineUtils.WaitForTheNextFrame();
            }

            SpawnOnNet(vehicle, laneindex);
            output.result = vehicle;
        }

        /// <summary>
        /// Same pooling as the lane-start overload, but places the vehicle at a given pose and
        /// point index.
        /// </summary>
        public IEnumerator<float> SpawnTrafficEntity(VehicleFactory.TrafficVehicleInfo.Id id,
            Vector3 pos, Quaternion rot, int laneindex, int pointIndex, CoroutineResult<TSTrafficAI> output)
        {
            TSTrafficAI vehicle = null;

            if (!runtimePool.ContainsKey(id))
            {
                runtimePool[id] = new List<TSTrafficAI>();
            }

            if (runtimePool[id].Exists(item => !item.gameObject.activeInHierarchy))
            {
                vehicle = runtimePool[id].First(item => !item.gameObject.activeInHierarchy);
            }
            else
            {
                FactoryService.Create(id, go => { vehicle = go.GetComponent<TSTrafficAI>(); runtimePool[id].Add(vehicle); });
            }

            while (vehicle == null)
            {
                yield return CoroutineUtils.WaitForTheNextFrame();
            }
            
            TrafficSpawner.AddCarAtPositionWithRotation(vehicle, pos, rot, laneindex, pointIndex);

            output.result = vehicle;
            // One extra frame passes after placement before the caller resumes.
            yield return CoroutineUtils.WaitForTheNextFrame();
        }

        /// <summary>
        /// Places the car at the lane's start point, facing the lane's second point, at path index
        /// 0; the lane needs at least two points. With a start at (0,0,0) and point 1 at (0,0,10)
        /// the car faces +Z.
        /// </summary>
        private void SpawnOnNet(TSTrafficAI car, int laneIndex)
        {
            Quaternion lookRotation = Quaternion.LookRotation((_tsMainManager.lanes[laneIndex].points[1].point - _tsMainManager.lanes[laneIndex].StartingPoint).normalized);
            TrafficSpawner.AddCarAtPositionWithRotation(car, _tsMainManager.lanes[laneIndex].StartingPoint, lookRotation, laneIndex, 0);
        }

        /// <summary>
        /// Same placement as SpawnOnNet for a caller-supplied vehicle.
        /// </summary>
        public void SpawnTrafficEntity(TSTrafficAI vehicleAi, int laneindex)
        {
            Quaternion lookRotation = Quaternion.LookRotation((_tsMainManager.lanes[laneindex].points[1].point - _tsMainManager.lanes[laneindex].StartingPoint).normalized);
            TrafficSpawner.AddCarAtPositionWithRotation(vehicleAi, _tsMainManager.lanes[laneindex].StartingPoint, lookRotation, laneindex, 0);
        }

        /// <summary>
        /// Vehicles owned by runtimePool are parked inactive at unusedAssetsPosition so the
        /// id-based spawn can reuse them; anything else goes back to the spawner through RemoveCar.
        /// The return after the first match keeps pooled vehicles away from the spawner.
        /// </summary>
        public void ReleaseTrafficEntity(TSTrafficAI entity)
        {
            foreach (TrafficVehicleInfo.Id key in runtimePool.Keys)
            {
                if (runtimePool[key].Contains(entity))
                {
                    entity.gameObject.SetActive(false);
                    entity.gameObject.transform.position = _basicScenerySetting.unusedAssetsPosition;
                    return;
                }
            }
            TrafficSpawner.RemoveCar(entity);
        }

        /// <summary>
        /// Only crossing and special entities, trains and jam cars are reset; the traffic pools
        /// stay as they are.
        /// </summary>
        public IEnumerator Reboot()
        {
            ClearCrossingEntities();
            yield break;
        }

        /// <summary>
        /// Also called when the intensity is set to zero.
        /// </summary>
        public void ClearTraffic()
        {
            TrafficSpawner.RemoveAllCars();
            OnTrafficCleared?.Invoke();
        }

        /// <summary>
        /// Moves every child of the spawned-entities container back into the hidden pool, parks the
        /// trains, reopens the crossing lanes and deactivates the jam vehicles.
        /// </summary>
        public void ClearCrossingEntities()
        {
            // The count is taken once because each pass moves child 0 out of the container and the
            // next child becomes index 0; indexing by i would skip children. For 3 children, three
            // passes each take GetChild(0).
            int crossingEntitiesAmount = _spawnedEntitiesContainer.transform.childCount;
            for (int i = 0; i < crossingEntitiesAmount; i++)
            {
                // Only simple traffic cars get their reservations released, their environment
                // event ended and themselves deactivated; other children, such as crossing
                // entities, the crash or the broken car, are only reparented, which hides them
                // under the inactive pool.
                if (ObjectUtil.IsNotNull(_spawnedEntitiesContainer.transform.GetChild(0).GetComponent<JALTALORTrafficSimpleCar>()))
                {
                   _spawnedEntitiesContainer.transform.GetChild(0).GetComponentInChildren<TSTrafficAI>()?.NavigateToWaypoints.UnreserveAll(true, false);
                    _spawnedEntitiesContainer.transform.GetChild(0).GetComponent<JALTALORTrafficSimpleCar>().NoEnviromentEvent();
                    _spawnedEntitiesContainer.transform.GetChild(0).gameObject.SetActive(false);
                }

                TransformUtils.AddChildAndResetItsLocalPositionAndRotation(_entitiesPool.transform, _spawnedEntitiesContainer.transform.GetChild(0));
            }

            OnCrossingEntityCleared?.Invoke();

            // Trains are not deactivated here; their player list and stop flags are cleared and
            // they are moved to (5000, 5000, 5000).
            foreach (GameObject train in _trains)
            {
                train.GetComponent<TSTrafficAI>().players.Clear();
                train.GetComponent<TSTrafficAI>().fullStop = false;
                train.GetComponent<TSTrafficAI>().ForcedRespawn = false;
                train.transform.position = new Vector3(5000, 5000, 5000);
            }

            // Every crossing lane can take a train again.
            _lanesWithTrains.Clear();
            TransformUtils.AddChildAndResetItsLocalPositionAndRotation(_entitiesPool.transform, _brokenCar.transform);
            TransformUtils.AddChildAndResetItsLocalPositionAndRotation(_entitiesPool.transform, _crash.transform);

            ResetJamVehicles();
        }

        #region traffic cars and events

        /// <summary>
        /// When locked, the value is refused and NetError.TRAFFIC is sent. Otherwise the stored
        /// intensity changes even when the SCENARIO parameter is missing, while Amount, the event
        /// and the context parameter are updated only when it exists.
        /// </summary>
        private void SetTrafficIntensity(float intensity)
        {
            if (TrafficIntensityLocked)
            {
                SendError(NetError.TRAFFIC);
            }
            else
            {
                _trafficIntensity = intensity;
                if (_contextService.OriginalExerciseParameteres.TryGetValue("SCENARIO", out string scenary))
                {
                    TellaDor.Configuration.ExerciseParamValue exerciseParamValue = _configuration.OriginalSimParametersDB.GetParamByID("SCENARIO").Values.First(x => x.Value.Equals(scenary));
                    // Amount is totalAmountOfCars times the intensity clamped to 0..1, rounded:
                    // for 40 cars, 0.35 gives 14 and 0.33 gives RoundToInt(13.2) = 13. A scenario
                    // without traffic gets 0. A value above 1 is clamped here but stored and
                    // reported unclamped.
                    TrafficSpawner.Amount = exerciseParamValue.HasTraffic.Equals("1") ? Mathf.RoundToInt(TrafficSpawner.totalAmountOfCars * Mathf.Clamp(intensity, 0.0f, 1.0f)) : 0;

                    // Zero intensity also clears the cars already placed; a non-zero value changes
                    // only Amount here.
                    if (Mathf.Approximately(intensity, 0))
                    {
                        ClearTraffic();
                    }

                    // Listeners get the raw value; the context parameter then stores it with two
                    // decimals and a dot separator, so 0.5 becomes "0.50" in any culture.
                    OnTrafficIntensityChanged?.Invoke(intensity);

                    //applyContext
                    _contextService.ModifiedExerciseParameteres["TRAFFIC_INTENSITY"] = intensity.ToString("0.00").Replace(",", ".");
                }
            }
        }

        #endregion

        #region special events

        /// <summary>
        /// Places the single crash object ahead of the player at a braking-based distance. The
        /// player must be within _spawnDistanceMargin of its found point; otherwise, or when the
        /// forward walk reaches a dead end, NetError.TRAFFIC_ENTITIES is sent and nothing moves.
        /// </summary>
        public void SpawnAccidentByDifficulty(TDifficulty diff)
        {
            Vector3? pos;
            Quaternion? rot;

            GetPositionAndRotationInFrontOf(GetDistanceByDifficulty(diff), out pos, out rot);

            if (pos.HasValue && rot.HasValue && _playerFinder.CurrentDistanceToPoint <= _spawnDistanceMargin)
            {
                _crash.SetActive(true);
                _crash.transform.position = pos.Value;
                _crash.transform.rotation = rot.Value;
                _crash.transform.parent = _spawnedEntitiesContainer.transform;
                OnSpawnAccident?.Invoke();
            }
            else
            {
                SendError(NetError.TRAFFIC_ENTITIES);
            }
        }

        /// <summary>
        /// Same placement at a caller-given distance, without the check on the player's distance to
        /// its point.
        /// </summary>
        public void SpawnAccidentByDistance(float distance)
        {
            Vector3? pos;
            Quaternion? rot;

            GetPositionAndRotationInFrontOf(distance, out pos, out rot);

            if (pos.HasValue && rot.HasValue)
            {
                _crash.SetActive(true);
                _crash.transform.position = pos.Value;
                _crash.transform.rotation = rot.Value;
                _crash.transform.parent = _spawnedEntitiesContainer.transform;
                OnSpawnAccident?.Invoke();
            }
            else
            {
                SendError(NetError.TRAFFIC_ENTITIES);
            }
        }

        /// <summary>
        /// Broken-car counterpart of SpawnAccidentByDifficulty, with the same margin check and
        /// error.
        /// </summary>
        public void SpawnBrokenCarByDifficulty(TDifficulty diff)
        {
            Vector3? pos;
            Quaternion? rot;

            GetPositionAndRotationInFrontOf(GetDistanceByDifficulty(diff), out pos, out rot);

            if (pos.HasValue && rot.HasValue && _playerFinder.CurrentDistanceToPoint <= _spawnDistanceMargin)
            {
                _brokenCar.SetActive(true);
                _brokenCar.transform.position = pos.Value;
                _brokenCar.transform.rotation = rot.Value;
                _brokenCar.transform.parent = _spawnedEntitiesContainer.transform;
                OnSpawnBrokenCar?.Invoke();
            }
            else
            {
                SendError(NetError.TRAFFIC_ENTITIES);
            }
        }

        /// <summary>
        /// Broken-car placement at a given distance; unlike SpawnAccidentByDistance it keeps the
        /// player-distance margin check.
        /// </summary>
        public void SpawnBrokenCarByDistance(float distance)
        {
            Vector3? pos;
            Quaternion? rot;

            GetPositionAndRotationInFrontOf(distance, out pos, out rot);

            if (pos.HasValue && rot.HasValue && _playerFinder.CurrentDistanceToPoint <= _spawnDistanceMargin)
            {
                _brokenCar.SetActive(true);
                _brokenCar.transform.position = pos.Value;
                _brokenCar.transform.rotation = rot.Value;
                _brokenCar.transform.parent = _spawnedEntitiesContainer.transform;
                OnSpawnBrokenCar?.Invoke();
            }
            else
            {
                SendError(NetError.TRAFFIC_ENTITIES);
            }
        }

        /// <summary>
        /// Spawns an emergency vehicle behind the player. The gap is extended by the distance from
        /// the main vehicle to the last ready vehicle: with that vehicle 8 units back, a 10-unit
        /// request walks 18 units; when the last ready vehicle is the main vehicle itself, nothing
        /// is added.
        /// </summary>
        public void SpawnVehicleByDistance(VehicleFactory.TrafficVehicleInfo.Id vehicleId, float distance = 10f, bool isEmergencyCar = false)
        {
            distance += CalculateVehicleLength();
            // Fills the shared target fields; the point index comes back as the point after the
            // landing point, which OnEmergencySpawn passes to the spawner.
            GetPositionAndRotationBehind(distance, out _targetposition, out _targetrotation, out _pointindex, out _laneindex);

            if (_targetposition.HasValue && _targetrotation.HasValue && _laneindex.HasValue && _pointindex.HasValue && _playerFinder.CurrentDistanceToPoint <= _spawnDistanceMargin)
            {
                if (_emergencyVehicles.ContainsKey(vehicleId))
                {
                    OnEmergencySpawn(_emergencyVehicles[vehicleId]);
                }
                else
                {
                    Debug.LogError("not valid id in spawnVehiclebydistance");
                }

                OnVehicledSpawned?.Invoke(TVehicleType.emergency);
            }
            else
            {
                SendError(NetError.TRAFFIC_ENTITIES);
            }
        }

        /// <summary>
        /// Requests one train per level crossing; OnTrainSpawn assigns each to the next crossing
        /// lane without a train. Ignored while a train event is running.
        /// </summary>
        public void SpawnTrainInLevelCrossing()
        {
            if (_lockTrain)
            {
                return;
            }

            foreach (LevelCrossingDescriptor level in _levelCrossings)
            {
                _trafficVehicleFactoryService.Create(TrafficVehicleInfo.Id.Train, OnTrainSpawn);
            }
        }

        /// <summary>
        /// Places the first crossing entity of the given type across the road ahead; there is no
        /// check on the player's distance to its point.
        /// </summary>
        public void SpawnCrossingEntityByDistance(TCrossingEntityType cType = TCrossingEntityType.pedestrian, float distance = 50)
        {
            Vector3? pos;
            Quaternion? rot;

            GetPositionAndRotationCrossEntity(distance, out pos, out rot);

            if (pos.HasValue && rot.HasValue)
            {
                GameObject crossingEntity = _crossingEntities.Find(item => item.GetComponent<CrossingEntityMovement>().Type == cType);
                crossingEntity.GetComponent<CrossingEntityMovement>().Active(_entitiesPool);
                crossingEntity.transform.position = pos.Value;
                crossingEntity.transform.rotation = rot.Value;
                crossingEntity.transform.parent = _spawnedEntitiesContainer.transform;
                OnCrossingEntitySpawned?.Invoke(cType);
            }
            else
            {
                SendError(NetError.TRAFFIC_ENTITIES);
            }
        }

        /// <summary>
        /// Both distances depend on difficulty: x is how far ahead the car meets the crossing
        /// point, y is how far sideways the entity starts, so that walking at its speed it reaches
        /// the road as the car does.
        /// </summary>
        public void SpawnCrossingEntityByDifficulty(TCrossingEntityType cType = TCrossingEntityType.pedestrian, TDifficulty diff = TDifficulty.Easy)
        {
            GameObject crossingEntity = _crossingEntities.Find(item => item.GetComponent<CrossingEntityMovement>().Type == cType);
            CrossingEntityMovement crossingComponent = crossingEntity.GetComponent<CrossingEntityMovement>();

            Vector2 distances = GetDistancesByDifficulty(diff, crossingEntity.GetComponent<CrossingEntityMovement>());
            Vector3? pos;
            Quaternion? rot;

            GetPositionAndRotationCrossEntity(distances.x, out pos, out rot, distances.y);

            if (pos.HasValue && rot.HasValue && _playerFinder.CurrentDistanceToPoint <= _spawnDistanceMargin)
            {
                // Autodestroy time is the walk time plus 6 seconds, at least 15: kmhSpeed / 3.6 is
                // metres per second, so 3.6 * y / kmhSpeed is the walk time. For y = 20 at 5 km/h
                // that is 6 + 14.4 = 20.4 s; for y = 5 it is 9.6, raised to 15. It is set on the
                // type, not the instance.
                CrossingEntityMovement.Autodestroy_time = Mathf.Max(15f, 6 + 3.6f * distances.y / crossingComponent.kmhSpeed);

                crossingEntity.GetComponent<CrossingEntityMovement>().Active(_entitiesPool);
                crossingEntity.transform.position = pos.Value;
                crossingEntity.transform.rotation = rot.Value;
                crossingEntity.transform.parent = _spawnedEntitiesContainer.transform;
                OnCrossingEntitySpawned?.Invoke(cType);
            }
            else
            {
                SendError(NetError.TRAFFIC_ENTITIES);
            }
        }

        #endregion

        #region events service

        /// <summary>
        /// Returns the shared instance, not a copy; it changes with every lane event.
        /// </summary>
        public LaneInfo CurrentLaneInfo()
        {
            return _currentLaneInfo;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Reaction distance (0.75 s at current speed) plus theoretical braking distance, at least
        /// 16 (64 * 0.25), then scaled: Easy x3, Medium x1.2, Hard x0.8, other values unchanged. At
        /// 20 m/s with 30 braking: 15 + 30 = 45, giving 135, 54 and 36. Standing still gives 16, so
        /// 48, 19.2 and 12.8.
        /// </summary>
        private float GetDistanceByDifficulty(TDifficulty diff)
        {
            float minDistance = 64f * 0.25f;
            float carReactionDistance = _vehicleService.MainVehicle.Dynamics.VehicleRigidbody.SpeedInMeterPerSecond() * 0.75f;
            float brakingDistance = _vehicleService.MainVehicle.Dynamics.TheoricalBrakingDistanceInMeters();
            float totalBrakingDistance = carReactionDistance + brakingDistance;

            if (totalBrakingDistance <= minDistance)
            {
                totalBrakingDistance = minDistance;
            }

            switch (diff)
            {
                case TDifficulty.Easy:
                    totalBrakingDistance += totalBrakingDistance * 2f;
                    break;
                case TDifficulty.Medium:
                    totalBrakingDistance += totalBrakingDistance * 0.2f;
                    break;
                case TDifficulty.Hard:
                    totalBrakingDistance -= totalBrakingDistance * 0.2f;
                    break;
            }

            return totalBrakingDistance;
        }

        /// <summary>
        /// Returns x = the car's distance to the crossing point and y = how far the entity walks in
        /// the car's travel time. Medium at 10 m/s with 7.5 reaction and 12.5 braking gives x = 24,
        /// time 2.4 s, and at 5 km/h (1.389 m/s) y is about 3.33.
        /// </summary>
        private Vector2 GetDistancesByDifficulty(TDifficulty diff, CrossingEntityMovement crossingEntity)
        {
            float speedCar, time, pedestrianDistance, carDistance;

            speedCar = _vehicleService.MainVehicle.Dynamics.VehicleRigidbody.SpeedInMeterPerSecond();

            // Speed is floored at 1 m/s so a stopped car does not divide by zero below.
            if (speedCar <= 1)
            {
                speedCar = 1;
            }

            carDistance = GetDistanceByDifficulty(diff);
            time = carDistance / speedCar;
            pedestrianDistance = crossingEntity.kmhSpeed * 1000f / 3600f * time;

            return new Vector2(carDistance, pedestrianDistance);
        }

        /// <summary>
        /// Positive distances search ahead along the lane; zero or negative search behind, by the
        /// magnitude plus the gap to the last ready vehicle, so -5 with an 8-unit gap walks 13
        /// back.
        /// </summary>
        public void GetPositionRelativeToUserVehicle(float distance, out Vector3? position, out Quaternion? rotation)
        {
            if (distance > 0)
            {
                GetPositionAndRotationInFrontOf(distance, out position, out rotation);
            }
            else
            {
                distance = CalculateVehicleLength() + (-distance);
                GetPositionAndRotationBehind(distance, out position, out rotation);
            }
        }

        /// <summary>
        /// Straight-line distance between the main vehicle and the last vehicle reported ready;
        /// requires OnVehicleReady to have stored one.
        /// </summary>
        private float CalculateVehicleLength()
        {
            Vector3 position = _vehicleService.MainVehicle.Dynamics.VehicleTransform.Position;
            Vector3 positionQuery = _lastVehicleQuery.VehicleTransform.Position;
            return (position - positionQuery).magnitude;
        }

        /// <summary>
        /// Returns the localized limit of the player's lane, or infinity when the lane graph is
        /// missing, the lane index fails the range check or the lane's flags include pedestrians.
        /// </summary>
        public float GetUserLaneSpeed()
        {
            int currentLane = _playerFinder.laneFound;

            if (_tsMainManager == null || _tsMainManager.lanes == null)
            {
                return Mathf.Infinity;
            }

            if (currentLane < 0 || currentLane > _tsMainManager.lanes.Length)
            {
                return Mathf.Infinity;
            }
            else if (_tsMainManager.lanes != null && (_tsMainManager.lanes[currentLane].vehicleType & TSLaneInfo.VehicleType.Pedestrians) <= 0)
            {
                return _tsMainManager.lanes[currentLane].localizedMaxSpeed;
            }
            else
            {
                return Mathf.Infinity;
            }
        }

        #endregion

        #endregion

        #region IZenjected implementation

        /// <summary>
        /// Zenject calls this after injecting the fields, so _vehicleService is set; the
        /// subscriptions start tracking ready vehicles and respawns before any scene setup.
        /// </summary>
        [Inject]
        private void Inject()
        {
            _vehicleService.SubscribeVehicleReady(OnVehicleReady);
            _vehicleService.OnCompletedSpawn += OnCompletedVehicleSpawned;
        }

        #endregion

        #region event processing

        /// <summary>
        /// Destroying the car container also destroys the pooled cars still parented to it; the
        /// finder and reserve-point handlers hooked in SetVehicleComponents are removed here.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(_carsContainer);
            _vehicleService.OnCompletedSpawn -= OnCompletedVehicleSpawned;

            if (_playerFinder != null)
            {
                _playerFinder.LaneChanged -= OnPointChanged;
                _playerFinder.ForcedLaneUpdating -= OnLaneInfoForcedUpdating;
            }

            if(_playerReservePoints != null)
            {
                _playerReservePoints.StopConnectorFound -= OnStopConnectorFound;
                _playerReservePoints.TrafficLightFound -= OnTrafficLightFound;
            }

            _jamVehicles.Clear();
            _crossingEntities.Clear();
            StopAllCoroutines();
        }

        #endregion

        #region traffic cars pool

        /// <summary>
        /// Registers the Traffic readiness entry, then requests the per-type counts from the
        /// factory. With Amount 40 and proportions 50, 30 and 20 that is 20, 12 and 8 requests, 40
        /// in total.
        /// </summary>
        private void CreateTrafficVehicles()
        {
            if (_trafficSetting.VehiclesIds.Count <= 0)
            {
                return;
            }

            // With no car to create (every floored count is 0) no callback comes, so the pool is
            // ready at once.
            int totalTrafficCars = CalculateTrafficCars();
            _trafficComponentsReady.Add(TrafficComponentType.Traffic, new TrafficComponentReady(totalTrafficCars == 0, totalTrafficCars));
            _carsContainer = new GameObject("TrafficCarsContainer");
            _carsContainer.transform.position = _basicScenerySetting.unusedAssetsPosition;

            foreach (TrafficSetting.AIVehicleProportion item in _trafficSetting.VehiclesIds)
            {
                int maxAmountOfCars;
                // TryGetValue leaves 0 when an id has no count, so no cars are requested for it.
                _maxVehiclePerType.TryGetValue(item.Id, out maxAmountOfCars);

                for (int j = 0; j < maxAmountOfCars; j++)
                {
                    _trafficVehicleFactoryService.Create(item.Id, OnTrafficVehicleCreated);
                }
            }
        }

        /// <summary>
        /// Each share is floored separately, so the total can fall below Amount: 10 cars at
        /// 33/33/34 gives 3 + 3 + 3 = 9.
        /// </summary>
        private int CalculateTrafficCars()
        {
            int maxAmountOfCars = 0;

            if (_trafficSetting.VehiclesIds.Count > 0)
            {
                _maxVehiclePerType = new Dictionary<TrafficVehicleInfo.Id, int>();

                foreach (TrafficSetting.AIVehicleProportion item in _trafficSetting.VehiclesIds)
                {
                    int amountOfCarsPerType = Mathf.FloorToInt(TrafficSpawner.Amount * item.Proportion / 100f);
                    // Add throws if VehiclesIds lists an id twice, so each id must appear once.
                    _maxVehiclePerType.Add(item.Id, amountOfCarsPerType);
                    maxAmountOfCars += amountOfCarsPerType;
                }
            }

            return maxAmountOfCars;
        }

        /// <summary>
        /// Runs once per factory request, possibly in a later frame; the car is parked inactive in
        /// the container and counted toward readiness.
        /// </summary>
        private void OnTrafficVehicleCreated(GameObject vehicle)
        {
            vehicle.SetActive(false);
            vehicle.transform.parent = _carsContainer.transform;
            _trafficVehicles.Add(vehicle);
            TrafficParticleEmmiter trafficParticleEmmiter = vehicle.GetComponentInChildren<TrafficParticleEmmiter>();

            if (trafficParticleEmmiter != null)
            {
                trafficParticleEmmiter.Initialize();
            }

            // This comparison requires TotalElements to equal the number of factory requests; a
            // total of 0 is marked ready when the pool is registered.
            if (_trafficComponentsReady[TrafficComponentType.Traffic].TotalElements == _trafficVehicles.Count)
            {
                _trafficComponentsReady[TrafficComponentType.Traffic].IsReady = true;
            }
        }
        #endregion

        #region emergency vehicles


        /// <summary>
        /// Requests VehiclesInScene vehicles for each emergency entry; the callback sorts them into
        /// _emergencyVehicles by the id on their TrafficVehicleType.
        /// </summary>
        private void CreateEmergencyVehicles()
        {
            if (_trafficSetting.EmergencyCars.Count <= 0)
            {
                return;
            }

            _emergencyContainer = new GameObject("EmergencyCarsContainer");
            _emergencyContainer.transform.position = _basicScenerySetting.unusedAssetsPosition;
            // The total expected is the number of vehicles created: VehiclesInScene per entry.
            // With none to create no callback comes, so the pool is ready at once.
            int totalEmergencyCars = _trafficSetting.EmergencyCars.Sum(emergencyCar => emergencyCar.VehiclesInScene);
            _trafficComponentsReady.Add(TrafficComponentType.Emergency, new TrafficComponentReady(totalEmergencyCars == 0, totalEmergencyCars));
            for (int i = 0; i < _trafficSetting.EmergencyCars.Count; i++)
            {
                int vehiclesInScene = _trafficSetting.EmergencyCars[i].VehiclesInScene;
                TrafficVehicleInfo.Id id = _trafficSetting.EmergencyCars[i].Id;

                for (int j = 0; j < vehiclesInScene; j++)
                {
                    _trafficVehicleFactoryService.Create(id, OnEmergencyVehicleCreated);
                }
            }
        }

        /// <summary>
        /// A vehicle without TrafficVehicleType is parked but not listed, so it does not count
        /// toward the readiness total below.
        /// </summary>
        private void OnEmergencyVehicleCreated(GameObject vehicle)
        {
            vehicle.SetActive(false);
            TransformUtils.AddChildAndResetItsLocalPositionAndRotation(_emergencyContainer.transform, vehicle.transform);

            TrafficVehicleType trafficVehicleType = vehicle.GetComponent<TrafficVehicleType>();
            if (trafficVehicleType != null)
            {
                // The first typed vehicle makes the emergency container the spawner's emergency
                // parent.
                if (TrafficSpawner.EmergencyVehicleParent == null)
                {
                    TrafficSpawner.EmergencyVehicleParent = _emergencyContainer.transform;
                }

                TrafficVehicleInfo.Id key = trafficVehicleType.VehicleInfo;
                List<GameObject> list;

                if (_emergencyVehicles.TryGetValue(key, out list))
                {
                    list.Add(vehicle);
                }
                else
                {
                    _emergencyVehicles.Add(key, new List<GameObject>() { vehicle });
                }
            }

            TrafficParticleEmmiter trafficParticleEmmiter = vehicle.GetComponentInChildren<TrafficParticleEmmiter>();

            if (trafficParticleEmmiter != null)
            {
                trafficParticleEmmiter.Initialize();
            }

            // Vehicles are counted across all id lists, matching the sum of VehiclesInScene
            // registered at creation.
            if (_trafficComponentsReady[TrafficComponentType.Emergency].TotalElements == _emergencyVehicles.Values.Sum(list => list.Count))
            {
                _trafficComponentsReady[TrafficComponentType.Emergency].IsReady = true;
            }
        }
        #endregion

        #region crossing entities
        /// <summary>
        /// Creates one instance per prefab through NetCreate into a hidden pool; the readiness
        /// total is the prefab count.
        /// </summary>
        private void CreateCrossingEntities()
        {
            if (_trafficSetting.CrossingEntities.Count <= 0)
            {
                return;
            }

            _trafficComponentsReady.Add(TrafficComponentType.CrossingEntities, new TrafficComponentReady(false, _trafficSetting.CrossingEntities.Count));
            _entitiesPool = new GameObject("EntitiesPool");
            _entitiesPool.transform.position = _basicScenerySetting.unusedAssetsPosition;
            // The pool is inactive, so entities parented to it stay hidden until a spawn moves
            // them out.
            _entitiesPool.SetActive(false);

            foreach (GameObject crossingEntityPrefab in _trafficSetting.CrossingEntities)
            {
                _gameObjectCreationService.NetCreate(crossingEntityPrefab, OnCrossingEntitiesSpawn);
            }
        }

        /// <summary>
        /// Each instance is kept so the spawn methods can find one by its CrossingEntityMovement
        /// type.
        /// </summary>
        private void OnCrossingEntitiesSpawn(GameObject go)
        {
            TransformUtils.AddChildAndResetItsLocalPositionAndRotation(_entitiesPool.transform, go.transform);
            _crossingEntities.Add(go);

            if (_trafficComponentsReady[TrafficComponentType.CrossingEntities].TotalElements == _crossingEntities.Count)
            {
                _trafficComponentsReady[TrafficComponentType.CrossingEntities].IsReady = true;
            }
        }
        #endregion

        #region special entities

        private void CreateSpecialEntities()
        {
            // Crossing entities are also placed in this container, so it is made with or without
            // the crash and broken car.
            _spawnedEntitiesContainer = new GameObject("SpawnedEntitiesContainer");
            _spawnedEntitiesContainer.transform.position = _basicScenerySetting.unusedAssetsPosition;
            // Both prefabs must be set; without them the overtaking vehicle is not requested
            // either and no SpecialEntities entry is registered.
            if (ObjectUtil.IsNull(_trafficSetting.CrashPrefab) || ObjectUtil.IsNull(_trafficSetting.BrokenCarPrefab))
            {
                return;
            }

            // The special entities are kept in the entities pool, which a scenario without
            // crossing entities has not made.
            if (ObjectUtil.IsNull(_entitiesPool))
            {
                _entitiesPool = new GameObject("EntitiesPool");
                _entitiesPool.transform.position = _basicScenerySetting.unusedAssetsPosition;
                _entitiesPool.SetActive(false);
            }
            // Three callbacks are expected: crash, broken car and overtaking vehicle. Readiness is
            // decided by CheckReadySpecialSpawn from the three fields, not from this total.
            _trafficComponentsReady.Add(TrafficComponentType.SpecialEntities, new TrafficComponentReady(false, 3));
            _gameObjectCreationService.NetCreate(_trafficSetting.CrashPrefab, OnCrashSpawn);
            _gameObjectCreationService.NetCreate(_trafficSetting.BrokenCarPrefab, OnBrokenCarSpawn);
            // The overtaking vehicle comes from the traffic vehicle factory with a fixed id, not
            // from a prefab.
            _trafficVehicleFactoryService.Create(TrafficVehicleInfo.Id.CRV, OnVehicleOvertakingSpawn);
        }

        private void OnCrashSpawn(GameObject go)
        {
            // This places the object under _entitiesPool, made by CreateCrossingEntities or
            // CreateSpecialEntities.
            TransformUtils.AddChildAndResetItsLocalPositionAndRotation(_entitiesPool.transform, go.transform);
            CreatorTemplates.Instantiate(go,Mode.Simulation);
            _crash = go;
            CheckReadySpecialSpawn();
        }

        private void OnBrokenCarSpawn(GameObject go)
        {
            TransformUtils.AddChildAndResetItsLocalPositionAndRotation(_entitiesPool.transform, go.transform);
            CreatorTemplates.Instantiate(go, Mode.Simulation);
            _brokenCar = go;
            CheckReadySpecialSpawn();
        }

        private void OnVehicleOvertakingSpawn(GameObject go)
        {
            TransformUtils.AddChildAndResetItsLocalPositionAndRotation(_entitiesPool.transform, go.transform);
            _overtakingVehicle = go;
            go.GetComponent<TrafficParticleEmmiter>().Initialize();
            CheckReadySpecialSpawn();
        }

        /// <summary>
        /// Order of arrival does not matter; whichever callback fills the last of the three fields
        /// marks the entry ready.
        /// </summary>
        private void CheckReadySpecialSpawn()
        {
            if (_crash != null && _brokenCar != null && _overtakingVehicle != null)
            {
                _trafficComponentsReady[TrafficComponentType.SpecialEntities].IsReady = true;
            }
        }
        #endregion

        #region vehicle components

        /// <summary>
        /// Wraps the main vehicle and each trailer in an encapsulating collider, attaches the
        /// spawner and player finder to the main vehicle, hooks the finder and reserve-point events
        /// and starts the behind-vehicle scan.
        /// </summary>
        protected virtual void SetVehicleComponents()
        {
            EncapsulateColliderUtility encapsulatedCollider = _encapsuleColliderFactory.Create();
            _playerFinder = _playerFinderFactory.Create();
            _playerReservePoints = _playerFinder.gameObject.GetComponent<JALTALORPlayerReservePoints>();
            encapsulatedCollider.gameObject.transform.position = Vector3.zero;
            encapsulatedCollider.gameObject.transform.rotation = Quaternion.identity;
            _vehicleService.MainVehicle.AddChild(encapsulatedCollider.transform);

            VehiclePhysics.VehicleBase gameModel = _vehicleService.MainVehicle.GetComponentInVehicle<VehiclePhysics.VehicleBase>();
            Quaternion originalRotation = gameModel.transform.rotation;
            // Bounds are measured with the model at identity rotation, so they are taken in its
            // unrotated frame; the rotation is then restored and copied to the collider.
            gameModel.transform.rotation = Quaternion.identity;
            encapsulatedCollider.AddChildBoundsCollider(gameModel.gameObject, true);
            gameModel.transform.rotation = originalRotation;
            encapsulatedCollider.gameObject.transform.rotation = gameModel.transform.rotation;

            for (int i = 0; i < _vehicleService.Trailers.Length; i++)
            {
                EncapsulateColliderUtility trailerEncapsulatedCollider = _encapsuleColliderFactory.Create();
                trailerEncapsulatedCollider.gameObject.transform.position = Vector3.zero;
                trailerEncapsulatedCollider.gameObject.transform.rotation = Quaternion.identity;

                //necesario fijar rotación, debido a que crea un pequeño giro debido al transformationRotation(no sé por qué)
                _vehicleService.Trailers[i].AddChild(trailerEncapsulatedCollider.transform);
                VehiclePhysics.VPVehicleController trailerModel = _vehicleService.Trailers[i].GetComponentInVehicle<VehiclePhysics.VPVehicleController>();
                // Same unrotated measurement for each trailer, using its vehicle controller as the
                // model.
                Quaternion trailerOriginalRotation = trailerModel.transform.rotation;
                trailerModel.transform.rotation = Quaternion.identity;
                trailerEncapsulatedCollider.AddChildBoundsCollider(trailerModel.gameObject, true);

                trailerModel.transform.rotation = trailerOriginalRotation;
                trailerEncapsulatedCollider.gameObject.transform.rotation = trailerModel.transform.rotation;
            }

            // From here the spawner and player finder move with the main vehicle.
            TrafficSpawner.transform.position = Vector3.zero;
            _vehicleService.MainVehicle.AddChild(TrafficSpawner.transform);
            _playerFinder.transform.position = Vector3.zero;
            _vehicleService.MainVehicle.AddChild(_playerFinder.transform);

            _playerFinder.LaneChanged += OnPointChanged;
            _playerFinder.ForcedLaneUpdating += OnLaneInfoForcedUpdating;
            _playerReservePoints.StopConnectorFound += OnStopConnectorFound;
            _playerReservePoints.TrafficLightFound += OnTrafficLightFound;

            // The scan reads _playerFinder and _tsMainManager, so it can start only after the
            // finder exists.
            StartCoroutine(FindVehicleBehind());
        }

        /// <summary>
        /// Fills the shared lane info only while UpdatedLaneInfo has a listener; otherwise
        /// _currentLaneInfo is left as it was. Connector -1 means the player is on the lane itself.
        /// </summary>
        protected void OnLaneInfoForcedUpdating(LaneChangedEventArgs laneChangedEventArgs)
        {
            if (UpdatedLaneInfo != null)
            {
                _currentLaneInfo.Id = laneChangedEventArgs.Lane;
                _currentLaneInfo.Lane = _tsMainManager.lanes[laneChangedEventArgs.Lane];
                _currentLaneInfo.LaneDirection = laneChangedEventArgs.LaneDirection;
                _currentLaneInfo.AllowedVehicleTypes = GetVehicleTypesFromLaneInfo(_currentLaneInfo.Lane);
                _currentLaneInfo.Connector = (laneChangedEventArgs.Connector != -1) ? _tsMainManager.lanes[laneChangedEventArgs.Lane].connectors[laneChangedEventArgs.Connector] : null;

                UpdatedLaneInfo(_currentLaneInfo);
            }
        }

        private void OnYieldConnectorFound(object sender, YieldConnectorEventArgs yieldConnectorEventArgs)
        {

        }

        protected void OnTrafficLightFound(object sender, TrafficLightEventArgs trafficLightEventArgs)
        {
            TrafficLightWatched?.Invoke(trafficLightEventArgs.TrafficLight);
        }

        protected void OnStopConnectorFound(object sender, StopConnectorEventArgs stopConnectorEventArgs)
        {
            StopWatched?.Invoke(stopConnectorEventArgs.Point);
        }

        /// <summary>
        /// Resolves the point reached (on the connector when Connector is not -1, else on the
        /// lane), updates the shared lane info and raises NewNodeReached, then derives the
        /// priority, traffic-light and stop events.
        /// </summary>
        protected void OnPointChanged(object sender, LaneChangedEventArgs laneChangedEventArgs)
        {
            TSPoints point = laneChangedEventArgs.Connector != -1 ? _tsMainManager.lanes[laneChangedEventArgs.Lane].connectors[laneChangedEventArgs.Connector].points[laneChangedEventArgs.Point] : _tsMainManager.lanes[laneChangedEventArgs.Lane].points[laneChangedEventArgs.Point];
            TSLaneConnector previousConnector = laneChangedEventArgs.PreviousConnector != -1 ? _tsMainManager.lanes[laneChangedEventArgs.PreviousLane].connectors[laneChangedEventArgs.PreviousConnector] : null;
            _currentLaneInfo.Id = laneChangedEventArgs.Lane;
            _currentLaneInfo.Lane = _tsMainManager.lanes[laneChangedEventArgs.Lane];
            _currentLaneInfo.LaneDirection = laneChangedEventArgs.LaneDirection;
            _currentLaneInfo.AllowedVehicleTypes = GetVehicleTypesFromLaneInfo(_currentLaneInfo.Lane);
            _currentLaneInfo.Connector = (laneChangedEventArgs.Connector != -1) ? _tsMainManager.lanes[laneChangedEventArgs.Lane].connectors[laneChangedEventArgs.Connector] : null;
            OnNewNodeReached(_currentLaneInfo);

            // A point reserved by another car (non-zero id that is not the player's, with a car
            // set) means the player entered a reserved spot; moving there to a higher-priority
            // connector raises PlacedInPriorityNode, and in every such case the player is allowed
            // to reserve after priority.
            if (point.reservationID != 0 && point.reservationID != _playerReservePoints.Id && point.carwhoReserved != null)
            {
                if (previousConnector != null && _currentLaneInfo.Connector != null && PlacedInPriorityNode != null && _currentLaneInfo.Connector.priority > previousConnector.priority)
                {
                    PlacedInPriorityNode(point);
                }

                _playerReservePoints.AllowedReserveAfterPriority = true;
            }

            if (laneChangedEventArgs.Connector != -1)
            {
                if (_tsMainManager.lanes[laneChangedEventArgs.Lane].connectors[laneChangedEventArgs.Connector].connectorReservedByTrafficLight)
                {
                    // On a light-controlled connector the first half of its points counts as
                    // crossing the light and the rest as finished: with 10 points, points 0-4
                    // raise TrafficLightCrossed and 5-9 TrafficLightFinished, on every point
                    // change.
                    if (laneChangedEventArgs.Point < _tsMainManager.lanes[laneChangedEventArgs.Lane].connectors[laneChangedEventArgs.Connector].points.Length * 0.5)
                    {
                        TrafficLightCrossed?.Invoke(_tsMainManager.lanes[laneChangedEventArgs.Lane].trafficLight);
                    }
                    else
                    {
                        TrafficLightFinished?.Invoke(_tsMainManager.lanes[laneChangedEventArgs.Lane].trafficLight);
                    }
                }

                if (_tsMainManager.lanes[laneChangedEventArgs.Lane].connectors[laneChangedEventArgs.Connector].userForcedStop)
                {
                    // On a stop connector, point 1 counts as crossing the stop and the last point
                    // as finishing it; points in between raise nothing.
                    if (laneChangedEventArgs.Point == 1)
                    {
                        StopCrossed?.Invoke(_tsMainManager.lanes[laneChangedEventArgs.Lane].connectors[laneChangedEventArgs.Connector].points[laneChangedEventArgs.Point]);
                    }
                    else if (_tsMainManager.lanes[laneChangedEventArgs.Lane].connectors[laneChangedEventArgs.Connector].points.Length - 1 == laneChangedEventArgs.Point)
                    {
                        StopFinished?.Invoke(_tsMainManager.lanes[laneChangedEventArgs.Lane].connectors[laneChangedEventArgs.Connector].points[laneChangedEventArgs.Point]);
                    }
                }
            }
        }

        /// <summary>
        /// After the vehicle service completes a spawn, the finder is re-initialised with the lane
        /// graph from the _tsMainManager field and told about the respawn.
        /// </summary>
        private void OnCompletedVehicleSpawned()
        {
            if (_playerFinder != null)
            {
                _playerFinder.Initialize(_tsMainManager);
                _playerFinder.VehicleRespawn();
            }
        }

        /// <summary>
        /// Keeps the dynamics of the newest ready vehicle; calls with no last vehicle leave the
        /// previous one.
        /// </summary>
        private void OnVehicleReady()
        {
            if (_vehicleService.LastVehicle == null)
                return;

            _lastVehicleQuery = _vehicleService.LastVehicle.Dynamics;
        }

        #endregion

        #region traffic entities

        /// <summary>
        /// Prefers a vehicle still parented to the emergency container; when none is, takes one
        /// back from the spawner. It reads the shared target fields filled by
        /// SpawnVehicleByDistance and is placed while inactive.
        /// </summary>
        private void OnEmergencySpawn(List<GameObject> vehicles)
        {
            GameObject vehicle = null;

            foreach (GameObject vehicleGO in vehicles)
            {
                if (vehicleGO.transform.parent == _emergencyContainer.transform)
                {
                    vehicle = vehicleGO;
                    break;
                }
            }

            if (vehicle == null)
            {
                vehicle = TrafficSpawner.RemoveFirstEmergencyVehicle();
            }

            vehicle.SetActive(false);
            TrafficSpawner.AddCarAtPositionWithRotation(vehicle.GetComponent<JALTALORTrafficAI>(), _targetposition.Value, _targetrotation.Value, _laneindex.Value, _pointindex.Value);
            vehicle.transform.parent = _spawnedEntitiesContainer.transform;
            TrafficSpawner.AddEmercencyVehicleToSpawned(vehicle);
            vehicle.SetActive(true);
        }

        #endregion

        #region trains
        /// <summary>
        /// Puts the train at the start of the first crossing lane without one, 1 unit above it and
        /// facing along the lane, then turns that crossing's lights red. The first train of an
        /// event locks further train events for 50 seconds or until it reaches a dead-end lane.
        /// </summary>
        private void OnTrainSpawn(GameObject train)
        {
            foreach (LevelCrossingDescriptor level in _levelCrossings)
            {
                if (level.lane != -1 && !_lanesWithTrains.Contains(level.lane))
                {
                    _lanesWithTrains.Add(level.lane);
                    Quaternion lookRotation = Quaternion.LookRotation((_tsMainManager.lanes[level.lane].points[1].point - _tsMainManager.lanes[level.lane].StartingPoint).normalized);
                    // Pitch and roll are dropped so the train stays level even on a sloped lane
                    // start.
                    lookRotation.eulerAngles = new Vector3(0f, lookRotation.eulerAngles.y, 0f);
                    TrafficSpawner.AddCarAtPositionWithRotation(train.GetComponent<JALTALORTrafficAI>(), _tsMainManager.lanes[level.lane].StartingPoint + new Vector3(0f, 1f, 0f), lookRotation, level.lane, 0);

                    UpdateStateTrafficLights(level);

                    //FIX TRANSPARENCIA TRENES
                    MaterialDescriptor[] list = train.GetComponentsInChildren<MaterialDescriptor>();
                    foreach (MaterialDescriptor material in list)
                    {
                        CreatorTemplates.Instantiate(material.gameObject, Mode.Simulation);
                    }
                    break;
                }
            }

            _trains.Add(train);

            if (!_lockTrain)
            {
                _lockTrain = true;
                _trainEndLane = train.GetComponent<JALTALORTrafficAI>();
                _trainEndLane.DeadEndLaneReached += TrafficService_DeadEndLaneReached;
                // CancelInvoke with no name cancels every pending Invoke on this component,
                // including a scheduled CreateTrafficJamDelayed, before the 50-second unlock is
                // scheduled.
                CancelInvoke();
                Invoke("UnlockTrainEvent", 50);
            }
        }

        /// <summary>
        /// Sets to red every logic light whose _id matches a GraphicTrafficLight under the
        /// crossing; the child lookup repeats for each logic light.
        /// </summary>
        public void UpdateStateTrafficLights(LevelCrossingDescriptor lcd) {
            foreach (LogicTrafficLight light in _trafficLightList)
            {
                foreach (GraphicTrafficLight gtl in lcd.GetComponentsInChildren<GraphicTrafficLight>())
                {
                    if (light._id == gtl.ID)
                    {
                        light.tsTrafficLight.SetState(TSTrafficLight.LightType.Red);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so the handler runs once per event, then ends the event.
        /// </summary>
        private void TrafficService_DeadEndLaneReached(object sender)
        {
            _trainEndLane.DeadEndLaneReached -= TrafficService_DeadEndLaneReached;
            UnlockTrainEvent();
        }

        /// <summary>
        /// Reached from the 50-second Invoke or from the dead-end handler; the lock check makes a
        /// second call do nothing. Trains are deactivated, and crossing lanes are freed only once
        /// their count equals the number of crossings.
        /// </summary>
        public void UnlockTrainEvent()
        {
            CancelInvoke();

            if (!_lockTrain)
            {
                return;
            }

            foreach (GameObject train in _trains)
            {
                train.SetActive(false);
            }

            _trains.Clear();

            if (_lanesWithTrains.Count == _levelCrossings.Length)
            {
                _lanesWithTrains.Clear();
            }

            _lockTrain = false;
        }

        #endregion

        #region lane info
        protected virtual void OnNewNodeReached(LaneInfo laneInfo)
        {
            NewNodeReached?.Invoke(laneInfo);
        }

        /// <summary>
        /// Splits the lane's vehicleType flags into a list by testing each defined enum value
        /// against them.
        /// </summary>
        private List<TSLaneInfo.VehicleType> GetVehicleTypesFromLaneInfo(TSLaneInfo lane)
        {
            Array values = Enum.GetValues(typeof(TSLaneInfo.VehicleType));

            List<TSLaneInfo.VehicleType> vehicleTypes = new List<TSLaneInfo.VehicleType>();
            for (int i = 0; i < values.Length; i++)
            {
                if (lane.vehicleType.HasValue(values.GetValue(i)))
                {
                    vehicleTypes.Add((TSLaneInfo.VehicleType)values.GetValue(i));
                }
            }

            return vehicleTypes;
        }

        #endregion

        #region tool methods, position calculator

        /// <summary>
        /// Walks forward from the player's found point, adding segment lengths until the total
        /// reaches distance; at a lane end it continues at point 0 of the first Straight
        /// connector's next lane. The result is the first point at or past the distance, so it can
        /// overshoot by up to one segment.
        /// </summary>
        private Vector3? GetPositionInFrontOfCar(float distance)
        {
            int lane = _playerFinder.laneFound;
            int point = _playerFinder.pointFound;
            float dist = 0f;

            while (dist < distance)
            {

                if (lane < _tsMainManager.lanes.Length && point < _tsMainManager.lanes[lane].points.Length - 1)
                {
                    Vector3 direction = _tsMainManager.lanes[lane].points[point + 1].point - _tsMainManager.lanes[lane].points[point].point;
                    dist += direction.magnitude;
                    point++;
                }
                else if (point == _tsMainManager.lanes[lane].points.Length - 1)
                {
                    for (int i = 0; i < _tsMainManager.lanes[lane].connectors.Length; i++)
                    {
                        if (_tsMainManager.lanes[lane].connectors[i].direction == TSLaneConnector.Direction.Straight)
                        {
                            lane = _tsMainManager.lanes[lane].connectors[i].nextLane;
                            point = 0;
                            break;
                        }
                    }

                    // point is 0 only when a Straight connector was taken, so any other value
                    // means the road ends here and null is returned.
                    if (point != 0)
                        return null;
                }
            }

            return _tsMainManager.lanes[lane].points[point].point;
        }

        /// <summary>
        /// Walks backward on the current lane only, never into a previous lane, and stops at point
        /// 1 at the earliest. From point 5 with 4-unit segments, a distance of 10 lands on point 2
        /// after 12 units; a distance of 20 needs more than point 1 allows and gives null.
        /// </summary>
        private Vector3? GetPositionBehindCar(float distance)
        {
            int lane = _playerFinder.laneFound;
            int point = _playerFinder.pointFound;
            float dist = 0f;

            while (dist < distance)
            {

                if (lane < _tsMainManager.lanes.Length && point > 1)
                {
                    Vector3 direction = _tsMainManager.lanes[lane].points[point].point - _tsMainManager.lanes[lane].points[point - 1].point;

                    dist += direction.magnitude;
                    point--;
                }
                else
                {
                    return null;
                }
            }

            return _tsMainManager.lanes[lane].points[point].point;
        }

        /// <summary>
        /// When the player is on a connector, the walk starts from the last point of its found
        /// lane, so the first step moves through a Straight connector to the next lane. Rotation
        /// follows the last segment walked; a distance of 0 or less returns the start point.
        /// </summary>
        private void GetPositionAndRotationInFrontOf(float distance, out Vector3? position, out Quaternion? rotation)
        {
            bool isPointFoundOnConnector = _playerFinder.connectorFound != -1;
            int lane = _playerFinder.laneFound;
            int point = isPointFoundOnConnector ? _tsMainManager.lanes[lane].points.Length - 1 : _playerFinder.pointFound;

            position = null;
            rotation = null;

            Vector3 direction = Vector3.zero;
            float dist = 0f;

            while (dist < distance)
            {
                if (lane < _tsMainManager.lanes.Length && point < _tsMainManager.lanes[lane].points.Length - 1)
                {
                    direction = _tsMainManager.lanes[lane].points[point + 1].point - _tsMainManager.lanes[lane].points[point].point;
                    dist += direction.magnitude;
                    point++;
                }
                else if (point == _tsMainManager.lanes[lane].points.Length - 1)
                {
                    for (int i = 0; i < _tsMainManager.lanes[lane].connectors.Length; i++)
                    {
                        if (_tsMainManager.lanes[lane].connectors[i].direction == TSLaneConnector.Direction.Straight)
                        {
                            lane = _tsMainManager.lanes[lane].connectors[i].nextLane;
                            point = 0;
                            break;
                        }
                    }

                    if (point != 0)
                        return;
                }
            }

            position = _tsMainManager.lanes[lane].points[point].point;
            rotation = Quaternion.LookRotation(direction.normalized);
        }

        /// <summary>
        /// Forward search used by the overtaking, slow-vehicle and jam spawns. With explicitLane -1
        /// it starts from the player's point; otherwise from the point of explicitLane nearest the
        /// player's point. It then rejects lanes shorter than _spawnDistanceMargin and reserved
        /// points, and on success also returns the lane and point indices.
        /// </summary>
        private void GetPositionAndRotationInFrontOf(float distance, out Vector3? position,
            out Quaternion? rotation, out int? pointindex, out int? laneindex, int explicitLane)
        {
            int lane = _playerFinder.laneFound;
            int point = _playerFinder.pointFound;

            position = null;
            rotation = null;
            laneindex = null;
            pointindex = null;

            // Nothing is returned when the finder's point index lies outside its lane's points.
            if (point >= _tsMainManager.lanes[lane].points.Length)
                return;

            if (explicitLane != -1)
            {
                //pick closer point on selected lane
                float minDistance = Mathf.Infinity;
                int closerPoint = 0;

                for (int i = 0; i < _tsMainManager.lanes[explicitLane].points.Length; i++)
                {
                    // Nearest by straight-line distance to the player's point, not by path length;
                    // ties keep the lower index.
                    Vector3 distanceVector = _tsMainManager.lanes[explicitLane].points[i].point - _tsMainManager.lanes[lane].points[point].point;
                    if (distanceVector.magnitude < minDistance)
                    {
                        minDistance = distanceVector.magnitude;
                        closerPoint = i;
                    }
                }

                lane = explicitLane;
                point = closerPoint;
            }

            Vector3 direction = Vector3.zero;
            float dist = 0f;

            while (dist < distance)
            {

                if (lane < _tsMainManager.lanes.Length && point < _tsMainManager.lanes[lane].points.Length - 1)
                {
                    direction = _tsMainManager.lanes[lane].points[point + 1].point - _tsMainManager.lanes[lane].points[point].point;

                    dist += direction.magnitude;
                    point++;
                }
                else if (point == _tsMainManager.lanes[lane].points.Length - 1)
                {
                    for (int i = 0; i < _tsMainManager.lanes[lane].connectors.Length; i++)
                    {
                        if (_tsMainManager.lanes[lane].connectors[i].direction == TSLaneConnector.Direction.Straight)
                        {
                            lane = _tsMainManager.lanes[lane].connectors[i].nextLane;
                            point = 0;
                            break;
                        }
                    }

                    if (point != 0)
                        return;
                }
            }

            // The landing lane must be at least _spawnDistanceMargin long and the landing point
            // must not be reserved by a car.
            if (_tsMainManager.lanes[lane].totalDistance < _spawnDistanceMargin || _tsMainManager.lanes[lane].points[point].carwhoReserved != null)
            {
                return;
            }

            position = _tsMainManager.lanes[lane].points[point].point;
            rotation = Quaternion.LookRotation(direction.normalized);
            laneindex = lane;
            pointindex = point;

            // Runs only on success; a failed search leaves the player's own reservations in place.
            coroutineService.StartCoroutine(this,_playerReservePoints.UnReservePointsImmediate());
        }

        /// <summary>
        /// Same backward walk as GetPositionBehindCar; the rotation follows the last segment
        /// walked, which points forward along the lane, so the object faces the direction of
        /// travel.
        /// </summary>
        private void GetPositionAndRotationBehind(float distance, out Vector3? position, out Quaternion? rotation)
        {
            int lane = _playerFinder.laneFound;
            int point = _playerFinder.pointFound;
            float dist = 0f;
            Vector3 direction = Vector3.zero;
            position = null;
            rotation = null;

            while (dist < distance)
            {
                if (lane < _tsMainManager.lanes.Length && point > 1)
                {
                    direction = _tsMainManager.lanes[lane].points[point].point - _tsMainManager.lanes[lane].points[point - 1].point;

                    dist += direction.magnitude;
                    point--;
                }
                else
                {
                    return;
                }
            }

            position = _tsMainManager.lanes[lane].points[point].point;
            rotation = Quaternion.LookRotation(direction.normalized);
        }

        private void GetPositionAndRotationBehind(float distance, out Vector3? position, out Quaternion? rotation, out int? pointindex, out int? laneindex)
        {
            int lane = _playerFinder.laneFound;
            int point = _playerFinder.pointFound;
            float dist = 0f;
            Vector3 direction = Vector3.zero;
            position = null;
            rotation = null;
            pointindex = null;
            laneindex = null;

            while (dist < distance)
            {
                if (lane < _tsMainManager.lanes.Length && point > 1)
                {
                    direction = _tsMainManager.lanes[lane].points[point].point - _tsMainManager.lanes[lane].points[point - 1].point;

                    dist += direction.magnitude;
                    point--;
                }
                else
                {
                    return;
                }
            }

            position = _tsMainManager.lanes[lane].points[point].point;
            rotation = Quaternion.LookRotation(direction.normalized);
            laneindex = lane;
            // The point index is reported as the landing point plus one: landing on point 2 gives
            // 3.
            pointindex = point + 1;
        }

        /// <summary>
        /// Finds the point at distance along the road, offsets it sideways by lateraldistance and
        /// turns the entity to face back across the road. Returns nothing while the player is on a
        /// connector. On a segment from (0,0,0) to (0,0,10), distance 4 and lateral 5 give (5,0,4),
        /// facing -X.
        /// </summary>
        private void GetPositionAndRotationCrossEntity(float distance, out Vector3? position, out Quaternion? rotation, float lateraldistance = 5.0f)
        {
            int lane = _playerFinder.laneFound;
            int point = _playerFinder.pointFound;
            position = null;
            rotation = null;
            Vector3 direction = Vector3.zero;
            Vector3 crossPosition = Vector3.zero;
            float dist = 0f;
            float carDist = 0f;

            if (_playerFinder.connectorFound != -1)
            {
                return;
            }

            while (dist < distance)
            {
                if (lane < _tsMainManager.lanes.Length && point < _tsMainManager.lanes[lane].points.Length - 1)
                {
                    direction = _tsMainManager.lanes[lane].points[point + 1].point - _tsMainManager.lanes[lane].points[point].point;
                    // Unlike the other walks, the last segment is cut at the exact remaining
                    // length instead of jumping to its end point.
                    if (distance <= dist + direction.magnitude)
                    {
                        carDist = distance - dist;
                        crossPosition = _tsMainManager.lanes[lane].points[point].point + direction.normalized * carDist; //distanceCalc
                        break;
                    }

                    dist += direction.magnitude;
                    point++;
                }
                else if (point == _tsMainManager.lanes[lane].points.Length - 1)
                {
                    for (int i = 0; i < _tsMainManager.lanes[lane].connectors.Length; i++)
                    {
                        if (_tsMainManager.lanes[lane].connectors[i].direction == TSLaneConnector.Direction.Straight)
                        {
                            lane = _tsMainManager.lanes[lane].connectors[i].nextLane;
                            point = 0;
                            break;
                        }
                    }

                    if (point != 0)
                    {
                        return;
                    }
                }
            }

            Vector3 perpendicularDirection = Vector3.Cross(Vector3.up, direction).normalized;
            Vector3 userVehiclePosition = _vehicleService.MainVehicle.Dynamics.VehicleTransform.Position;
            Vector3 userVehicleForward = _vehicleService.MainVehicle.Dynamics.VehicleTransform.Forward;

            // When the player's found point is more than 0.3 units behind the vehicle along its
            // forward axis, the crossing point is pushed further ahead by the player's distance to
            // that point.
            if (Vector3.Dot(_tsMainManager.lanes[_playerFinder.laneFound].points[_playerFinder.pointFound].point - userVehiclePosition, userVehicleForward) < -0.3f)
            {
                crossPosition += direction.normalized * _playerFinder.CurrentDistanceToPoint;
            }

            position = crossPosition + perpendicularDirection * lateraldistance;
            rotation = Quaternion.LookRotation(perpendicularDirection * -1f);
        }

        #endregion

        #region traffic configurations

        /// <summary>
        /// Applies the exercise's TRAFFIC_INTENSITY parameter, parsed with the invariant culture so
        /// "0.50" reads as 0.5 in any locale. It goes through the property, so a locked intensity
        /// is refused here too.
        /// </summary>
        private void SetTrafficIntensity()
        {
            if (_contextService.OriginalExerciseParameteres.TryGetValue("TRAFFIC_INTENSITY", out string trafficIntensity))
            {
                TrafficIntensity = float.Parse(trafficIntensity, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                if (_contextService.OriginalExerciseParameteres.TryGetValue("SCENARIO", out string scenary))
                {
                    TellaDor.Configuration.ExerciseParamValue exerciseParamValue = _configuration.OriginalSimParametersDB.GetParamByID("SCENARIO").Values.First(x => x.Value.Equals(scenary));
                    // Assigning TrafficIntensity above already set Amount from totalAmountOfCars;
                    // a scenario without traffic gets 0.
                    TrafficSpawner.Amount = exerciseParamValue.HasTraffic.Equals("1") ? TrafficSpawner.Amount : 0;
                }
            }
        }

        #endregion

        #region vehicle behind

        /// <summary>
        /// Every second, walks back from the player's point on the current lane only, summing
        /// segment lengths, and raises VehicleBehind for the first reserved point met. The walk
        /// ends at the segment that brings the total to 10 or more, after that segment's point is
        /// checked, so a car can be reported up to one segment past 10.
        /// </summary>
        protected IEnumerator FindVehicleBehind()
        {
            while (true)
            {
                int lane = _playerFinder.laneFound;
                int point = _playerFinder.pointFound;
                TSLaneInfo laneInfo = _tsMainManager.lanes[lane];

                float carDist = 0f;

                for (int i = point; i > 0; i--)
                {
                    if (laneInfo.points.Length <= i - 1)
                        continue;

                    TSPoints prevPoint = laneInfo.points[i - 1];

                    if (_tsMainManager.lanes.Length <= lane || laneInfo.points.Length <= i)
                        break;

                    carDist += (laneInfo.points[i].point - prevPoint.point).magnitude;

                    if (prevPoint != null && prevPoint.carwhoReserved != null)
                    {
                        TSTrafficAI car = prevPoint.carwhoReserved;
                        // The reported distance is the summed path length back to the reserving
                        // car's point, not the straight-line gap.
                        VehicleAroundEventsArg vehicleAroundEventsArg = new VehicleAroundEventsArg(new TrafficVehicleData(car.myVehicleType, car.CarSpeed, car.carDepth, car.carHeight), carDist, car.currenPoint);

                        if (car.GetComponent<TrafficVehicleType>())
                        {
                            vehicleAroundEventsArg.IsEmergencyCar = car.GetComponent<TrafficVehicleType>().IsEmergencyVehicle();
                        }

                        VehicleBehind?.Invoke(vehicleAroundEventsArg);
                        break;
                    }

                    if (carDist >= 10f)
                    {
                        break;
                    }
                }

                yield return new WaitForSeconds(1.0f);
            }
        }
        #endregion

        #region reservation info

        /// <summary>
        /// Returns the first connector of originLane whose next lane is endLane, compared by
        /// reference, or null when none leads there.
        /// </summary>
        public TSLaneConnector GetConnectorBetweenLanes(TSLaneInfo originLane, TSLaneInfo endLane)
        {
            for (int i = 0; i < originLane.connectors.Length; i++)
            {
                int connectorNextlane = originLane.connectors[i].nextLane;
                if (_tsMainManager.lanes[connectorNextlane] == endLane)
                {
                    return originLane.connectors[i];
                }
            }

            return null;
        }
        #endregion

        #region vehicle overtaking
        /// <summary>
        /// Places the single overtaking vehicle at the Easy difficulty distance ahead, when the
        /// search succeeds, the player is within the margin and the landing lane's flags exclude
        /// pedestrians; otherwise NetError.TRAFFIC_ENTITIES is sent.
        /// </summary>
        public void SpawnVehicleForOvertaking(float distance = 10)
        {
            distance = GetDistanceByDifficulty(TDifficulty.Easy);
            GetPositionAndRotationInFrontOf(distance, out _targetposition, out _targetrotation, out _pointindex, out _laneindex, -1);

            if (_targetposition.HasValue && _targetrotation.HasValue && _laneindex.HasValue && _pointindex.HasValue && _playerFinder.CurrentDistanceToPoint <= _spawnDistanceMargin && (_tsMainManager.lanes[_laneindex.Value].vehicleType & TSLaneInfo.VehicleType.Pedestrians) <= 0)
            {
                EnableOvertakingVehicle(_overtakingVehicle);
                OnVehicleOvertakingSpawned?.Invoke();
            }
            else
            {
                SendError(NetError.TRAFFIC_ENTITIES);
            }
        }

        /// <summary>
        /// Same search and conditions as the overtaking spawn, but a new vehicle is requested from
        /// the factory each time and placed in the callback; a failed search sends no error. The
        /// callback reads the shared target fields, so a search made before it arrives changes
        /// where the vehicle goes.
        /// </summary>
        public void SpawnSlowVehicle(float distance = 10)
        {
            distance = GetDistanceByDifficulty(TDifficulty.Easy);
            GetPositionAndRotationInFrontOf(distance, out _targetposition, out _targetrotation, out _pointindex, out _laneindex, -1);

            if (_targetposition.HasValue && _targetrotation.HasValue && _laneindex.HasValue && _pointindex.HasValue && _playerFinder.CurrentDistanceToPoint <= _spawnDistanceMargin && (_tsMainManager.lanes[_laneindex.Value].vehicleType & TSLaneInfo.VehicleType.Pedestrians) <= 0)
            {
                _trafficVehicleFactoryService.Create(TrafficVehicleInfo.Id.Mixta3CX, OnSlowVehicleSpawn);
            }
        }

        /// <summary>
        /// Placed while inactive at the shared target, parented with the spawned entities and only
        /// then activated.
        /// </summary>
        private void OnSlowVehicleSpawn(GameObject vehicle)
        {
            vehicle.SetActive(false);
            TrafficSpawner.AddCarAtPositionWithRotation(vehicle.GetComponent<JALTALORTrafficAI>(), _targetposition.Value, _targetrotation.Value, _laneindex.Value, _pointindex.Value);
            vehicle.transform.parent = _spawnedEntitiesContainer.transform;
            vehicle.SetActive(true);
            vehicle.GetComponent<TrafficParticleEmmiter>().Initialize();
        }

        /// <summary>
        /// Clears the vehicle's players, stop flag and reservations so it can be placed again, caps
        /// its speed, places it at the shared target and hands it to the spawner together with the
        /// pool to return to.
        /// </summary>
        private void EnableOvertakingVehicle(GameObject go)
        {
            go.SetActive(false);
            go.GetComponent<TSTrafficAI>().players.Clear();
            go.GetComponent<TSTrafficAI>().fullStop = false;
            if (ObjectUtil.IsNotNull(go.GetComponent<TSTrafficAI>().NavigateToWaypoints))
            {
                go.GetComponent<TSTrafficAI>().NavigateToWaypoints.UnreserveAll(true, false);
            }
            // Capped at 80% of the lane's localized limit: a limit of 50 gives 40.
            go.GetComponent<TSTrafficAI>()._maxCarSpeed = _tsMainManager.lanes[_laneindex.Value].localizedMaxSpeed * 0.8f;
            TrafficSpawner.AddCarAtPositionWithRotation(go.GetComponent<JALTALORTrafficAI>(), _targetposition.Value, _targetrotation.Value, _laneindex.Value, _pointindex.Value);
            go.transform.parent = _spawnedEntitiesContainer.transform;
            go.SetActive(true);

            TrafficSpawner.AddOvertakingVehicleToSpawned(go, _entitiesPool);
        }

        #endregion

        #region traffic jam

        /// <summary>
        /// Turns a spawner car into a slow, jammed car at the shared target, then sets its
        /// navigation state field by field for the target lane and registers its occupation there.
        /// </summary>
        private void EnableJamVehicle(GameObject go)
        {
            go.GetComponent<JALTALORTrafficAI>()._maxCarSpeed = 10;
            go.GetComponent<JALTALORTrafficAI>().jammed = true;
            _jamVehicles.Add(go);

            TrafficSpawner.AddCarAtPositionWithRotation(go.GetComponent<JALTALORTrafficAI>(), _targetposition.Value, _targetrotation.Value, _laneindex.Value, _pointindex.Value);

            // A car on a lane with a right neighbour but no left one gets offset -1; every other
            // case gets +1.
            if (_tsMainManager.lanes[_laneindex.Value].laneLinkLeft == -1 && _tsMainManager.lanes[_laneindex.Value].laneLinkRight != -1)
            {
                go.GetComponent<JALTALORTrafficAI>().offset = -1f;
            }
            else
            {
                go.GetComponent<JALTALORTrafficAI>().offset = 1f;
            }

            TSNavigation navigation = go.GetComponent<TSNavigation>();
            navigation.waypoints = _tsMainManager.lanes[_laneindex.Value].points;
            navigation.wasTravelingOnConnector = false;
            navigation.travelingOnConector = false;
            navigation.lastLane = go.GetComponent<TSNavigation>().currentLane;
            navigation.lastWaypoints = go.GetComponent<TSNavigation>().waypoints;
            navigation.lastLaneIndex = _laneindex.Value;
            navigation.RelativeWaypointPosition = Vector3.zero;
            navigation.RelativeWaypointPositionOnCar = Vector3.zero;
            navigation.relativeWPosMagnitude = 0;
            navigation.EnableCalculations(true);
            navigation.selectedConnector = 0;
            navigation.lastSelectedConnector = null;
            navigation.starting = true;
            navigation.AddNextTrackToPath();
            // Occupation grows by the car's length as a rounded percentage of the lane length: an
            // 8-unit car on a 200-unit lane adds 4.
            navigation.lanes[go.GetComponent<TSNavigation>().currentLane].totalOcupation += Mathf.Round(navigation.CarOcupationLenght / navigation.lanes[navigation.currentLane].totalDistance * 100);
            navigation.AddOcupiedLane(go.GetComponent<TSNavigation>().currentLane);
            navigation.GetLaneMaxSpeed();
        }

        /// <summary>
        /// Clears the road and the previous jam, then places the new jam 0.2 s later through
        /// Invoke.
        /// </summary>
        public void CreateTrafficJam()
        {
            TrafficSpawner.RemoveAllCars();
            ResetJamVehicles();
            _jamVehicles.Clear();

            jamVehiclesPlaced = 0;
            Invoke("CreateTrafficJamDelayed", 0.2f);
        }

        /// <summary>
        /// Searches 20 units ahead from the player, moves the start onto the next lane when too
        /// close to the lane end, fills lanes and then reveals the placed cars one by one.
        /// </summary>
        private void CreateTrafficJamDelayed()
        {
            float distance = 20f;
            GetPositionAndRotationInFrontOf(distance, out _targetposition, out _targetrotation, out _pointindex, out _laneindex, -1);

            if (!_targetposition.HasValue || !_targetrotation.HasValue)
            {
                SendError(NetError.TRAFFIC_ENTITIES);
                return;
            }

            populatedLanes.Clear();

            // On a 50-point lane the start moves when the search landed on point 31 or later,
            // since 50 - 20 = 30; the next lane comes from connector 0 whatever its direction.
            bool isLaneTooSmall = _tsMainManager.lanes[_laneindex.Value].points.Length - 20 < _pointindex;

            if (isLaneTooSmall)
            {
                _laneindex = _tsMainManager.lanes[_laneindex.Value].connectors[0].nextLane;
                _pointindex = 0;
            }

            PopulateLane(_laneindex.Value);
            // Deactivates the cars just placed so CoroutineSpawn can show them one at a time.
            ResetJamVehicles();
            StartCoroutine(CoroutineSpawn());
            OnTrafficJamCreated?.Invoke();
        }

        /// <summary>
        /// Activates the jam cars from the last placed to the first, 0.05 s apart.
        /// </summary>
        private IEnumerator CoroutineSpawn()
        {
            for (int i = jamVehiclesPlaced - 1; i >= 0; i--)
            {
                _jamVehicles[i].gameObject.SetActive(true);
                yield return new WaitForSeconds(0.05f);
            }
        }

        /// <summary>
        /// Places up to four cars on the given lane, then goes to right neighbours one at a time
        /// until none is left, returns to the original lane and does the same to the left. At most
        /// 8 lanes are visited. Each car comes from GetPositionAndRotationJam, which advances the
        /// shared point index so cars line up along the lane.
        /// </summary>
        public void PopulateLane(int lane)
        {
            float distance = 20f;
            int originLane = lane;
            int loops = 0;
            bool rightLaneDone = false;

            while (lane != -1)
            {
                if (loops++ >= 8)
                {
                    return;
                }

                for (int i = 0; i < 4; i++)
                {
                    GetPositionAndRotationJam();

                    // Each failed placement sends its own NetError, so a lane where all four fail
                    // sends four.
                    if (_targetposition.HasValue && _targetrotation.HasValue && _pointindex.HasValue && _playerFinder.CurrentDistanceToPoint <= _spawnDistanceMargin && (_tsMainManager.lanes[lane].vehicleType & TSLaneInfo.VehicleType.Pedestrians) <= 0)
                    {
                        int entityIndex = TrafficSpawner.GetNextCarFarIndexNotPedestrian();
                        EnableJamVehicle(TrafficSpawner.trafficCars[entityIndex].gameObject);
                        jamVehiclesPlaced++;
                    }
                    else
                    {
                        SendError(NetError.TRAFFIC_ENTITIES);
                    }
                }

                populatedLanes.Add(lane);


                if (!rightLaneDone)
                {
                    // Moving sideways runs the lane-indexed search on the neighbour, starting from
                    // its point nearest the player's point, 20 units ahead.
                    if (_tsMainManager.lanes[lane].laneLinkRight != -1 && !populatedLanes.Contains(_tsMainManager.lanes[lane].laneLinkRight))
                    {
                        _laneindex = lane;
                        GetPositionAndRotationInFrontOf(distance, out _targetposition, out _targetrotation, out _pointindex, out _laneindex, _tsMainManager.lanes[lane].laneLinkRight);
                        lane = _tsMainManager.lanes[lane].laneLinkRight;
                        continue;
                    }

                    rightLaneDone = true;
                    // With the right side done, the walk restarts from the original lane toward
                    // the left.
                    lane = originLane;
                }

                if (_tsMainManager.lanes[lane].laneLinkLeft != -1 && !populatedLanes.Contains(_tsMainManager.lanes[lane].laneLinkLeft))
                {
                    _laneindex = lane;
                    GetPositionAndRotationInFrontOf(distance, out _targetposition, out _targetrotation, out _pointindex, out _laneindex, _tsMainManager.lanes[lane].laneLinkLeft);
                    lane = _tsMainManager.lanes[lane].laneLinkLeft;
                }
                else
                {
                    break;
                }
            }

        }

        /// <summary>
        /// Advances the shared target along the jam lane. With 4-unit segments from point p, the
        /// first segment is not over 6 but the span to p+2 (8) is, so the target becomes p+3 facing
        /// toward p+2. A first segment over 6 gives p+1; near the lane end it stops at the last
        /// point; with no span over 6 the loop ends at i = 5.
        /// </summary>
        private void GetPositionAndRotationJam()
        {
            // After a failed search there is no lane and the target stays empty.
            if (!_laneindex.HasValue) return;
            int pointCount = _tsMainManager.lanes[_laneindex.Value].points.Length;
            // At the lane's last point there is no segment ahead, and the previous target stays.
            if (pointCount == _pointindex + 1)
            {
                return;
            }

            Vector3 direction = _tsMainManager.lanes[_laneindex.Value].points[_pointindex.Value + 1].point - _tsMainManager.lanes[_laneindex.Value].points[_pointindex.Value].point;
            int i = 0;
            for (i = 1; i < 5; i++)
            {
                if (direction.magnitude > 6)
                {
                    break;
                }
                if (_tsMainManager.lanes[_laneindex.Value].points.Length == _pointindex + 1 + i)
                {
                    break;
                }
                
                direction = _tsMainManager.lanes[_laneindex.Value].points[_pointindex.Value + i].point - _tsMainManager.lanes[_laneindex.Value].points[_pointindex.Value].point;
            }

            _targetposition = _tsMainManager.lanes[_laneindex.Value].points[_pointindex.Value + i].point;
            _targetrotation = Quaternion.LookRotation(direction.normalized);
            // The next call starts from this point, so successive cars are spaced along the lane.
            _pointindex += i;
        }

        /// <summary>
        /// Every jam vehicle is switched, whether active or not.
        /// </summary>
        private void OnSiren(InputEventData eventData)
        {
            foreach (GameObject go in _jamVehicles)
            {
                go.GetComponent<JALTALORTrafficAI>().SetPoliceEmergency();
            }
        }

        /// <summary>
        /// Frees each jam car's players, stop state and reservations and deactivates it; the list
        /// itself is kept, so CreateTrafficJam clears it before a new jam.
        /// </summary>
        private void ResetJamVehicles()
        {
            foreach (GameObject go in _jamVehicles)
            {
                go.GetComponent<TSTrafficAI>().players.Clear();
                go.GetComponent<TSTrafficAI>().fullStop = false;
                if (ObjectUtil.IsNotNull(go.GetComponent<TSTrafficAI>().NavigateToWaypoints))
                {
                    go.GetComponent<TSTrafficAI>().NavigateToWaypoints.UnreserveAll(true, false);
                }
                go.gameObject.SetActive(false);
            }
        }

        #endregion

        #region TrafficLight Manager

        /// <summary>
        /// Pairs each LogicTrafficLight with the GraphicTrafficLight of the same ID and initialises
        /// it; logic lights without a graphic are left as they are. Then every TSTrafficLight in
        /// the scene is initialised.
        /// </summary>
        public void InitializeLightsManager()
        {
            //find all logic traffic lights
            _trafficLightList = FindObjectsOfType<LogicTrafficLight>();
            //find all GraphicTrafficLights in the scene
            GraphicTrafficLight[] graphicLights = FindObjectsOfType<GraphicTrafficLight>();
            Dictionary<int, GraphicTrafficLight> graphicTrafficLights = new Dictionary<int, GraphicTrafficLight>();

            for (int j = 0; j < graphicLights.Length; j++)
            {
                // Add throws if two graphic lights share an ID, so IDs must be unique.
                graphicTrafficLights.Add(graphicLights[j].ID, graphicLights[j]);
            }

            for (int i = 0; i < _trafficLightList.Length; i++)
            {
                graphicTrafficLights.TryGetValue(_trafficLightList[i]._id, out GraphicTrafficLight graphicTl);

                if (graphicTl != null)
                {
                    _trafficLightList[i].InitializeTrafficLight(graphicTl);
                }
            }

            for (int i = 0; i < FindObjectsOfType<TSTrafficLight>().Length; i++)
            {
                FindObjectsOfType<TSTrafficLight>()[i].Initialize();
            }

            graphicLights = null;
            graphicTrafficLights.Clear();
            graphicTrafficLights = null;
        }
        #endregion

        /// <summary>
        /// Maps each lane's maxSpeed to a localized value through a table keyed by its integer
        /// part; lanes missing from the table, or all lanes when the setting is missing, keep that
        /// integer. A maxSpeed of 50.7 looks up key 50. Relies on _tsMainManager being set, as
        /// InitializeSimulationMode ensures.
        /// </summary>
        private void LocalizeSpeeds()
        {
            TrafficSpeedsSetting trafficSpeedsSetting = _localizationService.GetSetting<TrafficSpeedsSetting>();

            if (ObjectUtil.IsNull(trafficSpeedsSetting))
            {
                for (int i = 0; i < _tsMainManager.lanes.Length; i++)
                {
                    _tsMainManager.lanes[i].localizedMaxSpeed = (int)_tsMainManager.lanes[i].maxSpeed;
                }

                return;
            }

            Dictionary<int, int> speedsMph = new Dictionary<int, int>();
            foreach (TrafficSpeedsSetting.TrafficSpeeds trafficSpeed in trafficSpeedsSetting.speeds)
            {
                // Add throws if the setting lists an id twice.
                speedsMph.Add(trafficSpeed.id, trafficSpeed.speed);
            }

            for (int i = 0; i < _tsMainManager.lanes.Length; i++)
            {
                if (speedsMph.ContainsKey((int)_tsMainManager.lanes[i].maxSpeed))
                {
                    _tsMainManager.lanes[i].localizedMaxSpeed = speedsMph[(int)_tsMainManager.lanes[i].maxSpeed];
                }
                else
                {
                    _tsMainManager.lanes[i].localizedMaxSpeed = (int)_tsMainManager.lanes[i].maxSpeed;
                }
            }
        }

        #region helpers

        /// <summary>
        /// Reads the flag from the database entry of the exercise's SCENARIO value; false when the
        /// exercise has no SCENARIO parameter, and First throws when the value is not in the
        /// database.
        /// </summary>
        private bool HasTrafficLanes()
        {
            string scenery;

            return _contextService.OriginalExerciseParameteres.TryGetValue("SCENARIO", out scenery)
            && _configuration.OriginalSimParametersDB.GetParamByID("SCENARIO").Values.First(x => x.Value.Equals(scenery)).HasTrafficLanes.Equals("1");
        }

        /// <summary>
        /// Same lookup as HasTrafficLanes, reading HasTraffic.
        /// </summary>
        private bool ScenaryHasTraffic()
        {
            string scene;
            return _contextService.OriginalExerciseParameteres.TryGetValue("SCENARIO", out scene)
            && _configuration.OriginalSimParametersDB.GetParamByID("SCENARIO").Values.First(x => x.Value.Equals(scene)).HasTraffic.Equals("1");
        }

        /// <summary>
        /// Same lookup as HasTrafficLanes, reading HasCrossingEntities.
        /// </summary>
        private bool HasCrossingEntities()
        {
            string scene;
            return _contextService.OriginalExerciseParameteres.TryGetValue("SCENARIO", out scene)
                && _configuration.OriginalSimParametersDB.GetParamByID("SCENARIO").Values.First(x => x.Value.Equals(scene)).HasCrossingEntities.Equals("1");
        }
        #endregion

        #region Factory Classes

        /// <summary>
        /// Zenject factories through which SetVehicleComponents creates the collider and player
        /// finder objects.
        /// </summary>
        public class ColliderFactory : Factory<EncapsulateColliderUtility>
        {
        }

        public class PlayerFinderFactory : Factory<JALTALORTrafficPlayerFinder>
        {
        }
        #endregion
    }
}
