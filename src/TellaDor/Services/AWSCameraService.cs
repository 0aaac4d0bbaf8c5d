/*
 * Builds and steers the scene's logic cameras. It creates a driving camera and, for bus vehicles,
 * a passenger camera that renders into an injected texture, attaches each to a pivot, and switches
 * camera behaviours and render modes as views change. InitializeInScene runs setup in a fixed
 * order: read configuration, build the behaviour and setting lookups, register the network
 * handler, collect and broadcast pivots, apply configured overrides, create the cameras, then
 * report readiness. Every behaviour change takes shared behaviour data by type, fills in its
 * target and pivot, and passes it to the camera system. Every pivot change updates CurrentPivot
 * and raises the pivot-changed event. Network messages carry the ids of pivot containers so that
 * each client registers the other clients' pivots.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;
using Zenject;

using TellaDor.Configuration;
using TellaDor.Scenarios;
using TellaDor.Services.AWSCamera;
using TellaDor.Services.Network;
using TellaDor.Services.Network.Messages;
using TellaDor.Services.ProductService;
using TellaDor.Services.EnvironmentService;
using TellaDor.Services.SceneryService;
using TellaDor.Services.VR;

namespace TellaDor.Services {

    /// <summary>
    /// Runs as a component. ResolveDependencies fetches an AWSCameraConfigurator from the same
    /// GameObject, and RequestConfiguration uses it.
    /// </summary>
    public class AWSCameraService : MonoService, IAWSCameraService {

        private const string logTag = "AWSCameraService";

        protected IProductService _productService;
        protected VehicleFactory.IVehicleFactoryService _vehicleFactoryService;
        protected VehicleDynamics.IVehicleService _vehicleService;
        protected IConfiguration _configuration;
        protected IAWSCameraSystem _cameraSystem;
        protected PivotHandler _pivotHandler;
        protected IEnvironmentService _environmentService;
        protected ISceneryService _sceneryService;
        protected IGlobalVRService _globalVrService;
        protected ISpecialScreenService _specialScreenService;
        protected IGlobalCameraService _globalCameraService;

        /// <summary>
        /// Holds the injected settings at first. InitializeSettingsAndBehaviours replaces them with
        /// the vehicle's static camera settings when that list is non-empty.
        /// </summary>
        protected LogicCameraSetting[] _drivingCameraSettings;

        /// <summary>
        /// Holds the injected behaviour data at first. It is replaced from the vehicle's static
        /// info under the same non-empty rule.
        /// </summary>
        protected AbstractCameraBehaviourData[] _cameraBehaviourData;
        private AWSCameraConfigurator _cameraConfigurator;


        protected LogicCamera mainCamera;

        /// <summary>
        /// Each entry is one shared data instance. Every ChangeBehaviour overwrites that instance's
        /// Target and Pivot, so the last caller's values stay on it for every camera that uses that
        /// behaviour type.
        /// </summary>
        protected Dictionary<CAMERA_BEHAVIOUR, AbstractCameraBehaviourData> behaviourByType;
        /// <summary>
        /// Built from _drivingCameraSettings. InitializeInScene then overwrites the MAIN, EXTERNAL,
        /// VR and OTHER entries with any non-null configurable settings.
        /// </summary>
        protected Dictionary<LOGIC_CAMERAS, LogicCameraSetting> settingsByType;
        protected CameraScenerySetting CameraSceneryScenerySetting;
        protected LogicCamerasConfigurableSetting LogicCamerasConfigurableSetting;

        protected LogicCamera passengerCamera;

        /// <summary>
        /// The passenger view state last actually applied. EnableLogicCamera compares against it so
        /// that repeated requests do no work.
        /// </summary>
        private bool currentPassengerCamStatus;
        /// <summary>
        /// The passenger view state last requested through EnablePassengerCamera. SetDrivingCamera
        /// reapplies it after an external view has switched the passenger view off.
        /// </summary>
        private bool passengerCamStatus;
        /// <summary>
        /// Every Camera component under the passenger logic camera. All of them render into
        /// passengerCamTexture and are switched on and off together.
        /// </summary>
        private Camera[] passengerCameras;
        private RenderTexture passengerCamTexture;

        /// <summary>
        /// Subscriptions are forwarded to the private _OnCameraPivotChanged. NotifyPivotChanged
        /// raises it after each pivot change on any camera.
        /// </summary>
        public virtual event CameraPivotChanged OnCameraPivotChanged {
            add {
                _OnCameraPivotChanged += value;
            }
            remove {
                _OnCameraPivotChanged -= value;
            }
        }

        private GameObject _currentPivot;


        /// <summary>
        /// Set by every ChangePivot call, whichever camera moved. SetStaticTransform clears it to
        /// null. ChangeToCameraAndPivot compares against it to detect that the same pivot was
        /// selected again.
        /// </summary>
        public GameObject CurrentPivot {
            get {
                return _currentPivot;
            }
            protected set {
                _currentPivot = value;
            }
        }

        /// <summary>
        /// Stays null until CreateDrivingCamera has run.
        /// </summary>
        public Transform MainCamera {
            get {
                return mainCamera != null ? mainCamera.transform : null;
            }
        }

        public ILogicCamera MainLogicCamera {
            get {
                return mainCamera;
            }
        }

        public virtual event LogicCameraCreated OnCameraCreated;

        public override event ServiceReady OnServiceReady;
        public override event ServiceInitializationFailed OnServiceFailed;
        public event CeilingChanged OnCeilingChanged;
        private CAMERA_BEHAVIOUR _defaultDrivingCameraBehaviour;

        private event CameraPivotChanged _OnCameraPivotChanged;
        private GameObject externalCameras;
        private INetworkMessageService _networkMessageService;
        /// <summary>
        /// Pivot containers received from other clients, keyed by network id. Guards against
        /// registering the same container twice and against answering it more than once.
        /// NetFinalize sets it to null.
        /// </summary>
        private Dictionary<NetworkInstanceId, GameObject> receivedCameras;
        /// <summary>
        /// Handle returned when the client handler is registered. NetFinalize needs it to
        /// unregister.
        /// </summary>
        private NetworkMessageID receiveCamerasMessageID;

        /// <summary>
        /// Becomes true once a received container adds at least one pivot. Nothing in this class
        /// resets it.
        /// </summary>
        protected bool externalCamerasRegistered = false;

        /// <summary>
        /// Zenject calls this before InitializeInScene. The render texture is bound under the id
        /// "passengerCamera" and becomes the target of every passenger Camera.
        /// </summary>
        [Inject]
        public virtual void ResolveDependencies(
            IProductService productService,
            [InjectOptional] VehicleFactory.IVehicleFactoryService vehicleFactoryService,
            [InjectOptional] VehicleDynamics.IVehicleService vehicleService,
            IConfiguration configuration,
            IAWSCameraSystem cameraSystem,
            PivotHandler pivotHandler,
            IEnvironmentService environmentService,
            LogicCameraSetting[] drivingCameraSettings,
            AbstractCameraBehaviourData[] cameraBehaviourData,
            INetworkMessageService networkMessageService,
            ISceneryService sceneryService,
            IGlobalVRService globalVrService,
            [Inject(Id = "passengerCamera")] RenderTexture passengerCamera,
            [Inject] ISpecialScreenService specialScreenService,
            IGlobalCameraService globalCameraService
        ) {
            _productService = productService;
            _vehicleFactoryService = vehicleFactoryService;
            _vehicleService = vehicleService;
            _configuration = configuration;
            _cameraSystem = cameraSystem;
            _pivotHandler = pivotHandler;
            _environmentService = environmentService;
            _cameraConfigurator = GetComponent<AWSCameraConfigurator>();
            _networkMessageService = networkMessageService;
            _sceneryService = sceneryService;
            _globalVrService = globalVrService;

            _drivingCameraSettings = drivingCameraSettings;
            _cameraBehaviourData = cameraBehaviourData;

            passengerCamTexture = passengerCamera;

            _specialScreenService = specialScreenService;
            _globalCameraService = globalCameraService;
        }

        /// <summary>
        /// Builds the two lookup tables. A static-info list replaces its injected array only when
        /// it has entries. For example, 0 static settings and 3 static behaviours keep the injected
        /// settings but use the 3 static behaviours.
        /// </summary>
        protected virtual void InitializeSettingsAndBehaviours() {
            // Load camera settings from Static Vehicle Info
            if (ObjectUtil.IsNotNull(_vehicleService.StaticInfo.CameraSettings)) {
                if (_vehicleService.StaticInfo.CameraSettings.CameraSettings.Count > 0) {
                    _drivingCameraSettings = _vehicleService.StaticInfo.CameraSettings.CameraSettings.ToArray();
                }

                if (_vehicleService.StaticInfo.CameraSettings.BehaviourData.Count > 0) {
                    _cameraBehaviourData = _vehicleService.StaticInfo.CameraSettings.BehaviourData.ToArray();
                }
            }

            #region DO NOT REMOVE
            behaviourByType = new Dictionary<CAMERA_BEHAVIOUR, AbstractCameraBehaviourData>(_cameraBehaviourData.Length);

            // Load camera settings from Static Vehicle Info
            if (_vehicleService != null && _vehicleService.StaticInfo != null && ObjectUtil.IsNotNull(_vehicleService.StaticInfo.CameraSettings)) {
                if (_vehicleService.StaticInfo.CameraSettings.CameraSettings.Count > 0) {
                    _drivingCameraSettings = _vehicleService.StaticInfo.CameraSettings.CameraSettings.ToArray();
                }

                if (_vehicleService.StaticInfo.CameraSettings.BehaviourData.Count > 0) {
                    _cameraBehaviourData = _vehicleService.StaticInfo.CameraSettings.BehaviourData.ToArray();
                }
            }

            behaviourByType = new Dictionary<CAMERA_BEHAVIOUR, AbstractCameraBehaviourData>(_cameraBehaviourData.Length);

            // Assignment through the indexer lets a later entry with the same Behaviour replace an
            // earlier one instead of throwing on a duplicate key.
            for (int i = 0; i < _cameraBehaviourData.Length; i++) {
                var data = _cameraBehaviourData[i];
                behaviourByType[data.Behaviour] = data;
            }

            // The capacity is only a hint. The table ends up with one entry per distinct
            // CameraType, and the last duplicate wins.
            settingsByType = new Dictionary<LOGIC_CAMERAS, LogicCameraSetting>(_drivingCameraSettings.Length);

            for (int i = 0; i < _drivingCameraSettings.Length; i++) {
                var data = _drivingCameraSettings[i];
                settingsByType[data.CameraType] = data;
            }
            #endregion
        }

        /// <summary>
        /// Forwards ceiling changes from the main camera's perception controller.
        /// CreateDrivingCamera subscribes it.
        /// </summary>
        private void PerceptionController_OnCeilingChanged(bool value) {
            OnCeilingChanged?.Invoke(value);
        }

        public virtual void EnableCameras(bool enable) {
        }

        /// <summary>
        /// Stores the request before applying it, so SetDrivingCamera can restore the passenger
        /// view later.
        /// </summary>
        public void EnablePassengerCamera(bool enable) {
            passengerCamStatus = enable;
            EnableLogicCamera(passengerCameras, enable);
        }
        public virtual void EnableCamerasWithLayer(bool enable, string layer) {
            mainCamera.EnableInstancedCamerasWithLayer(enable, layer);
        }

        /// <summary>
        /// The order of steps matters. If a second instance is detected, failure code 1 is reported
        /// and nothing is built.
        /// </summary>
        public virtual void InitializeInScene(IExerciseConfiguration exerciseConfiguration) {
            if (CheckInstance()) {
                OnServiceFailed?.Invoke(this, (int)ScenarioAppID.CAMERA_SERVICE, 1, string.Format("Service {0} has been instanced twice", ServiceName));
                return;
            }

            // Both settings must be read before the overrides below, and settingsByType must
            // already exist, which InitializeSettingsAndBehaviours provides.
            CameraSceneryScenerySetting = _configuration.GetSetting<CameraScenerySetting>();
            LogicCamerasConfigurableSetting = _configuration.GetSetting<LogicCamerasConfigurableSetting>();

            InitializeSettingsAndBehaviours();

            // The network handler and receivedCameras must exist before CreateExternalCameras
            // sends pivot ids, because replies arrive in ReceiveCameraPivots.
            NetInitialize();

            // A failure inside is reported through OnServiceFailed and logged, and initialization
            // still goes on.
            CreateExternalCameras();

            // Overriding Camera setting with custom setting if setted in the LogicCamerasConfigurableSetting file.
            // This settings are setted internally and there is no handler for modify
            if (LogicCamerasConfigurableSetting.SimulationCameraSetting != null) {
                Debug.Log($"{logTag} Overriding Simulation Camera Setting [{LogicCamerasConfigurableSetting.SimulationCameraSetting}]");
                settingsByType[LOGIC_CAMERAS.MAIN] = LogicCamerasConfigurableSetting.SimulationCameraSetting;
            }

            if (LogicCamerasConfigurableSetting.SimulationExternalCameraSetting != null) {
                Debug.Log($"{logTag} Overriding Simulation External Camera Setting [{LogicCamerasConfigurableSetting.SimulationExternalCameraSetting}]");
                settingsByType[LOGIC_CAMERAS.EXTERNAL] = LogicCamerasConfigurableSetting.SimulationExternalCameraSetting;
            }

            if (LogicCamerasConfigurableSetting.VRCameraSetting != null) {
                Debug.Log($"{logTag} Overriding Simulation VRCamera Setting [{LogicCamerasConfigurableSetting.VRCameraSetting}]");
                settingsByType[LOGIC_CAMERAS.VR] = LogicCamerasConfigurableSetting.VRCameraSetting;
            }

            if (LogicCamerasConfigurableSetting.PassengerCameraSetting != null) {
                Debug.Log($"{logTag} Overriding Simulation Passenger Camera Setting [{LogicCamerasConfigurableSetting.PassengerCameraSetting}]");
                // The passenger setting is stored under the OTHER key, which CreatePassengerCamera
                // then reads.
                settingsByType[LOGIC_CAMERAS.OTHER] = LogicCamerasConfigurableSetting.PassengerCameraSetting;
            }

            // Only bus vehicles get a passenger camera. It uses default CamParams rather than the
            // exercise parameters, and it is created before the driving camera.
            if (_vehicleService.StaticInfo.IsBus()) {
                this.CreatePassengerCamera(settingsByType[LOGIC_CAMERAS.OTHER], new CamParams());
            }

            CamParams camParams = new CamParams(exerciseConfiguration);
            // In VR the VR setting is used, otherwise MAIN, and the exercise parameters are
            // applied.
            CreateDrivingCamera(settingsByType[(_globalVrService.IsVR() ? LOGIC_CAMERAS.VR : LOGIC_CAMERAS.MAIN)], camParams);

            // Restores the driving view whenever a vehicle spawn completes. FinalizeInScene
            // removes this subscription.
            _vehicleService.OnCompletedSpawn += HandleOnCompletedSpawn;

            // OnServiceReady fires before OnCameraCreated, so ready handlers run before
            // camera-created handlers.
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);

            OnCameraCreated?.Invoke();
        }

        private void HandleOnCompletedSpawn() {
            SetDrivingCamera();
        }

        /// <summary>
        /// Creates the main camera and attaches it to the next driving pivot. The chosen behaviour
        /// is kept in _defaultDrivingCameraBehaviour so SetDrivingCamera can reuse it.
        /// </summary>
        public void CreateDrivingCamera(LogicCameraSetting setting, CamParams camParams) {
            Debug.Log(string.Format("{0} Creating Driving Camera with setting {1}", logTag, setting));
            mainCamera = (LogicCamera)_cameraSystem.CreateCamera(setting, camParams);

            Pivot pivot = NextPivot(PIVOT_TYPE.DRIVING);
            OverrideBehaviour behaviourOverride = pivot.gameObject.GetComponent<OverrideBehaviour>();

            bool isVR = _globalVrService.IsVR();
            // Defaults to PARENT, or PARENT_VR in VR, when the pivot has no OverrideBehaviour
            // component.
            _defaultDrivingCameraBehaviour = (isVR ? CAMERA_BEHAVIOUR.PARENT_VR : CAMERA_BEHAVIOUR.PARENT);

            if (behaviourOverride != null) {
                _defaultDrivingCameraBehaviour = (isVR ? behaviourOverride.GetOverrideBehaviourType(PIVOT_TYPE.DRIVING).OverrideCameraBehaviourVR : behaviourOverride.GetOverrideBehaviourType(PIVOT_TYPE.DRIVING).OverrideCameraBehaviour);

                // An override of PARENT becomes SIM_DRIVER. For example, a non-VR override of
                // PARENT ends as SIM_DRIVER, while a VR override of PARENT_VR is kept unchanged.
                if (_defaultDrivingCameraBehaviour == CAMERA_BEHAVIOUR.PARENT) {
                    _defaultDrivingCameraBehaviour = CAMERA_BEHAVIOUR.SIM_DRIVER;
                }
            }

            // The vehicle model is the target. ChangeBehaviour throws when the chosen behaviour
            // type has no data in behaviourByType.
            ChangeBehaviour(_defaultDrivingCameraBehaviour, _vehicleService.MainVehicle.Model3D, pivot);
            ChangePivot(pivot, PIVOT_TYPE.DRIVING);
            mainCamera.PerceptionController.OnCeilingChanged += PerceptionController_OnCeilingChanged;
        }

        /// <summary>
        /// Uses PARENT with the pivot's own GameObject as the target. Its ChangePivot also sets
        /// CurrentPivot, which the driving camera created afterwards overwrites.
        /// </summary>
        public void CreatePassengerCamera(LogicCameraSetting setting, CamParams camParams) {
            Debug.Log(string.Format("{0} Creating Passenger Camera with setting {1}", logTag, setting));
            this.passengerCamera = (LogicCamera)this._cameraSystem.CreateCamera(setting, camParams);
            CAMERA_BEHAVIOUR behaviourType = CAMERA_BEHAVIOUR.PARENT;

            Pivot pivot = NextPivot(PIVOT_TYPE.PASSENGER);

            ChangeBehaviour(this.passengerCamera, behaviourType, pivot.gameObject, pivot);
            ChangePivot(this.passengerCamera, pivot, PIVOT_TYPE.PASSENGER);

            // The child cameras are collected after the behaviour and pivot are applied, then
            // routed to the texture and left disabled until the passenger view is requested.
            this.passengerCameras = this.passengerCamera.GetComponentsInChildren<Camera>();
            this.InitPassengerCamera();
        }

        private void InitPassengerCamera() {
            for (int i = 0; i < this.passengerCameras.Length; i++) {
                this.passengerCameras[i].targetTexture = this.passengerCamTexture;
                this.passengerCameras[i].enabled = false;
            }
        }

        /// <summary>
        /// Asks the pivot handler for the first local pivot of the type. SetDrivingCamera uses this
        /// rather than NextPivot.
        /// </summary>
        public Pivot FirstPivot(PIVOT_TYPE pType) {
            return _pivotHandler.FirstPivot(PIVOT_SOURCE.LOCAL, pType);
        }

        /// <summary>
        /// Asks the handler for the next local pivot for the camera and returns the first element
        /// of its list. When that element is null it logs an error and returns null.
        /// </summary>
        public Pivot NextPivot(PIVOT_TYPE pType) {
            List<Pivot> pivots;
            _pivotHandler.NextPivot(PIVOT_SOURCE.LOCAL, pType, APPLY_ON_CAMERA.PI_CAMERA, out pivots);

            if (pivots[0] != null) {
                Debug.Log(string.Format("{0} Next Pivot [{1}]", logTag, pType));
            } else {
                Debug.LogError(string.Format("{0} There isn't pivot with type [{1}]", logTag, pType));
            }

            return pivots[0];
        }

        protected void ChangePivot(Pivot pivot, PIVOT_TYPE pType) {
            ChangePivot(mainCamera, pivot, pType);
        }

        /// <summary>
        /// CurrentPivot is updated before the camera system moves the camera, and subscribers are
        /// notified after it.
        /// </summary>
        protected void ChangePivot(ILogicCamera camera, Pivot pivot, PIVOT_TYPE pType) {
            CurrentPivot = pivot.gameObject;

            _cameraSystem.ChangePivot(camera, pivot, pType);
            NotifyPivotChanged(camera, pivot, pType);
        }

        protected void NotifyPivotChanged(ILogicCamera logicCamera, Pivot pivot, PIVOT_TYPE pType) {
            if (_OnCameraPivotChanged != null) {
                _OnCameraPivotChanged(logicCamera, pivot, pType);
            }
        }

        /// <summary>
        /// Looks up the shared data for the type, sets its target and pivot, and applies it to the
        /// main camera. An unregistered type throws with code 6.
        /// </summary>
        public void ChangeBehaviour(CAMERA_BEHAVIOUR behaviour, GameObject target, Pivot pivot) {
            AbstractCameraBehaviourData behaviourData;

            if (behaviourByType.TryGetValue(behaviour, out behaviourData)) {
                behaviourData.Target = target;
                behaviourData.Pivot = pivot;
                _cameraSystem.ChangeBehaviour(mainCamera, behaviourData);
            } else {
                throw new Exceptions.JALTALORException((int)ScenarioAppID.CAMERA_BEHAVIOUR, 6, "Behaviour of type [" + behaviour.ToString() + "] not found");
            }
        }

        /// <summary>
        /// Same lookup and error as the main-camera overload, but applied to the given camera.
        /// </summary>
        public void ChangeBehaviour(LogicCamera cam, CAMERA_BEHAVIOUR behaviour, GameObject target, Pivot pivot) {
            AbstractCameraBehaviourData behaviourData;

            if (behaviourByType.TryGetValue(behaviour, out behaviourData)) {
                behaviourData.Target = target;
                behaviourData.Pivot = pivot;
                _cameraSystem.ChangeBehaviour(cam, behaviourData);
            } else {
                throw new Exceptions.JALTALORException((int)ScenarioAppID.CAMERA_BEHAVIOUR, 6, string.Format("Behaviour of type [{0}] not found", behaviour));
            }
        }

        /// <summary>
        /// Also sets PivotType on the shared data. SetStaticTransform uses this overload.
        /// </summary>
        public void ChangeBehaviour(LogicCamera cam, CAMERA_BEHAVIOUR behaviour, GameObject target, Pivot pivot, PIVOT_TYPE pivotType) {
            AbstractCameraBehaviourData behaviourData;

            if (behaviourByType.TryGetValue(behaviour, out behaviourData)) {
                behaviourData.Target = target;
                behaviourData.Pivot = pivot;
                behaviourData.PivotType = pivotType;
                _cameraSystem.ChangeBehaviour(cam, behaviourData);
            } else {
                throw new Exceptions.JALTALORException((int)ScenarioAppID.CAMERA_BEHAVIOUR, 6, string.Format("Behaviour of type [{0}] not found", behaviour));
            }
        }

        /// <summary>
        /// Applies data supplied by the caller directly to the main camera, without a lookup and
        /// without the error for unknown types.
        /// </summary>
        public void ChangeBehaviour(ICameraBehaviourData behaviourData, GameObject target, Pivot pivot) {
            Debug.Log(string.Format("{0} Change to custom behaviour data. Behaviour [{1}]", logTag, behaviourData));
            behaviourData.Target = target;
            behaviourData.Pivot = pivot;

            _cameraSystem.ChangeBehaviour(mainCamera, behaviourData);
        }

        /// <summary>
        /// Registers the pivots under the vehicle model and the instantiated external pivot set,
        /// then sends both containers' network ids. Any exception reports failure code 2 and logs
        /// an error.
        /// </summary>
        protected virtual void CreateExternalCameras() {
            try {
                // Collected before the external pivot set is instantiated and attached to the
                // vehicle.
                Pivot[] localPivots = _vehicleService.MainVehicle.Model3D.GetComponentsInChildren<Pivot>();

                externalCameras = _vehicleFactoryService.UserVehicleFactory.IntantiateExternalCameraPivots();
                _vehicleService.MainVehicle.AddChild(externalCameras.transform);

                // Added with false as the second argument, whereas RegisterCameras passes
                // !hasAuthority for received containers.
                AddPivots(externalCameras);
                AddPivots(localPivots);
                SendCameras(externalCameras);
                SendCameras(_vehicleService.MainVehicle.Model3D);
            } catch (Exception) {
                if (ObjectUtil.IsNotNull(OnServiceFailed)) {
                    OnServiceFailed(this, (int)ScenarioAppID.CAMERA_SERVICE, 2, "Create ExternalCameras failed");
                }
                Debug.LogError(logTag + " Create ExternalCameras failed");
            }
        }

        protected virtual void AddPivots(GameObject extCameras) {
            Pivot[] cameraPivots = extCameras.GetComponentsInChildren<Pivot>();

            AddPivots(cameraPivots);
        }

        /// <summary>
        /// Each pivot goes to the handler individually, in array order.
        /// </summary>
        private void AddPivots(Pivot[] pivots) {
            for (int i = 0; i < pivots.Length; i++) {
                _pivotHandler.AddPivot(pivots[i], false);
            }
        }

        /// <summary>
        /// Puts the main camera back on the first driving pivot with the stored default behaviour
        /// and a driving render mode.
        /// </summary>
        public void SetDrivingCamera() {
            // With mouse clicks could be in any other pivot so we need to restore it when some device that changes behaviour is released
            Pivot pivot = FirstPivot(PIVOT_TYPE.DRIVING);
            ChangeBehaviour(mainCamera, this._defaultDrivingCameraBehaviour, _vehicleService.MainVehicle.Model3D, pivot);
            ChangePivot(pivot, PIVOT_TYPE.DRIVING);
            _cameraSystem.ChangeRenderMode(mainCamera, settingsByType[LOGIC_CAMERAS.MAIN]);

            // Reapplies the last requested passenger state, because SetPivotAndBehaviour switches
            // the passenger view off for other views.
            EnableLogicCamera(passengerCameras, passengerCamStatus);

            _cameraSystem.ChangeRenderMode(mainCamera, (_globalVrService.IsVR() ? settingsByType[LOGIC_CAMERAS.VR] : settingsByType[LOGIC_CAMERAS.MAIN]));
        }

        /// <summary>
        /// Moves to the next pivot of the type in the handler's sequence.
        /// </summary>
        public void SetCamera(PIVOT_TYPE pivotType) {
            Pivot pivot = NextPivot(pivotType);
            SetPivotAndBehaviour(pivot, pivotType);
        }

        /// <summary>
        /// Selects a pivot by its position instead of cycling.
        /// </summary>
        public void SetCamera(PIVOT_TYPE pivotType, int position) {
            ChangeToCameraAndPivot(position, pivotType);
        }

        public void RequestConfiguration() {
            _cameraConfigurator.Activate();
        }

        #region IDisposable Support
        /// <summary>
        /// Only unregisters the network handler. Exceptions are logged and not rethrown.
        /// </summary>
        public virtual void Dispose() {
            try {
                this.NetFinalize();
                Debug.Log(logTag + " Camera Service Disposed");
            } catch (Exception ex) {
                Debug.LogError(logTag + " Failed disposing camera service. Exception[" + ex.Message + "]");
            }
        }

        public virtual void OnExerciseEndInScene() {
            IsServiceReady = false;
        }

        /// <summary>
        /// Clears and drops both lookups, destroys the camera objects, unregisters the network
        /// handler, and removes the spawn subscription.
        /// </summary>
        public virtual void FinalizeInScene() {
            behaviourByType?.Clear();
            settingsByType?.Clear();

            behaviourByType = null;
            settingsByType = null;

            if (mainCamera != null) {
                UnityEngine.Object.Destroy(mainCamera.gameObject);
            }
            if (passengerCamera != null) {
                UnityEngine.Object.Destroy(passengerCamera.gameObject);
            }
            this.NetFinalize();

            _vehicleService.OnCompletedSpawn -= HandleOnCompletedSpawn;
        }


        #endregion

        /// <summary>
        /// Each of these effect calls is passed straight to the main logic camera.
        /// </summary>
        public void OnBreathalyerLevel(BreathalyzerLevel level) {
            this.MainLogicCamera.ApplyBreathalyerLevel(level);
        }

        public void OnTirednessLevel(TirednessLevel level) {
            this.MainLogicCamera.ApplyTirednessLevel(level);
        }

        public void OnNextTirednessLevel(bool nextLevel) {
            this.MainLogicCamera.ApplyNextTirednessLevel(nextLevel);
        }

        public void OnNextBreathalyerLevel(bool nextLevel) {
            this.MainLogicCamera.ApplyNextBreathalyerLevel(nextLevel);
        }


        /// <summary>
        /// Selecting the current pivot again freezes the camera instead of re-attaching it. For
        /// example, picking position 2 three times attaches, then blocks, then attaches again,
        /// because blocking clears CurrentPivot.
        /// </summary>
        public void ChangeToCameraAndPivot(int posCamera, PIVOT_TYPE pivotType) {
            Pivot pivot = this._pivotHandler.GetPivotInPosition(posCamera, PIVOT_SOURCE.LOCAL, pivotType);

            // Unity's boolean conversion treats a destroyed pivot the same as null.
            if (!pivot) {
                Debug.LogWarning(string.Format("The are no pivot with this settings position {0} and pivot type {1}", posCamera, pivotType));
                return;
            }

            if (this.CurrentPivot == pivot.gameObject) {
                SetStaticTransform();
            } else {
                SetPivotAndBehaviour(pivot, pivotType);
            }
        }

        /// <summary>
        /// BLOCK_TRANSFORM targets this service's GameObject with no pivot and the EXTERNAL pivot
        /// type. Clearing CurrentPivot lets the next selection re-attach.
        /// </summary>
        private void SetStaticTransform() {

            ChangeBehaviour(mainCamera, CAMERA_BEHAVIOUR.BLOCK_TRANSFORM, base.gameObject, null, PIVOT_TYPE.EXTERNAL);
            CurrentPivot = null;
        }

        /// <summary>
        /// Does nothing when the state already matches. Showing the view also places the special
        /// screen, and hiding it removes that screen.
        /// </summary>
        private void EnableLogicCamera(Camera[] cams, bool enable) {
            if (currentPassengerCamStatus == enable) {
                return;
            }

            for (int i = 0; i < cams.Length; i++) {
                cams[i].enabled = enable;
            }

            currentPassengerCamStatus = enable;

            if (enable == true) {
                // With integer division on a 1920x1080 single display and one logic screen, posx
                // is 640 and posy is 360. The call then receives 1600, 180, 640 and 360. With
                // multiple displays, posx is the full width divided by 3.
                int posx = _globalCameraService.IsMultiDisplay ? Screen.width / (3) : Screen.width / _globalCameraService.NumLogicScreens() / 3;
                int posy = Screen.height / 3;
                _specialScreenService.ShowScreen(SpecialScreenID.PassengerCam, (posx * 2 + posx / 2), posy / 2, posx, posy);
            } else {
                _specialScreenService.HideScreen(SpecialScreenID.PassengerCam);
            }
        }

        /// <summary>
        /// Attaches the main camera to a non-driving pivot. It then switches to the EXTERNAL render
        /// mode and hides the passenger view.
        /// </summary>
        private void SetPivotAndBehaviour(Pivot p, PIVOT_TYPE pivotType) {
            // Case external camera and logic camera different
            CAMERA_BEHAVIOUR behaviour = CAMERA_BEHAVIOUR.PARENT;

            // If the pivot has a behaviour in accord with the camera pivot type (default: external) set it
            OverrideBehaviour behaviourOverride = p.GetComponent<OverrideBehaviour>();
            // Only the non-VR override value is read here, for the given pivot type.
            if (behaviourOverride != null) {
                behaviour = behaviourOverride.GetOverrideBehaviourType(pivotType).OverrideCameraBehaviour;

                AbstractCameraBehaviourData behaviourData;
                // If the override type has no data in behaviourByType, the behaviour is left
                // unchanged and no error is raised.
                if (behaviourByType.TryGetValue(behaviour, out behaviourData)) {
                    behaviourData.Pivot = p;
                    ChangeBehaviour(behaviourData, p.gameObject, p);
                }
            } else {
                // Without an override the pivot's own GameObject is the target, using PARENT.
                ChangeBehaviour(mainCamera, behaviour, p.gameObject, p);
            }

            ChangePivot(p, pivotType);

            _cameraSystem.ChangeRenderMode(mainCamera, settingsByType[LOGIC_CAMERAS.EXTERNAL]);
            // The passenger cameras exist only when a passenger camera was created.
            if (this.passengerCamera != null) {
                EnableLogicCamera(passengerCameras, false);
            }
        }

        /// <summary>
        /// Registers this client to receive pivot-container ids. The same message type is also
        /// registered with RegisterServerBroadcastOthers.
        /// </summary>
        protected void NetInitialize() {
            receivedCameras = new Dictionary<NetworkInstanceId, GameObject>();
            receiveCamerasMessageID = _networkMessageService.RegisterClientMessageHandler<NetIdentityNetMessage>(
                NetMessageType.VEHICLE_CAMERA_PIVOTS, ReceiveCameraPivots);
            _networkMessageService.RegisterServerBroadcastOthers<NetIdentityNetMessage>(NetMessageType.VEHICLE_CAMERA_PIVOTS);
        }

        /// <summary>
        /// Called from both Dispose and FinalizeInScene. It tolerates a dictionary that has already
        /// been cleared.
        /// </summary>
        protected void NetFinalize() {
            if (ObjectUtil.IsNotNull(receivedCameras)) {
                receivedCameras.Clear();
            }
            receivedCameras = null;

            _networkMessageService.UnRegisterClientMessageHandler(receiveCamerasMessageID);
        }

        /// <summary>
        /// Sends the network id of the container's NetworkIdentity, not the pivots themselves.
        /// Receivers look the object up locally.
        /// </summary>
        protected void SendCameras(GameObject localPivots) {
            var netId = localPivots.GetComponent<NetworkIdentity>().netId;
            Debug.Log(logTag + string.Format(" SendCameras [{0}] with id [{1}]", localPivots.name, netId.Value));
            _networkMessageService.ClientSendMessageToServer(NetMessageType.VEHICLE_CAMERA_PIVOTS,
                new NetIdentityNetMessage(netId));
        }

        /// <summary>
        /// Resolves the id to a local object through ClientScene. It registers the object once,
        /// then replies with this client's own ids.
        /// </summary>
        protected void ReceiveCameraPivots(BaseNetMessage netMsg) {
            NetIdentityNetMessage msg = netMsg as NetIdentityNetMessage;
            GameObject vehiclePivots = ClientScene.FindLocalObject(msg.instanceId);
            Debug.Log(logTag + string.Format("ClientScene.FindLocalObject {0}", msg.instanceId));


            // Ignoring ids already seen ends the exchange. Client A sends a1 and a2. B registers
            // each and answers with b1 and b2 twice. A registers b1 and b2 and answers once more.
            // B has already seen a1 and a2, so it stops.
            if (ObjectUtil.IsNull(vehiclePivots) || receivedCameras.ContainsKey(msg.instanceId)) {
                return;
            }

            Debug.Log(logTag + string.Format("Saving camera pivots {0}", vehiclePivots));

            receivedCameras[msg.instanceId] = vehiclePivots;

            RegisterCameras(vehiclePivots);

            // The sender may not have this client's containers yet, so both are sent again.
            SendCameras(externalCameras); // Needs to know camera
            SendCameras(_vehicleService.MainVehicle.Model3D); // Needs to know driver
        }

        /// <summary>
        /// Containers without a NetworkIdentity are ignored.
        /// </summary>
        protected void RegisterCameras(GameObject go) {
            NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
            if (identity != null) {
                Pivot[] pivots = go.GetComponentsInChildren<Pivot>();

                for (int i = 0; i < pivots.Length; i++) {
                    // The flag passed is the inverse of the container's authority, so pivots this
                    // client does not own are added with true.
                    _pivotHandler.AddPivot(pivots[i], !identity.hasAuthority);
                }

                if (pivots.Length > 0) {
                    externalCamerasRegistered = true;
                }
            }
        }
    }
}
