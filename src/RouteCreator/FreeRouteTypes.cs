/*
 * Holds the free-route types: the saved route data with its per-node Settings, the scene nodes
 * that carry driving settings, the moving entity, the drawn line, the chase arrow and the runtime
 * manager. On scene start, FreeRouteRuntimeManager takes the exercise's routes; it injects each
 * one, rebuilds its nodes from the saved settings, spawns its entity and followers, and plays it.
 * Each Tick then advances the playing routes, or updates the followers of stopped ones. For
 * saving, a route with live nodes builds its node list from them; otherwise it returns the list
 * last deserialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using TrainingManager;
using UnityEngine;
using UnityEngine.Networking;
using VehicleFactory;
using Zenject;

namespace RouteCreator
{
    public enum AssetType { pedrestrian, ball, animal, vehicle, logsimVehicle, other }
    public enum RandomVehicleList { trucks, trucksAndCars, cars, THIRTY }
    public enum LightsOption { None, Left, Right, Hazard }

    // A free-route node: a clickable point with the driving settings the entity takes on from it.
    public partial class FreeRouteNode : INodeType
    {
        /// <summary>
        /// Backs IsPartOfLineRenderPath and starts true, matching the Settings default.
        /// </summary>
        bool isPart = true;
        public Vector3 NodePos { get; set; }
        public int Id { get; set; }
        public int RouteId { get; private set; }
        public bool IsPasiveNode { get; set; }
        public bool Lights, BacwardsLights, Backwards, ForceVehicleSpeed;
        public int BlinkerLights;
        public float forcedSpeed, MaxSpeed = 50f, AccelerationInms2 = 2f, BrakeIntensity;
        public bool Clickable { get; private set; } = true;
        public Transform Transform => transform;
        public event Action OnNodeToRendererPathEvent;
        /// <summary>
        /// Zenject calls this with the factory's three arguments. For example, node 3 of route 1 is
        /// placed at pos and named tmFreeRouteNode_3_fromRoute_1.
        /// </summary>
        [Inject] void Construct(Vector3 pos, int nodeId, int routeId) { NodePos = transform.position = pos; Id = nodeId; RouteId = routeId; name = "tmFreeRouteNode_" + nodeId + "_fromRoute_" + routeId; }
        public bool IsPartOfLineRenderPath
        {
            get => isPart;
            // Raises the event only on a real change, so setting the same value twice raises it
            // once.
            set { if (isPart == value) return; isPart = value; OnNodeToRendererPathEvent?.Invoke(); }
        }
        /// <summary>
        /// Explicit interface member: INodeType users see only the id, line flag and position, in
        /// the circuit-line Settings shape. Each read builds a new object.
        /// </summary>
        RouteCreator.Settings INodeType.Settings => new RouteCreator.Settings { Id = Id, IsPartOfLineRenderPath = isPart, NodePos = NodePos };
        /// <summary>
        /// Each get builds a fresh snapshot, so editing the returned object changes nothing until
        /// it is assigned back.
        /// </summary>
        public Settings GetSettings
        {
            get => new Settings { Id = Id, IsPartOfLineRenderPath = isPart, NodePos = NodePos, BelongingRouteId = RouteId, Lights = Lights, BacwardsLights = BacwardsLights,
                BlinkerLights = BlinkerLights, Backwards = Backwards, ForceVehicleSpeed = ForceVehicleSpeed, forcedSpeed = forcedSpeed, MaxSpeed = MaxSpeed,
                AccelerationInms2 = AccelerationInms2, BrakeIntensity = BrakeIntensity, IsPasiveNode = IsPasiveNode };
            // Writes isPart directly rather than through the property, so applying settings never
            // raises OnNodeToRendererPathEvent.
            set
            {
                Id = value.Id; isPart = value.IsPartOfLineRenderPath; NodePos = value.NodePos; RouteId = value.BelongingRouteId; Lights = value.Lights;
                BacwardsLights = value.BacwardsLights; BlinkerLights = value.BlinkerLights; Backwards = value.Backwards; ForceVehicleSpeed = value.ForceVehicleSpeed;
                forcedSpeed = value.forcedSpeed; MaxSpeed = value.MaxSpeed; AccelerationInms2 = value.AccelerationInms2; BrakeIntensity = value.BrakeIntensity; IsPasiveNode = value.IsPasiveNode;
            }
        }
        /// <summary>
        /// The first node of a route is the one with id 0.
        /// </summary>
        public bool IsTheFirst() => Id == 0;
        // Takes the other node's driving settings, keeping its own place.
        public void Clone(FreeRouteNode from, Vector3 keepPos)
        {
            var s = from.GetSettings;
            // Restores this node's identity on the snapshot. Otherwise the setter would copy the
            // other node's id, route, line flag and place.
            s.Id = Id; s.NodePos = keepPos; s.BelongingRouteId = RouteId; s.IsPartOfLineRenderPath = isPart;
            GetSettings = s;
        }
        public void SetNodeUITransform() { }
        public void SetNodeSprites() { }
        public float UIHeight { get; private set; }
        /// <summary>
        /// Sets a fixed height instead of adding to it, so repeated calls still leave 0.1.
        /// </summary>
        public void MoveUp() => UIHeight = 0.1f;
        public void SizeSet() => transform.localScale = Vector3.one;
        public void SetNodeUIClickable(bool on) => Clickable = on;

        /// <summary>
        /// The serialized form of every node field, with the same defaults as the node: max speed
        /// 50, acceleration 2, and part of the drawn line.
        /// </summary>
        public class Settings
        {
            public int Id, BelongingRouteId, BlinkerLights;
            public bool IsPartOfLineRenderPath = true, Lights, BacwardsLights, Backwards, ForceVehicleSpeed, IsPasiveNode;
            public Vector3 NodePos;
            public float forcedSpeed, MaxSpeed = 50f, AccelerationInms2 = 2f, BrakeIntensity;
        }
        /// <summary>
        /// Creates a node from its position, node id and route id, in that order.
        /// </summary>
        public class Factory : Factory<Vector3, int, int, FreeRouteNode> { }
    }

    public class FreeRouteNodeList : CircuitLineNodeCustomList<FreeRouteNode>
    {
        public int NodeCount => nodeCount;
    }

    public class TMScriptList : List<TMScript>
    {
        // Adds the script unless one with its file name is there already.
        public void AddWithCheck(TMScript script) { if (!this.Any(s => s.FileName == script.FileName)) Add(script); }
    }

    // A free route as saved (root FreeRouteData): identity, entity, nodes and the path on the ground, playback and followers.
    public class TMFreeRouteData
    {
        public int id;
        public string name, prefab;
        public Vector3 characterRotation, characterPosition;
        public float initialSpeed;
        public bool loop, chased, extraEntities, extraEntityRandomize;
        public float extraEntitySeconds = 5f;
        public int extraEntitySecRandomizePercentage;
        public RandomVehicleList extraEntitiesRandomizeList;
        public List<Vector3> floorPoints = new List<Vector3>();
        public TMScriptList Scripts = new TMScriptList();
        /// <summary>
        /// Holds the node settings read from XML until live nodes exist. It is private, so XML
        /// reaches it only through nodeSettingsSerializable.
        /// </summary>
        List<FreeRouteNode.Settings> savedNodes = new List<FreeRouteNode.Settings>();
        [XmlIgnore] public FreeRouteNodeList nodes = new FreeRouteNodeList();

        public TMFreeRouteData() { }
        /// <summary>
        /// Sets only the id, name and starting position; every other field keeps its declared
        /// default.
        /// </summary>
        public TMFreeRouteData(Vector3 initPos, int id, FreeRoutesInstaller.RouteDefaultSettings defaults, string name)
        {
            this.id = id; this.name = name; characterPosition = initPos;
        }
        public List<FreeRouteNode.Settings> nodeSettingsSerializable
        {
            // With live nodes, each read builds a new list from every node's GetSettings. With
            // none, the deserialized list is returned as it is, for example for a route just
            // loaded and not yet rebuilt.
            get => nodes.NodeCount > 0 ? nodes.Select(n => n.GetSettings).ToList() : savedNodes;
            set => savedNodes = value;
        }
        [XmlIgnore] public Transform[] ControlPath => nodes.ControlPath;
        [XmlIgnore] public Transform[] LineRendererPath => nodes.LineRendererPath;
    }

    // The moving entity of a route (or a follower): its object, kind, place on the path, motion and lights.
    public class FreeRouteCharacter
    {
        public Transform transform;
        public GameObject gameObject;
        public Animator animator;
        public Bounds Bounds;
        public NetworkInstanceId netId;
        public TransformSync transformSync;
        public AssetType type;
        public bool isPedestrian, isVehicle;
        public float distanceTraveled, pathPosition, deltaPath;
        public Vector3 speed, accel;
        /// <summary>
        /// Starts at 1, a positive sign.
        /// </summary>
        public int accelSign = 1;
        public bool isDecelerating, isStopped, firstLookAt = true;
        public Vector3 eulerAngles;
        public float lastYRot, accumPitch;
        public Vector3 prevHorizForward;
        public bool lights, brakingLights;
        public LightsOption lightsOption;
        public bool moving;

        public FreeRouteCharacter(Transform t, FreeRoutesInstaller.FreeRouteSettings settings, ICoroutineService coroutines)
        {
            transform = t; gameObject = t.gameObject;
            // Uses a child Animator if one exists; otherwise it adds one to the entity's own
            // object.
            animator = t.GetComponentInChildren<Animator>() ?? gameObject.AddComponent<Animator>();
            // Without a NetworkIdentity, netId keeps its default value.
            netId = t.GetComponent<NetworkIdentity>()?.netId ?? default;
            transformSync = t.GetComponent<TransformSync>();
            eulerAngles = t.eulerAngles;
            prevHorizForward = t.forward;
            // Matches the object's name with the "(Clone)" suffix removed, so an instance named
            // Truck(Clone) matches an option named Truck. The first match wins.
            var option = settings.characterOptions.Values.FirstOrDefault(o => o.Item1 == gameObject.name.Replace("(Clone)", ""));
            // With no matching option, the route's default entity type is used.
            type = option != null ? option.Item2 : settings.routeDefaultSettings.FreeRouteEntityType;
            isPedestrian = type == AssetType.pedrestrian;
            // Both the vehicle and logsimVehicle kinds count as vehicles.
            isVehicle = type == AssetType.vehicle || type == AssetType.logsimVehicle;
            var r = t.GetComponentInChildren<Renderer>();
            // Takes the bounds of the first child Renderer. Without one, it uses a 1 m cube at the
            // entity's position.
            Bounds = r != null ? r.bounds : new Bounds(t.position, Vector3.one);
        }

        public void StopAnimation() { if (animator != null) animator.enabled = false; }
        public void WheelsDirReset() { }
        public void BrakingLightsOn() => brakingLights = true;
        public void BrakingLightsOff() => brakingLights = false;
        /// <summary>
        /// Places the entity exactly on the floor point; rotation is not changed here.
        /// </summary>
        public void Move(Vector3 floorPos, bool backwards, bool isMoving) { transform.position = floorPos; moving = isMoving; }
    }

    // The clickable drawn line of a closed free route.
    public class FreeRouteLineRenderer : MonoBehaviour
    {
        public LineRenderer _unityEngineLineRender;
        public MeshCollider _meshCollider;
        void Awake()
        {
            _unityEngineLineRender = gameObject.GetComponent<LineRenderer>() ?? gameObject.AddComponent<LineRenderer>();
            // Creates a material only when none is set, so one already assigned is kept.
            if (_unityEngineLineRender.sharedMaterial == null) _unityEngineLineRender.sharedMaterial = new Material { name = "FreeRouteLine" };
            _meshCollider = gameObject.GetComponent<MeshCollider>() ?? gameObject.AddComponent<MeshCollider>();
        }
        public class FreeRouteLineRendererFactory : Factory<FreeRouteLineRenderer> { }
    }

    // The driving scene's keeper of the free routes: it rebuilds the exercise's routes as saved (nodes, entity, followers, the
    // arrow over a chased entity), plays them and moves them each frame; it keeps the ground mask, the pool of hidden
    // entities and the arrow-to-entity network ids.
    public class FreeRouteRuntimeManager : ISceneService, ITickable
    {
        /// <summary>
        /// Used to inject each route before the route is initialized.
        /// </summary>
        [Inject] DiContainer container;
        /// <summary>
        /// ~0 sets every bit, so by default every layer counts as ground.
        /// </summary>
        public int groundLayerMask = ~0;
        /// <summary>
        /// Created on first use by AddToDisabledEntitiesPool.
        /// </summary>
        Transform pool;
        /// <summary>
        /// Maps an arrow's network id to its chased entity's network id. Syncing the same arrow
        /// again replaces the entry.
        /// </summary>
        public Dictionary<NetworkInstanceId, NetworkInstanceId> netIdsSync = new Dictionary<NetworkInstanceId, NetworkInstanceId>();
        /// <summary>
        /// Stays empty unless the exercise template supplies routes, in which case it becomes that
        /// same list.
        /// </summary>
        public List<FreeRouteController> Routes { get; private set; } = new List<FreeRouteController>();

        public string ServiceName => nameof(FreeRouteRuntimeManager);
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        /// <summary>
        /// Empty accessors ignore subscriptions, so this service never reports a failure.
        /// </summary>
        public event ServiceInitializationFailed OnServiceFailed { add { } remove { } }

        public void InitializeInScene(TellaDor.IExerciseConfiguration exerciseConfiguration)
        {
            // If the configuration or its template is null, the routes keep their empty list and
            // the service just reports ready.
            if (exerciseConfiguration?.ExerciseTemplate != null) Routes = exerciseConfiguration.ExerciseTemplate.TrainingManagerExercise.FreeRoutes;
            foreach (var route in Routes)
            {
                // Injection comes before Initialize, so the route's container dependencies are set
                // when it initializes.
                container.Inject(route);
                route.Initialize();
                // Edition mode is on only while the nodes and the entity are rebuilt, and is
                // turned off before the route plays.
                route.EditionStatus = true;
                // The getter runs once, before any node exists, so the loop walks the deserialized
                // list even as nodes are added.
                foreach (var s in route.routeData.nodeSettingsSerializable) route.InitializeFreeRouteNode(s.NodePos, s.Id, s.BelongingRouteId, s);
                route.isRouteSetFromSerialized = true;
                route.SetEntity(route.routeData.prefab);
                route.EditionStatus = false;
                if (route.routeData.extraEntities)
                {
                    // The follower array is sized by the route before the followers are created.
                    route.extraChars = new FreeRouteCharacter[route.NumOfExtraEntitiesNeeded()];
                    route.ExtraCharactersInstiate();
                }
                route.Play();
                // Only chased routes get the arrow, shown after the route starts playing.
                if (route.routeData.chased) route.SetChasedGizmosActive(true);
            }
            IsServiceReady = true;
            // Reported ready only after every route is rebuilt and playing.
            OnServiceReady?.Invoke(this);
        }

        public void Tick()
        {
            // A playing route advances. A stopped one is updated only while it flags that its
            // followers still need it.
            foreach (var route in Routes)
                if (route.IsPlaying) route.Update();
                else if (route.extraCharsNeedUpdate) route.ExtraCharsOnrouteStopUpdate();
        }

        public void FinalizeInScene() { }
        public void OnExerciseEndInScene() { }

        // A hidden entity waits under the inactive pool; shown again, it is taken out of it (FreeRouteController.SetCharacterVisible).
        public void AddToDisabledEntitiesPool(Transform t)
        {
            if (pool == null)
            {
                // The pool is created once and deactivated. Anything parented under it is hidden
                // while keeping its own active flag.
                pool = new GameObject("FreeRouteHiddenEntities").transform;
                pool.gameObject.SetActive(false);
            }
            t.SetParent(pool);
        }

        /// <summary>
        /// Uses the indexer, so a repeated arrow id overwrites its entry instead of throwing.
        /// </summary>
        public void SyncSpecificArrowHierarchyOnSpawn(NetworkInstanceId arrowId, NetworkInstanceId characterId) => netIdsSync[arrowId] = characterId;
    }

    public class ArrowAnimationSettings { public float height = 3f; }

    // The arrow hovering above a chased entity.
    public class ChasedFreeRouteArrow : MonoBehaviour
    {
        public NetworkInstanceId netId { get; set; }
        /// <summary>
        /// Places the arrow settings.height above pos; with no settings it sits at pos. For
        /// example, pos.y 1 and height 3 give y 4.
        /// </summary>
        public void Initialize(ArrowAnimationSettings settings, Vector3 pos) => transform.position = pos + Vector3.up * (settings?.height ?? 0f);
    }

    public class FreeRoutePanelController : MonoBehaviour { }
    public class EditFreeRoutesCanvas : MonoBehaviour { }
}
