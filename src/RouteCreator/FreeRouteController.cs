/*
 * Moves a character, and optionally a stream of follower characters, along a route of editable
 * nodes whose curve is projected onto the ground. Edit calls add, insert and delete nodes and set
 * per-node properties. Closing the route (EditionStatus set to false) measures the
 * ground-projected path and caches its total length and per-segment lengths and fractions, which
 * every later movement step reads, so a route must be closed before Play or Update. Play resets
 * the characters and schedules followers at spaced delays. Each frame, Update turns node
 * acceleration, braking and speed limits into a step along the path, puts the character on the
 * floor there and turns it toward a look-ahead point. In Training Manager mode visibility is
 * toggled with SetActive and the path is drawn with a line renderer; otherwise hidden characters
 * go to the runtime manager's disabled pool and positions are respawned through transform sync.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;
using Zenject;
using TellaDor.Services;
using TellaDor.Configuration;
using TellaDor.SimulatorModes;
using VehicleFactory;
using TellaDor.Services.TrainingManager;
using UnityEngine.Networking;
using RouteCreator;

using Task = System.Threading.Tasks.Task;



namespace RouteCreator
{
    public partial class FreeRouteController : IXmlSerializable, IInitializable
    {
        /// <summary>
        /// Optional dependencies. The editor manager is used on the Training Manager paths, such as
        /// line rendering and route creation, and the runtime manager is used for pooling and arrow
        /// sync; Initialize takes the ground layer mask from whichever of them the current mode
        /// uses.
        /// </summary>
        [InjectOptional] TrainingManagerEditorFreeRouteManager? _frManager;
        [InjectOptional] FreeRouteLineRenderer.FreeRouteLineRendererFactory? _lineRenderFactory;
        [InjectOptional] FreeRouteRuntimeManager _frRuntimeManager;
        [InjectOptional] ArrowAnimationSettings _arrowAnimSettings;
        [InjectOptional] DiContainer _container;
        [Inject] FreeRoutesInstaller.FreeRouteSettings _settings;
        [Inject] IGameObjectCreationService _goCreationService;
        [Inject] ISimulatorModes simMode;
        [Inject] ICoroutineService coroutineService;
        [Inject] IConfiguration? Configuration;
        /// <summary>
        /// Node index under the main character: its travelled distance becomes a path fraction,
        /// wrapped by % 1, before the node lookup. For example, 150 travelled on a 100-long path
        /// gives 0.5.
        /// </summary>
        public int mainCharCurrenNode => GetCurrentNode((character.distanceTraveled / _pathLength) % 1f);
        /// <summary>
        /// Setting this to false closes the route through OnRouteClosed, each time it is set to
        /// false. Setting it to true only re-enables the node-editing calls.
        /// </summary>
        public bool EditionStatus
        {
            get { return _editionStatus; }
            set
            {
                _editionStatus = value;
                if (!_editionStatus) OnRouteClosed();
            }
        }
        /// <summary>
        /// Going through this setter, as Play does, re-enables a pedestrian's animator. Stop and
        /// Resume write _isPlaying directly, so they skip this.
        /// </summary>
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                _isPlaying = value;
                if (_isPlaying && character.isPedestrian && !character.animator.enabled) character.animator.enabled = true;
            }
        }
        /// <summary>
        /// Main character that the route plays. It is replaced whenever InstantiateByName finishes
        /// a spawn.
        /// </summary>
        public FreeRouteCharacter character;
        /// <summary>
        /// Lets CharacterUpdate keep moving characters while _isPlaying is false, so followers can
        /// finish after the main character stops. Hiding the last follower clears it.
        /// </summary>
        public bool extraCharsNeedUpdate;
        public bool isClosed;
        /// <summary>
        /// When true, the character position and the floor path come from saved route data rather
        /// than from ground raycasts.
        /// </summary>
        public bool isRouteSetFromSerialized;
        public bool isCharacterVisible;
        /// <summary>
        /// Follower slots. They start as nulls and are filled as asynchronous spawns complete;
        /// several methods act only when no slot is null.
        /// </summary>
        public FreeRouteCharacter[] extraChars;
        public TMFreeRouteData routeData;
        private bool _editionStatus;
        private bool _isPlaying;
        /// <summary>
        /// Starting length of the downward floor rays. SetFloorPath resets it to 32 and doubles it
        /// after misses.
        /// </summary>
        private float _rayLength;
        /// <summary>
        /// Total length of the floor path. It converts between distances and the 0..1 path fraction
        /// that movement uses.
        /// </summary>
        private float _pathLength;
        private float _pathStraightRouteLength;
        /// <summary>
        /// When true, the per-segment lengths and fractions are measured along the floor path
        /// instead of from the control points alone.
        /// </summary>
        private bool _nodesInserted;
        private const float _brakingDecelerationInms2 = -1f;
        /// <summary>
        /// Index i holds the length of the segment from node i to node i+1.
        /// NumOfExtraEntitiesNeeded and the debug check read it.
        /// </summary>
        private float[] _routePartialPaths;
        /// <summary>
        /// Fraction of the whole path covered by each segment, expected to sum to one.
        /// GetCurrentNode and GetNeighborNodeIndexes accumulate it.
        /// </summary>
        private float[] _routePartialPercents;
        private int _groundLayerMask;
        /// <summary>
        /// Path fraction (2%) between the character's position and the point it faces.
        /// </summary>
        private const float _lookAheadAmount = .02f;
        /// <summary>
        /// Created only in Training Manager mode. RouteLineRendererSet bakes the drawn line into it
        /// for the line's mesh collider.
        /// </summary>
        private Mesh? _mesh;
        private bool _isChased;
        private ChasedFreeRouteArrow? _chaseArrow;
        /// <summary>
        /// Node of the segment being moved through. It is set by UpdateCharacterMovement and read
        /// later in the same CharacterUpdate call for delta path, lights and facing, so it always
        /// reflects the character updated most recently.
        /// </summary>
        private int _currentNode;
        private bool _hasRouteBeenPlayed;
        /// <summary>
        /// Both constructors set the same defaults: a visible character, a 32-unit floor ray and a
        /// look target at the origin.
        /// </summary>
        [Inject]
        public FreeRouteController(Vector3 initPos)
        {
            isCharacterVisible = true;
            _rayLength = 32f;
            _lookTarget = Vector3.zero;
        }
        /// <summary>
        /// Picks the ground layer mask from the editor or runtime manager; every floor raycast
        /// depends on it, so this must run before the route is closed or a character is placed.
        /// </summary>
        public void Initialize()
        {
            if (simMode.IsTrainingManagerMode())
            {
                _groundLayerMask = _frManager!.groundLayerMask;
                _mesh = new Mesh();
            }
            else
            {
                _groundLayerMask = _frRuntimeManager.groundLayerMask;
            }
        }
        public FreeRouteController()
        {
            isCharacterVisible = true;
            _rayLength = 32f;
            _lookTarget = Vector3.zero;
        }
        /// <summary>
        /// Places a character, by default the main one, behind the first node. It is set back
        /// against the first segment's direction by a type-dependent gap, dropped onto the ground
        /// (or put at the saved position) and turned to face the first node. It needs at least two
        /// nodes.
        /// </summary>
        public void SetCharacterInitPosAndRot(FreeRouteCharacter? characterArg = null)
        {
            var character = characterArg == null ? this.character : characterArg;
            // Direction of the first segment, from node 0 to node 1; this is why two nodes are
            // required.
            var dir = Vector3.Normalize(routeData.nodes[1].NodePos - routeData.nodes[0].NodePos);
            routeData.characterRotation = character.eulerAngles;
            switch (character.type)
            {
                case AssetType.pedrestrian:
                    character.transform.position = routeData.nodes.ControlPath[0].position - (dir * 2.50f);
                    break;
                case AssetType.ball:
                    character.transform.position = routeData.nodes.ControlPath[0].position - (dir * 3f);
                    break;
                case AssetType.animal:
                    character.transform.position = routeData.nodes.ControlPath[0].position - (dir * 2.5f);
                    break;
                default:
                    // Vehicles and other types use their mesh length: the gap is at least 2.5 and
                    // otherwise the length plus 1. A 1.8-long mesh gives 2.5, and a 4.2-long mesh
                    // gives 5.2.
                    var mesh = character.gameObject.transform.GetComponentInChildren<MeshFilter>().mesh;
                    float distance = mesh.bounds.size.z;
                    distance = distance < 2.50f ? 2.50f : mesh.bounds.size.z + 1f;

                    if (character.type == AssetType.vehicle)
                    {
                        // When the main character's object name matches the prefab registered
                        // under the Bus_BRT id, the gap is fixed at 11.
                        if (_settings.characterOptions.TryGetValue(TrafficVehicleInfo.Id.Bus_BRT.ToString(), out var brt) && brt.Item1 == this.character.gameObject.name) distance = 11f;
                    }

                    character.transform.position = routeData.nodes.ControlPath[0].position - (dir * distance);
                    break;
            }

            if (!isRouteSetFromSerialized)
            {
                RaycastHit hit;
                // Casts down from 10 units above the placed point with ray lengths 1, 2, 4 … 512,
                // which is at most ten casts, and stops at the first hit.
                for (int i = 1; !Physics.Raycast(character.transform.position + new Vector3(0, 10, 0), Vector3.down, out hit, i, _groundLayerMask) && i < 500; i *= 2) ;
                character.transform.position = hit.point;
            }
            else
                character.transform.position = routeData.characterPosition;

            // Written back so that a serialized route restores this exact position.
            routeData.characterPosition = character.transform.position;
            // Direction from the character to the first node. ResetCharacter and the first look-at
            // of a run reuse it.
            _initDir = (routeData.nodes[0].NodePos - character.transform.position).normalized;
            character.transform.rotation = Quaternion.LookRotation(_initDir);
            character.lastYRot = character.transform.rotation.eulerAngles.y;
        }
        /// <summary>
        /// Self-check of the cached path data. It returns true only when all five checks hold:
        /// percents summing to one within 0.001, partial lengths matching node-to-node lengths,
        /// partial lengths summing exactly to the path length, equal control and curve lengths
        /// unless nodes were inserted, and node distances that never decrease along the curve.
        /// </summary>
        private bool iTweenMethodsDebug()
        {
            List<float> pointsLengths = new List<float>();
            bool pathLengthIsStrictlyIncreasing = true;
            for (int i = 1; i < routeData.ControlPath.Length; i++)
            {
                var lengthToNode = iTween.getPartialPathLength(routeData.LineRendererPath, routeData.ControlPath[i].position);
                var lengthToPrevNode = iTween.getPartialPathLength(routeData.LineRendererPath, routeData.ControlPath[i - 1].position);

                pointsLengths.Add(lengthToNode - lengthToPrevNode);

                if (lengthToPrevNode > lengthToNode && pathLengthIsStrictlyIncreasing) pathLengthIsStrictlyIncreasing = false;
            }

            var sumOfPartialPercentsEqualsOne = Math.Abs(_routePartialPercents.ToList().Sum() - 1f) < 0.001;
            var partialLengthEqualsPathLength = _nodesInserted ||
                iTween.PathLength(routeData.ControlPath) == iTween.PathLength(routeData.LineRendererPath);

            var distanceBetweenPointsPartialEqualsDistanceFromAPath = _routePartialPaths.ToList().Sum() == _pathLength;

            bool partialsAreEqual = false;
            int itr = 0;

            // With no segments the loop never runs, partialsAreEqual stays false and the check
            // fails.
            foreach (var pl in pointsLengths)
            {
                if (pl != _routePartialPaths[itr])
                {
                    partialsAreEqual = false;
                    break;
                }

                partialsAreEqual = true; itr++;
            }

            var debugChecks = new List<bool>()
            {
                sumOfPartialPercentsEqualsOne,
                partialsAreEqual,
                distanceBetweenPointsPartialEqualsDistanceFromAPath,
                partialLengthEqualsPathLength,
                pathLengthIsStrictlyIncreasing
            };

            return !debugChecks.Contains(false);
        }

        /// <summary>
        /// Finalizes the route for playing. It gets the floor path (saved points for a serialized
        /// route, fresh raycasts otherwise) and caches the total length, straight length and
        /// per-segment lengths and fractions. In Training Manager mode it also refreshes node UI
        /// and the drawn line. isClosed is set only when every step succeeds.
        /// </summary>
        public void OnRouteClosed()
        {
            if (isRouteSetFromSerialized)
            {
                floorPath = routeData.floorPoints.ToArray();
            }
            else
            {
                floorPath = new Vector3[iTween.getPathPoints(routeData.LineRendererPath).Length];
                // A point with no ground below it leaves the route unprojected, unmeasured and not closed.
                if (!SetFloorPath()) return;
            }

            // Segment data needs at least two nodes; with fewer the route stays not closed.
            if (routeData.nodes.NodeCount < 2) return;

            _pathLength = iTween.PathLength(floorPath);
            _pathStraightRouteLength = iTween.PathStraightRouteLength(routeData.ControlPath);
            _nodesInserted = routeData.nodes.NodesInserted();
            // Inserted nodes lie on the curve rather than defining it, so their segment lengths
            // are taken along the floor path.
            _routePartialPaths = _nodesInserted ?
                iTween.PathPartialLengths(routeData.ControlPath, floorPath) : iTween.PathPartialLengths(routeData.ControlPath);
            _routePartialPercents = _nodesInserted ?
                iTween.PathPartialPercents(routeData.ControlPath, floorPath) : iTween.PathPartialPercents(routeData.ControlPath);

            if (simMode.IsTrainingManagerMode())
            {
                routeData.nodes.ForEach(node => node.SetNodeUITransform());
                RouteLineRendererSet();
                routeData.nodes.ForEach(node => node.SetNodeSprites());
            }

            isClosed = true;
        }
        /// <summary>
        /// Reports whether the option registered for this prefab name is a logsim vehicle. First
        /// throws when no option matches, and any exception yields false.
        /// </summary>
        private bool IsLogSimType(string name)
        {
            try
            {
                KeyValuePair<string, Tuple<string, AssetType>> valuePair = _settings.characterOptions.First(option => option.Value.Item1 == name);
                return valuePair.Value.Item2 == AssetType.logsimVehicle;
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// Loads and network-spawns a prefab by bundle name. The spawned object starts at the first
        /// node and gets the simulation template unless it is a logsim vehicle; then the previous
        /// character's object is destroyed and the new one becomes the main character. onSpawned
        /// runs after that swap.
        /// </summary>
        public void InstantiateByName(string name, Action? onSpawned = null)
        {
            try
            {
                _goCreationService.GetEntity(name, (loadedObject) =>
                {
                    _goCreationService.NetCreate(loadedObject, (spawned) =>
                    {
                        spawned.transform.position = routeData.nodes[0].NodePos;
                        if (!IsLogSimType(name)) CreatorTemplates.Instantiate(spawned, Mode.Simulation);
                        if (character.IsNotNull()) UnityEngine.GameObject.DestroyImmediate(character.gameObject);
                        character = new FreeRouteCharacter(spawned.transform, _settings, coroutineService);
                        onSpawned?.Invoke();
                    });
                });

            }
            catch (Exception ex)
            {
                Debug.LogError($"Unable to instantantiate free route's character! You probably need to assign asset bundle to prefab: {name}");
                Debug.LogError(ex);
            }
        }
        /// <summary>
        /// Starts a new route at initPos. Edit mode is switched on first because
        /// CreateFreeRouteNode ignores calls otherwise. The character prefab is the first
        /// registered option whose type matches the default entity type. Initialize runs last,
        /// which works because a single node never triggers character placement or raycasts.
        /// </summary>
        public void InitCreatedFromFactoryFreeRoute(Vector3 initPos)
        {
            EditionStatus = true;
            var routeId = Guid.NewGuid().GetHashCode();
            var name = _frManager.GenerateName();
            routeData = new TMFreeRouteData(initPos, routeId, _settings.routeDefaultSettings, name);
            CreateFreeRouteNode(initPos);
            var characterNameInBundle = _settings.characterOptions
                .FirstOrDefault(entity => entity.Value.Item2 == _settings.routeDefaultSettings.FreeRouteEntityType)
                .Value.Item1;
            routeData.prefab = characterNameInBundle;

            InstantiateByName(characterNameInBundle);

            _frManager._selectedNode = routeData.nodes[0];
            this.Initialize();
        }
        /// <summary>
        /// Appends a node in edit mode only. Its id is the current node count, so ids match list
        /// positions. The second node makes the first segment's direction known, so the character
        /// is placed then.
        /// </summary>
        public void CreateFreeRouteNode(Vector3 pos)
        {
            if (EditionStatus == false) return;
            var nodeId = routeData.nodes.NodeCount;
            var routeId = routeData.id;
            var spawnedNode = _nodeFactory.Create(pos, nodeId, routeId);
            spawnedNode.transform.position = pos;
            spawnedNode.NodePos = pos;
            spawnedNode.name = string.Format("tmFreeRouteNode_{0}_fromRoute_{1}", nodeId, routeId);
            routeData.nodes.Add(spawnedNode);
            if (routeData.nodes.NodeCount == 2) SetCharacterInitPosAndRot();
        }
        /// <summary>
        /// Rebuilds one node from saved settings in edit mode. The name prefix separates
        /// user-placed curve nodes from inserted ones, using the same scheme as NodeIdsReset.
        /// </summary>
        public void InitializeFreeRouteNode(Vector3 pos, int nodeId, int routeId, FreeRouteNode.Settings serializedNode)
        {
            if (EditionStatus == false) return;
            var spawnedNode = _nodeFactory.Create(pos, nodeId, routeId);
            spawnedNode.transform.position = pos;

            spawnedNode.name = serializedNode.IsPartOfLineRenderPath ?
                 string.Format("tmFreeRouteNode_{0}_fromRoute_{1}", serializedNode.Id, routeData.id) :
                 string.Format("InsertedNode_{0}_fromRoute_{1}", serializedNode.Id, routeData.id);

            spawnedNode.GetSettings = serializedNode;
            routeData.nodes.Add(spawnedNode);
        }
        /// <summary>
        /// Draws the control curve in blue and its ground projection in green.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (routeData.ControlPath.IsNotNull()) iTween.DrawPath(routeData.LineRendererPath, Color.blue);
            if (floorPath.IsNotNull() && floorPath.Length > 0) iTween.DrawPath(floorPath, Color.green);
        }
        /// <summary>
        /// Decides, for each active follower after the main character halts, whether to keep it
        /// moving or hide it. A follower that is decelerating keeps updating, and once stopped it
        /// is hidden while not playing. A follower still behind the main character keeps moving,
        /// and any other is hidden. The last slot is passed as last so hiding it can end follower
        /// updates.
        /// </summary>
        public void ExtraCharsOnrouteStopUpdate()
        {
            for (int i = 0; i < extraChars.Length; i++)
            {
                var isLastExtraChar = i == extraChars.Length - 1;
                if (!extraChars[i].gameObject.activeInHierarchy) continue;

                else if (extraChars[i].isDecelerating && extraChars[i].isStopped && !_isPlaying) SetCharacterVisible(false, extraChars[i], isLastExtraChar);
                else if (extraChars[i].isDecelerating) CharacterUpdate(extraChars[i]);
                else if (extraChars[i].pathPosition < character.pathPosition)
                {
                    CharacterUpdate(extraChars[i]);
                    continue;
                }
                else SetCharacterVisible(false, extraChars[i], isLastExtraChar);
            }
        }
        /// <summary>
        /// Updates the main character first and then every active follower. When extraChars is null
        /// the comparison is false and the loop is skipped.
        /// </summary>
        public void Update()
        {
            CharacterUpdate(character);
            for (int i = 0; i < extraChars?.Length; i++)
                if (extraChars[i].gameObject.activeInHierarchy) CharacterUpdate(extraChars[i]);
        }
        /// <summary>
        /// Consumes the wrapper element around the FreeRouteData element that the inner serializer
        /// reads, matching what WriteXml emits inside the element its caller writes.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();
            var root = new XmlRootAttribute("FreeRouteData");
            var serializer = new XmlSerializer(typeof(TMFreeRouteData), root);
            routeData = (TMFreeRouteData)serializer.Deserialize(reader);
            reader.ReadEndElement();
        }
        public void WriteXml(XmlWriter writer)
        {
            var root = new XmlRootAttribute("FreeRouteData");
            var serializer = new XmlSerializer(typeof(TMFreeRouteData), root);
            serializer.Serialize(writer, routeData);
        }
        public XmlSchema GetSchema() { return null; }
        /// <summary>
        /// Restarts the route. The character is hidden, reset and shown again according to
        /// isCharacterVisible. When followers are enabled, earlier delayed activations are
        /// cancelled and follower i is scheduled at about (i+1) intervals.
        /// </summary>
        public void Play()
        {
            SetCharacterVisible(false);
            ResetRoute();
            SetCharacterVisible(isCharacterVisible);
            var accumulatedSeconds = 0f;
            if (routeData.extraEntities)
            {
                var extraEntityCount = NumOfExtraEntitiesNeeded();
                var sign = new int[] { -1, 1 };
                coroutineService.StopAllCoroutines(this);
                for (int i = 0; i < extraEntityCount; i++)
                {
                    // Random shift of up to ±(interval × randomize%) seconds. With a 4 s interval
                    // and 25%, the shift lies between −1 and +1, so follower 0 starts between 3
                    // and 5 s and follower 1 between 7 and 9 s.
                    float randomModifierSec = (routeData.extraEntitySeconds * sign[UnityEngine.Random.Range(0, 2)]) * (UnityEngine.Random.Range(0, 101) / 100f) * (routeData.extraEntitySecRandomizePercentage / 100f);
                    accumulatedSeconds = (routeData.extraEntitySeconds * (i + 1)) + randomModifierSec;
                    coroutineService.StartCoroutine(this, DelayedActivate(accumulatedSeconds, extraChars[i]));
                }
            }
            // Set through the property so a pedestrian's animator is switched back on.
            IsPlaying = true;
            // Followers are moved by CharacterUpdate even when they are not the main character, as
            // long as the slot array is non-empty.
            extraCharsNeedUpdate = extraChars != null && extraChars.Count() > 0;
            _hasRouteBeenPlayed = true;
        }
        /// <summary>
        /// Spawns NumOfExtraEntitiesNeeded followers asynchronously, either a random entity or the
        /// route's prefab. Each one goes into the first empty slot of extraChars, so the array must
        /// already hold that many null slots, as SetExtraEntitiesForTMModePlayRoute arranges. Each
        /// follower is placed behind the first node and hidden until Play activates it.
        /// </summary>
        public void ExtraCharactersInstiate(Action<FreeRouteCharacter, FreeRouteController>? onSimModeSpawn = null)
        {
            int extraEntityCount = NumOfExtraEntitiesNeeded();
            for (int i = 0; i < extraEntityCount; i++)
            {

                // Only vehicles pass the route's randomize list; other types pick by asset type.
                var name = routeData.extraEntityRandomize ?
                    GetRandomEntityName(character.type, character.isVehicle ? routeData.extraEntitiesRandomizeList : default) :
                    routeData.prefab;
                try
                {

                    _goCreationService.GetEntity(name, (loadedObject) =>
                    {
                        _goCreationService.NetCreate(loadedObject, (spawned) =>
                        {
                            if (GetTypeByName(name) != AssetType.logsimVehicle) CreatorTemplates.Instantiate(spawned, Mode.Simulation);
                            // The slot is the first one still empty when this spawn completes, so
                            // the fill order follows spawn completion rather than i.
                            var destIndex = Array.FindIndex(extraChars, el => el == null);
                            var character = new FreeRouteCharacter(spawned.transform, _settings, coroutineService);
                            extraChars[destIndex] = character;
                            onSimModeSpawn?.Invoke(character, this);
                            // LOGSIM products, compared case-insensitively, put followers on the
                            // user vehicle layer; all others use the traffic layer.
                            var isLogsim = Configuration.GetValue("Product_Root").Equals("LOGSIM", StringComparison.InvariantCultureIgnoreCase);
                            character.gameObject.layer = isLogsim ? LayerMask.NameToLayer("T_UserVehicle") : LayerMask.NameToLayer("P_Traffic");
                            SetCharacterInitPosAndRot(character);
                            SetCharacterVisible(false, character);
                        });

                    });

                }
                catch (Exception ex)
                {
                    Debug.LogError($"Unable to instantantiate free route's character! You probably need to assign asset bundle to prefab: {name}");
                    Debug.LogError(ex);
                }
            }
        }

        /// <summary>
        /// Destroys each follower's object and drops the array. Until a new array is allocated,
        /// Update, Stop and Resume treat the route as having no followers.
        /// </summary>
        public void DestroyExtraEntities()
        {
            for (int i = 0; i < extraChars.Length; i++)
            {
                UnityEngine.GameObject.Destroy(extraChars[i].gameObject);
                extraChars[i] = null;
            }
            extraChars = null;
        }

        /// <summary>
        /// Estimates the seconds one pass takes, segment by segment, and returns how many follower
        /// intervals fit in it, rounded down, or 0 when the interval is 0. An accelerating segment
        /// uses v = √(u² + 2as) and t = (v − u)/a: from rest with a = 2 over 16 units, v = 8 and t
        /// = 4 s, so a 3 s interval gives 1 follower. It reads the segment lengths cached by
        /// OnRouteClosed.
        /// </summary>
        public int NumOfExtraEntitiesNeeded()
        {
            var secondsForRoute = 0f;
            var currSpeed = routeData.initialSpeed;
            var v = 0f;
            for (int i = 0; i < routeData.nodes.NodeCount - 1; i++)
            {
                var node = routeData.nodes[i];
                var pathLengthToCurrNode = _routePartialPaths[i];

                if (!node.ForceVehicleSpeed && node.AccelerationInms2 != 0)
                {
                    v = Mathf.Sqrt(Mathf.Pow(currSpeed, 2) + (2 * node.AccelerationInms2 * pathLengthToCurrNode));
                    secondsForRoute += (v - currSpeed) / node.AccelerationInms2;
                    currSpeed = v;
                }
                else
                {
                    // A forced-speed node, or the first node of a route that starts at rest, sets the
                    // speed of its segment; a node without acceleration keeps the speed the entity has.
                    if (node.ForceVehicleSpeed || (i == 0 && routeData.initialSpeed == 0)) currSpeed = node.forcedSpeed;
                    secondsForRoute += pathLengthToCurrNode / currSpeed;
                }
            }
            return routeData.extraEntitySeconds == 0 ? 0 : (int)Math.Floor(secondsForRoute / routeData.extraEntitySeconds);
        }

        /// <summary>
        /// Rebuilds the followers for an editor play. Pending delayed activations are cancelled
        /// first so they cannot touch followers about to be destroyed. Then the main character
        /// stops and follower updates stop, old followers are destroyed, a slot array sized by the
        /// current estimate is allocated, and new spawns fill it.
        /// </summary>
        public void SetExtraEntitiesForTMModePlayRoute()
        {
            coroutineService.StopAllCoroutines(this);
            Stop();
            extraCharsNeedUpdate = false;
            if (extraChars != null)
                DestroyExtraEntities();
            extraChars = new FreeRouteCharacter[NumOfExtraEntitiesNeeded()];
            ExtraCharactersInstiate();
        }
        /// <summary>
        /// Halts a character, by default the main one. A vehicle at exactly the end
        /// (CharacterUpdate clamps to 1) takes the last node's lights and blinker. Once all
        /// follower slots are filled, the halted character is hidden while playing or outside
        /// Training Manager mode; _isPlaying is read before it is cleared below.
        /// </summary>
        public void Stop(FreeRouteCharacter? characterArg = null)
        {
            var character = characterArg == null ? this.character : characterArg;
            if (character.isVehicle)
            {
                if (character.pathPosition == 1f)
                {
                    character.lights = routeData.nodes[routeData.nodes.NodeCount - 1].Lights;
                    character.lightsOption = (LightsOption)routeData.nodes[routeData.nodes.NodeCount - 1].BlinkerLights;
                }
            }
            character.StopAnimation();
            if (character != null) character.StopAnimation();
            if (extraChars != null && !extraChars.Contains(null))
            {
                if (_isPlaying || !simMode.IsTrainingManagerMode()) SetCharacterVisible(false, character);
            }
            // Only the main character ends the route's play; a follower that halts leaves it playing.
            if (character == this.character) _isPlaying = false;
        }
        /// <summary>
        /// Sets _isPlaying directly, so the animator rule of IsPlaying is not applied. Follower
        /// updates resume only when every slot is filled.
        /// </summary>
        public void Resume()
        {
            _isPlaying = true;
            if (extraChars != null && !extraChars.Contains(null))
                extraCharsNeedUpdate = true;
        }
        /// <summary>
        /// Returns the main character and every active follower to the first node. Followers are
        /// also deactivated until their delayed activation or Play shows them again.
        /// </summary>
        public void ResetRoute()
        {
            ResetCharacter(character);
            if (extraChars.IsNotNull() && extraChars.Length != 0)
            {
                extraChars.ToList().ForEach(character =>
                {
                    if (character.gameObject.activeInHierarchy)
                    {
                        ResetCharacter(character);
                        character.gameObject.SetActive(false);
                    }
                });
            }
            _currentNode = 0;
        }
        /// <summary>
        /// Makes each node's Id equal to its list index and renames it to match. DeleteNode and
        /// InsertNodeInPoint rely on this after changing the list.
        /// </summary>
        public void NodeIdsReset()
        {
            for (int i = 0; i < routeData.nodes.NodeCount; i++)
            {
                routeData.nodes[i].Id = i;

                routeData.nodes[i].gameObject.name = routeData.nodes[i].IsPartOfLineRenderPath ?
                    string.Format("tmFreeRouteNode_{0}_fromRoute_{1}", i, routeData.id) :
                    string.Format("InsertedNode_{0}_fromRoute_{1}", i, routeData.id);
            }
        }

        /// <summary>
        /// Before removal, keeps the route's first remaining node and the successor of a
        /// non-passive node non-passive. Deleting node 0 makes node 1 non-passive, and deleting a
        /// non-passive node 2 makes node 3 non-passive. It indexes by Id, which NodeIdsReset keeps
        /// equal to the list position.
        /// </summary>
        public void DeleteNode(FreeRouteNode node)
        {
            if (node.IsTheFirst() && routeData.nodes.NodeCount > 1)
            {
                routeData.nodes.Find(nodeElement => nodeElement.Id == 1).IsPasiveNode = false;
            }
            if (!node.IsPasiveNode && node.Id + 1 < routeData.nodes.NodeCount)
            {
                routeData.nodes[node.Id + 1].IsPasiveNode = false;
            }
            routeData.nodes.Remove(node);
            NodeIdsReset();
        }
        /// <summary>
        /// Like the node setters below, this marks the node list dirty after changing route data.
        /// </summary>
        public void SetRouteName(string name)
        {
            routeData.name = name;
            routeData.nodes.SetDirty();
        }
        /// <summary>
        /// Switches the route's prefab and respawns the character. In simulation mode the new
        /// object gets a SmartFreeRoute component carrying the route's scripts when it lacks one.
        /// With two or more nodes the character is placed again.
        /// </summary>
        public void SetEntity(string entity)
        {
            routeData.prefab = entity;

            var onEntitySpawned = new Action(() =>
            {
                var missingComponent = character.gameObject.GetComponent<MojoSharp.SmartObjects.SmartFreeRoute>().IsNull();
                var isSimulationMode = simMode.IsSimulationMode();
                if (missingComponent && isSimulationMode)
                {
                    var route = _container.InstantiateComponent<MojoSharp.SmartObjects.SmartFreeRoute>(character.gameObject);
                    route.ParentObject = character.gameObject;
                    route.AddScripts(routeData.Scripts);
                }

                routeData.nodes.SetDirty();
            });

            InstantiateByName(entity, onEntitySpawned);

            if (routeData.nodes.NodeCount >= 2) SetCharacterInitPosAndRot();
        }
        /// <summary>
        /// Each of these setters writes one property on the node at list index node and marks the
        /// list dirty; they do not recompute the cached path lengths.
        /// </summary>
        public void SetLights(int node, bool value)
        {
            routeData.nodes[node].Lights = value;
            routeData.nodes.SetDirty();
        }
        public void SetBackwardsLights(int node, bool value)
        {
            routeData.nodes[node].BacwardsLights = value;
            routeData.nodes.SetDirty();
        }
        public void SetBlinkerLights(int node, int value)
        {
            routeData.nodes[node].BlinkerLights = value;
            routeData.nodes.SetDirty();
        }
        public void SetBackwards(int node, bool value)
        {
            routeData.nodes[node].Backwards = value;
            routeData.nodes.SetDirty();
        }
        public void SetForceSpeedBool(int node, bool value)
        {
            routeData.nodes[node].ForceVehicleSpeed = value;
            routeData.nodes.SetDirty();
        }
        public void SetForcedSpeed(int node, float value)
        {
            routeData.nodes[node].forcedSpeed = value;
            routeData.nodes.SetDirty();
        }
        public void SetMaxSpeed(int node, float value)
        {
            routeData.nodes[node].MaxSpeed = value;
            routeData.nodes.SetDirty();
        }
        public void SetAcceleration(int node, float value)
        {
            routeData.nodes[node].AccelerationInms2 = value;
            routeData.nodes.SetDirty();
        }
        public void SetBrakeIntensity(int node, float value)
        {
            routeData.nodes[node].BrakeIntensity = value;
            routeData.nodes.SetDirty();
        }
        public void SetPassive(int node, bool value)
        {
            routeData.nodes[node].IsPasiveNode = value;
            routeData.nodes.SetDirty();
        }
        /// <summary>
        /// Shows or hides a character, by default the main one. Training Manager mode toggles the
        /// object. Otherwise, showing resets a character still at the start when the route is not
        /// playing or followers are updating, and detaches it from any parent. Hiding hands it to
        /// the runtime manager's disabled pool. When the last follower is hidden, follower updates
        /// end and every follower's deceleration and stop flags are cleared.
        /// </summary>
        public void SetCharacterVisible(bool visible, FreeRouteCharacter? character = null, bool isLastExtraChar = false)
        {
            character = character == null ? this.character : character;
            if (simMode.IsTrainingManagerMode())
                character.gameObject.SetActive(visible);
            else if (visible)
            {
                if (character.pathPosition == 0f) if (!_isPlaying || extraCharsNeedUpdate) ResetCharacter(character);
                if (character.transform.parent.IsNotNull()) character.transform.parent = null;
            }
            else
            {
                _frRuntimeManager.AddToDisabledEntitiesPool(character.transform);
                if (isLastExtraChar)
                {
                    extraCharsNeedUpdate = false;
                    extraChars.ToList().ForEach(extraChar =>
                    {
                        extraChar.isDecelerating = false;
                        extraChar.isStopped = false;
                    });
                }
            }
        }
        /// <summary>
        /// Shows or removes the arrow above the main character when the route is chased. The
        /// spawned arrow is parented to the character and raised by its own half-height plus the
        /// character's: extents of 0.5 and 1 put it 1.5 above the character's bounds center. Its
        /// net id is mapped to the character's and synced when two players are connected.
        /// </summary>
        public void SetChasedGizmosActive(bool gizmosActive)
        {
            if (gizmosActive && !_isChased)
            {
                try
                {
                    _goCreationService.NetCreate(_settings.chaseArrowIndication, (spawned) =>
                    {
                        _chaseArrow = spawned.GetComponent<ChasedFreeRouteArrow>();
                        _chaseArrow.netId = spawned.GetComponent<NetworkIdentity>().netId;
                        _chaseArrow.transform.SetParent(character.transform);
                        var arrowHeightInYAxis = _chaseArrow.GetComponentInChildren<MeshRenderer>().bounds.extents.y + character.Bounds.extents.y;
                        var arrowPos = character.Bounds.center + new Vector3(0, arrowHeightInYAxis, 0);
                        _chaseArrow.Initialize(_arrowAnimSettings, arrowPos);

                        _isChased = true;
                        _frRuntimeManager.netIdsSync[_chaseArrow.netId] = character.netId;

                        if (NetworkManager.singleton.numPlayers == 2) _frRuntimeManager.SyncSpecificArrowHierarchyOnSpawn(_chaseArrow.netId, character.netId);

                    });

                }
                catch (Exception ex)
                {
                    Debug.LogError($"Unable to instantantiate arrow! You probably need to assign asset bundle to prefab: {_settings.chaseArrowIndication?.name}");
                    Debug.LogError(ex);
                }
            }
            else if (!gizmosActive)
            {
                _isChased = false;
                // Unity object truthiness skips removal when no arrow exists or it has been
                // destroyed.
                if (_chaseArrow)
                {
                    _frRuntimeManager.netIdsSync.Remove(_chaseArrow.netId);
                    GameObject.Destroy(_chaseArrow.gameObject);
                }
            }
        }

        /// <summary>
        /// Ends the script thread of the SmartFreeRoute component on the main character.
        /// </summary>
        public void Kill()
        {
            character.gameObject.GetComponent<MojoSharp.SmartObjects.SmartFreeRoute>().FinishThread();
        }

        /// <summary>
        /// Draws the floor path with this route's line renderer, creating and naming it once per
        /// route id in the editor manager. The line is baked with the editor camera into _mesh,
        /// which the renderer's mesh collider then uses. It needs the mesh that Initialize creates
        /// in Training Manager mode.
        /// </summary>
        public void RouteLineRendererSet()
        {
            if (!_frManager._lineRenderers.ContainsKey(routeData.id))
            {
                _frManager._lineRenderers[routeData.id] = _lineRenderFactory.Create();
                var lineObject = _frManager._lineRenderers[routeData.id].gameObject;
                lineObject.name = lineObject.name + "_Route_" + routeData.id.ToString();
            }

            var lr = _frManager._lineRenderers[routeData.id]._unityEngineLineRender;

            lr.startWidth = 1f;
            lr.endWidth = 1f;

            var mc = _frManager._lineRenderers[routeData.id]._meshCollider;
            lr.positionCount = floorPath.Length;
            lr.SetPositions(floorPath);
            lr.BakeMesh(_mesh, _frManager._cam, false);
            mc.sharedMesh = _mesh;
        }
        /// <summary>
        /// Floor point closest to the given point, by squared distance. floorPath must be non-empty
        /// for Aggregate, and repeated points share one dictionary entry.
        /// </summary>
        private Vector3 GetNearestPathPoint(Vector3 rayCastHitPoint)
        {
            var distancesToPoint = new Dictionary<Vector3, float>();
            floorPath.ToList().ForEach(point => distancesToPoint[point] = Vector3.SqrMagnitude(point - rayCastHitPoint));
            return distancesToPoint.Aggregate((l, r) => l.Value < r.Value ? l : r).Key;
        }
        /// <summary>
        /// Finds the two nodes around the floor point nearest a click by comparing its path
        /// fraction with the cumulative segment fractions. Fractions 0.3, 0.5, 0.2 accumulate to
        /// 0.3, 0.8, 1.0. A point at 0.1 gives (0,1) and a point at 0.5 gives (1,2). A point on an
        /// existing node, exactly on a boundary or at 0 gives (-1,-1).
        /// </summary>
        private Tuple<int, int> GetNeighborNodeIndexes(Vector3 clickedPoint)
        {
            var nearestPathPoint = GetNearestPathPoint(clickedPoint);
            if (routeData.ControlPath.Select(element => element.position).Contains(nearestPathPoint))
            {
                return new Tuple<int, int>(-1, -1);
            }
            var pointPosPercent = iTween.getPathPointPercent(floorPath, nearestPathPoint);
            var percent = 0f;
            var percentages = new List<float>();
            foreach (var partialPercent in _routePartialPercents.ToList())
            {
                percent += partialPercent;
                percentages.Add(percent);
            }
            int idPrev = -1, idNext = -1;
            if (pointPosPercent > 0 && pointPosPercent < percentages.ElementAt(0))
            {
                idPrev = 1;
                idNext = 2;
            }
            else
            {
                for (int i = 0; i < percentages.Count() - 1; i++)
                {
                    if (percentages.ElementAt(i) < pointPosPercent && pointPosPercent < percentages.ElementAt(i + 1))
                    {
                        idPrev = i + 2;
                        idNext = i + 3;
                        break;
                    }
                }
            }
            if (idPrev == -1 || idNext == -1)
            {
                Debug.LogError("Neighbor index find in path error");
                return new Tuple<int, int>(-1, -1);
            }
            return new Tuple<int, int>(idPrev - 1, idNext - 1);
        }
        /// <summary>
        /// Logs, at error level, the control-path fraction of the floor point nearest the given
        /// point.
        /// </summary>
        public void DebugLogNearestPointAndPercentage(Vector3 point)
        {
            var nearestPathPoint = GetNearestPathPoint(point);
            Debug.LogError(iTween.getPathPointPercent(routeData.ControlPath, nearestPathPoint));
        }
        /// <summary>
        /// In edit mode, adds a passive node at the floor point nearest the click, between its
        /// neighbours. The node copies the settings of the node one index below its Id, is flagged
        /// as not part of the curve so it is named as inserted, and is placed at the neighbours'
        /// second index before ids are renumbered.
        /// </summary>
        public void InsertNodeInPoint(Vector3 clickedPoint)
        {
            if (EditionStatus == false) return;

            var neighborNodeIndexes = GetNeighborNodeIndexes(clickedPoint);

            if (!neighborNodeIndexes.Equals(new Tuple<int, int>(-1, -1)))
            {
                var nodeId = neighborNodeIndexes.Item2;
                var routeId = routeData.id;
                var pointPos = GetNearestPathPoint(clickedPoint);
                var spawnedNode = _nodeFactory.Create(pointPos, nodeId, routeId);
                spawnedNode.transform.position = pointPos;
                spawnedNode.IsPasiveNode = true;
                // With exactly two nodes the character is placed from the first segment before the
                // insertion.
                if (routeData.nodes.NodeCount == 2) SetCharacterInitPosAndRot();
                spawnedNode.Clone(routeData.nodes[spawnedNode.Id - 1], pointPos);
                spawnedNode.IsPartOfLineRenderPath = false;
                routeData.nodes.Insert(neighborNodeIndexes.Item2, spawnedNode);
                NodeIdsReset();
            }
        }
        /// <summary>
        /// Projects every curve point onto the ground. Disabled terrain colliders are turned on for
        /// the casts and turned off again at the end. False when a point has no ground below it.
        /// </summary>
        private bool SetFloorPath()
        {
            var path = iTween.getPathPoints(routeData.LineRendererPath);
            var squaredFloorGaps = new List<float>();
            var floorPathPoints = new List<Vector3>();
            // Both the ray origin height and _rayLength keep their enlarged values for all later
            // points.
            int rayOriginHeight = 1;
            RaycastHit rayHit;
            Vector3 floorPoint = Vector3.zero;

            _rayLength = 32f;
            // FindObjectsOfTypeAll also returns inactive and disabled colliders, so disabled
            // terrain can be enabled for the casts.
            var terrains = Resources.FindObjectsOfTypeAll(typeof(TerrainCollider)) as Collider[];
            var disabledTerrains = new List<Collider>();

            foreach (var terrain in terrains)
            {
                if (!terrain.enabled)
                {
                    terrain.enabled = true;
                    disabledTerrains.Add(terrain);
                }
            }

            foreach (var point in path)
            {
                bool pointBelongsToFloor = false;

                if (Physics.Raycast(point + (Vector3.up * rayOriginHeight), -Vector3.up, out rayHit, _rayLength, _groundLayerMask))
                {
                    floorPoint = rayHit.point;
                    pointBelongsToFloor = true;
                }
                if (!pointBelongsToFloor)
                {
                    // Each retry doubles both the origin height and the ray length. Starting from
                    // 1 and 32 this gives casts at (2,64), (4,128), (8,256), (16,512) and
                    // (32,1024), and the loop ends because 1024 is not below 1000.
                    do
                    {
                        rayOriginHeight *= 2; // Con esto evitamos en el bucle calcular el punto de origen del raycast como si estubiera en un punto random cada vez.
                        _rayLength *= 2f;
                        pointBelongsToFloor = Physics.Raycast(point + (Vector3.up * rayOriginHeight), -Vector3.up, out rayHit, _rayLength, _groundLayerMask);
                    }
                    while (!pointBelongsToFloor && rayOriginHeight < _rayLength && _rayLength < 1000f);
                    // On failure the enabled terrains are switched off again and floorPath and the
                    // saved floor points are left as they were.
                    if (!pointBelongsToFloor)
                    {
                        Debug.LogError(string.Format("Raycast did not hit for point {0}", point));
                        disabledTerrains.ForEach(col => col.enabled = false);
                        return false;
                    }
                    else floorPoint = rayHit.point;
                }
                // squaredFloorGaps is filled here but never read.
                float squaredFloorGap = Vector3.SqrMagnitude(point - floorPoint);
                squaredFloorGaps.Add(squaredFloorGap);
                floorPathPoints.Add(floorPoint);
            }
            // Saved in the route data so a serialized route can be closed later without raycasts.
            routeData.floorPoints = floorPathPoints;
            floorPath = floorPathPoints.ToArray();

            disabledTerrains.ForEach(col =>
            {
                col.enabled = false;
            });
            return true;
        }
        /// <summary>
        /// Asset type of the first character option whose prefab name matches.
        /// </summary>
        private AssetType GetTypeByName(string name)
        {
            var type = _settings.characterOptions.FirstOrDefault(option => option.Value.Item1 == name).Value.Item2;
            if (type.IsNull())
                UnityEngine.Debug.LogError("Could not obtain character type for prefab: " + name);
            return type;
        }


        /// <summary>
        /// Activates a follower after its delay. It is hidden, reset to the first node and then
        /// shown according to isCharacterVisible.
        /// </summary>
        private IEnumerator<float> DelayedActivate(float delay, FreeRouteCharacter character)
        {
            yield return CoroutineUtils.WaitForSeconds(delay);

            SetCharacterVisible(false, character);

            ResetCharacter(character);
            SetCharacterVisible(isCharacterVisible, character);
        }
        /// <summary>
        /// Picks a random traffic vehicle id from the trucks, trucks-and-cars or (for any other
        /// value) cars list, and returns the bundle asset name of that vehicle's model with "_TM"
        /// appended.
        /// </summary>
        private string GetRandomEntityNameByType(RandomVehicleList randomizationList)
        {
            var trafficVehicleIdList = randomizationList == RandomVehicleList.trucks ? _settings.trucks :
                randomizationList == RandomVehicleList.trucksAndCars ? _settings.trucksAndCars :
                _settings.cars;
            var count = trafficVehicleIdList.Count;
            var randomIndex = UnityEngine.Random.Range(0, count);
            TrafficVehicleInfo.Id randomId = trafficVehicleIdList[randomIndex];
            var vehicleEntity = _settings.vehicleEntities.trafficVehicles.FirstOrDefault(el => el.Id == randomId);

            return vehicleEntity.Model3DPrefab.assetNameInBundle + "_TM";
        }
        /// <summary>
        /// Random option of the given type, excluding the two named prefabs.
        /// </summary>
        public string GetRandomEntityNameByType(AssetType type)
        {
            var predicate = new Func<Tuple<string, AssetType>, bool>(tuple => tuple.Item2 == type && tuple.Item1 != "NPC_Cyclist_Exclusive_PF" && tuple.Item1 != "NPC_Scooter_PF");
            var entities = _settings.characterOptions.Values.Where(predicate).ToList();
            var count = entities.Count;
            var randomIndex = UnityEngine.Random.Range(0, count);
            return entities[randomIndex].Item1;
        }
        /// <summary>
        /// The choice depends on whether the main character is a vehicle: vehicles use the
        /// randomize list and others use the type.
        /// </summary>
        public string GetRandomEntityName(AssetType type, RandomVehicleList randomizationList = RandomVehicleList.trucksAndCars)
        {
            return !character.isVehicle ? GetRandomEntityNameByType(type) : GetRandomEntityNameByType(randomizationList);
        }
        private Vector3 GetPointOnPath(Transform[] path, float percent)
        {
            return iTween.PointOnPath(path, percent);
        }
        /// <summary>
        /// Cumulative sum of array[0] through array[node].
        /// </summary>
        private float SumOfElementsUntilSelfNodeIncluded(float[] array, int node)
        {
            var sum = 0f;
            for (int i = 0; i < node + 1; i++) sum = sum + array[i];
            return sum;
        }
        /// <summary>
        /// First node whose cumulative fraction reaches pathPos. With fractions 0.3, 0.5, 0.2: 0.2
        /// and 0.3 give 0, 0.31 gives 1 and 0.9 gives 2.
        /// </summary>
        private int GetCurrentNode(float pathPos)
        {
            var node = 0;
            for (; pathPos > SumOfElementsUntilSelfNodeIncluded(_routePartialPercents, node); node++) ;
            return node;
        }
        /// <summary>
        /// Returns a character to the first node with zeroed motion. Its starting speed is the
        /// first node's forced speed when set, otherwise the route's initial speed, and it faces
        /// the stored start direction, reversed when node 0 runs backwards. Outside Training
        /// Manager mode a visible route also respawns it through transform sync. Vehicles clear
        /// their tilt tracking and wheel direction.
        /// </summary>
        private void ResetCharacter(FreeRouteCharacter? character)
        {
            character.speed = Vector3.zero;
            character.accel = Vector3.zero;
            character.transform.position = routeData.nodes[0].NodePos;
            if (!simMode.IsTrainingManagerMode() && isCharacterVisible) character.transformSync.Respawn(routeData.nodes[0].NodePos, character.transform.rotation, 0);

            character.speed = routeData.nodes[0].ForceVehicleSpeed ?
                character.transform.forward * routeData.nodes[0].forcedSpeed :
                character.transform.forward * routeData.initialSpeed;
            var sign = routeData.nodes[0].Backwards ? -1 : 1;
            character.transform.rotation = Quaternion.LookRotation(sign * _initDir);
            character.distanceTraveled = 0f;
            character.pathPosition = 0f;
            character.firstLookAt = false;
            if (character.isVehicle)
            {
                character.lastYRot = character.transform.rotation.eulerAngles.y;
                character.accumPitch = 0f;
                character.prevHorizForward = character.transform.forward;
                character.prevHorizForward.y = 0f;
                character.WheelsDirReset();
            }
            character.isDecelerating = false;
            character.isStopped = false;
        }
        /// <summary>
        /// Order matters: the movement step sets _currentNode and the speed that the delta step
        /// reads.
        /// </summary>
        private void UpdateMovement(FreeRouteCharacter character)
        {
            UpdateCharacterMovement(character);
            UpdateDeltaPath(character);
            character.pathPosition += character.deltaPath;
        }
        /// <summary>
        /// Applies the current node's rules to the character's speed. Net acceleration is
        /// acceleration minus brake intensity, so brake 3 with acceleration 1 gives −2, which
        /// counts as decelerating. A forced speed replaces the speed; otherwise the speed is
        /// integrated over the frame and capped just under the node's maximum.
        /// </summary>
        private void UpdateCharacterMovement(FreeRouteCharacter character)
        {
            _currentNode = GetCurrentNode((character.distanceTraveled / _pathLength) % 1f);

            character.isDecelerating =
                (-1f * routeData.nodes[_currentNode].BrakeIntensity) +
                (routeData.nodes[_currentNode].AccelerationInms2) < 0f;

            if (!routeData.nodes[_currentNode].ForceVehicleSpeed)
            {
                // Acceleration applies while moving faster than 0.1, at the very start, or when
                // the node accelerates; otherwise a nearly still character is held at rest.
                if (character.speed.magnitude > 0.1f ||
                    iTween.nearlyEqualFloats(character.pathPosition, 0f, 0.01f) ||
                    routeData.nodes[_currentNode].AccelerationInms2 != 0f)
                {
                    character.accel = character.transform.forward *
                        ((-1f * routeData.nodes[_currentNode].BrakeIntensity) +
                        routeData.nodes[_currentNode].AccelerationInms2);
                    character.accelSign = Math.Sign(Vector3.Dot(character.accel, character.transform.forward));
                }
                else
                {
                    character.accel = Vector3.zero;
                    character.speed = Vector3.zero;
                }
            }
            var prevSpeed = character.speed;
            // The speed is re-aimed along the current facing, keeping its magnitude.
            character.speed = character.transform.forward * character.speed.magnitude;

            if (character.pathPosition == 0f)
                character.speed = character.transform.forward * routeData.initialSpeed;

            if (routeData.nodes[_currentNode].ForceVehicleSpeed)
                character.speed = character.transform.forward * routeData.nodes[_currentNode].forcedSpeed;

            if (character.speed.magnitude <= routeData.nodes[_currentNode].MaxSpeed &&
                !routeData.nodes[_currentNode].ForceVehicleSpeed)
            {
                // A previous velocity pointing opposite the facing means braking pushed the speed
                // through zero last frame, so the character is marked stopped and halted instead
                // of reversing.
                if (character.isDecelerating &&
                    iTween.nearlyEqualFloats(Vector3.Dot(prevSpeed, character.transform.forward) / (prevSpeed.magnitude * 1f), -1f, 0.01f))
                {
                    character.isStopped = true;
                    Stop(character);
                    return;
                }
                else character.speed = character.speed + (character.accel * Time.deltaTime);
            }
            else if (character.speed.magnitude > routeData.nodes[_currentNode].MaxSpeed &&
                !routeData.nodes[_currentNode].ForceVehicleSpeed)
            {
                // Over the limit, the speed is set just below the maximum: a maximum of 10 with a
                // speed of 12 gives 9.9.
                character.speed =
                    Vector3.Normalize(character.speed) *
                    (routeData.nodes[_currentNode].MaxSpeed - 0.1f);
            }
        }
        /// <summary>
        /// Converts the speed into a path-fraction step. Equal fraction steps do not cover equal
        /// distances on the floor curve, so the naive step is scaled by the intended distance over
        /// the distance it actually covers. With a path length of 100, 10 m/s and 0.1 s, the naive
        /// step is 0.01; if it covers 0.8 m the ratio is 1.25 and the step becomes 0.0125.
        /// </summary>
        private void UpdateDeltaPath(FreeRouteCharacter character)
        {
            float speed = routeData.nodes[_currentNode].ForceVehicleSpeed ? routeData.nodes[_currentNode].forcedSpeed / _pathLength :
                character.speed.magnitude / _pathLength;
            if (speed != 0)
            {
                float speedUnitPerSec = _pathLength * speed;
                var currDeltaPath = speed * Time.deltaTime;
                var deltaPath_point = iTween.PointOnPath(floorPath, character.pathPosition + currDeltaPath);
                var pathPosition_point = iTween.PointOnPath(floorPath, character.pathPosition);
                float speedMetersPerSec = Vector3.Magnitude(deltaPath_point - pathPosition_point) / Time.deltaTime;
                float distanceSpeedRatio = speedUnitPerSec / speedMetersPerSec;
                character.deltaPath = (currDeltaPath) * distanceSpeedRatio;
            }
            else
            {
                character.deltaPath = 0;
            }
        }
        /// <summary>
        /// Sets the shared floor position and look target for this frame. Inside the path the
        /// target lies 2% ahead, or behind when the node runs backwards. Near the end it is
        /// extrapolated along the direction of the last stretch. Near the start the first frame of
        /// a run uses the stored start direction, and later frames use the point at 2% or the path
        /// start.
        /// </summary>
        private void FindFloorAndRotation(FreeRouteCharacter character)
        {
            // Exactly 1 is kept so the end point is not wrapped back to the start.
            var pathPosition = character.pathPosition != 1 ? character.pathPosition % 1f : 1f;
            _floorPosition = iTween.PointOnPath(floorPath, pathPosition);
            var lookAheadMul = routeData.nodes[_currentNode].Backwards ? -1 : 1;
            if (pathPosition - _lookAheadAmount >= 0 && pathPosition + _lookAheadAmount <= 1)
            {
                _lookTarget = iTween.PointOnPath(floorPath, pathPosition + (_lookAheadAmount * lookAheadMul));
            }
            else if (pathPosition + _lookAheadAmount > 1)
            {
                Vector3 offset = Vector3.Normalize(iTween.PointOnPath(floorPath, 1f) - iTween.PointOnPath(floorPath, pathPosition - _lookAheadAmount));
                _lookTarget = iTween.PointOnPath(floorPath, pathPosition) + offset * _lookAheadAmount * lookAheadMul;
            }
            if (pathPosition - _lookAheadAmount < 0 && character.pathPosition < 1)
            {
                if (!character.firstLookAt)
                {
                    _lookTarget = _floorPosition + (_initDir * _lookAheadAmount * lookAheadMul);
                    character.firstLookAt = true;
                }
                else _lookTarget = lookAheadMul == 1 ? iTween.PointOnPath(floorPath, _lookAheadAmount) : iTween.PointOnPath(floorPath, 0);
            }
        }

        /// <summary>
        /// Per-frame step for one character, run while playing or while followers update. It moves
        /// the character, sets vehicle lights from the current node (brake lights whenever brake
        /// intensity is above 0), wraps or ends the run at the path end, then puts the character on
        /// the floor and turns it toward the look target.
        /// </summary>
        void CharacterUpdate(FreeRouteCharacter character)
        {
            if (_isPlaying || extraCharsNeedUpdate)
            {
                character.distanceTraveled = iTween.getPartialPathLength(floorPath, character.pathPosition);
                UpdateMovement(character);

                if (character.isVehicle)
                {
                    character.lights = routeData.nodes[_currentNode].Lights;
                    if (routeData.nodes[_currentNode].BrakeIntensity > 0f) character.BrakingLightsOn();
                    else character.BrakingLightsOff();

                    character.lightsOption = (LightsOption)routeData.nodes[_currentNode].BlinkerLights;
                }

                var characterResetted = false;

                if (routeData.loop)
                {
                    // A looping route re-places the character behind the first node, turns it
                    // round when node 0 runs backwards and restores the start speed. Pending
                    // delayed follower activations are cancelled.
                    if (character.pathPosition > 1f)
                    {
                        character.pathPosition = 0f;
                        character.distanceTraveled = 0f;
                        SetCharacterInitPosAndRot(character);

                        if (routeData.nodes[0].Backwards == true)
                            character.transform.rotation = Quaternion.LookRotation(-character.transform.forward);

                        character.speed = routeData.nodes[0].ForceVehicleSpeed ?
                            character.transform.forward * routeData.nodes[0].forcedSpeed :
                            character.transform.forward * routeData.initialSpeed;
                        if (extraChars != null) coroutineService.StopAllCoroutines(this); ;
                    }
                    else if (character.pathPosition < 0.0f) character.pathPosition += 1f;
                }
                else
                {
                    // A one-shot route clamps at the end and stops. In Training Manager mode the
                    // route's line is shown again.
                    if (character.pathPosition > 1f)
                    {
                        character.pathPosition = 1f;
                        // Only for the main character while followers update, this skips floor
                        // placement and facing for the frame.
                        if (extraCharsNeedUpdate) characterResetted = (character == this.character);
                        Stop(character);

                        if (simMode.IsTrainingManagerMode()) _frManager.SetRouteLineRendererEnabled(this, true);
                    }
                }
                if (!characterResetted)
                {
                    FindFloorAndRotation(character);
                    character.Move(_floorPosition, routeData.nodes[_currentNode].Backwards, IsPlaying || extraCharsNeedUpdate);
                    character.transform.LookAt(_lookTarget);
                }

                // Outside Training Manager mode, an active character at the start is respawned at
                // the first node through transform sync.
                if (character.pathPosition == 0f && character.gameObject.activeInHierarchy && !simMode.IsTrainingManagerMode())
                    character.transformSync.Respawn(routeData.nodes[0].NodePos, character.transform.rotation, 0);
            }
        }


    }

}
