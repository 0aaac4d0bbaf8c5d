using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using UnityEngine.Events;
using UnityEngine.UI;
using TellaDor.SimulatorModes;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using UnityEngine.Networking;
using Zenject;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace RouteCreator
{
	/// <summary>
	/// The class used to created the circuit lines
	/// </summary>
	public partial class CircuitLineController : IXmlSerializable
	{
		/// The route controller, used to cache the map containing all the routes
		[Inject(Optional = true)]
		private TrainingManagerEditorCircuitLinesManager _lineManager;
		/// The circuit line factory used to instance a circuit route
		[Inject(Optional = true)]
		private CircuitLineRenderer.CircuitLineRendererFactory _lineRenderFactory;
		/// TM scene service
		[Inject(Optional = true)]
		protected ITrainingManagerEditorSceneService _tmSceneService;
		/// The injected settings made on the installer
		[Inject]
		private CircuitLinesInstaller.CircuitLineSettings _settings;
		[Inject]
		public IGameObjectCreationService _goCreationService;
		/// The simulator mode
		[Inject]
		private ISimulatorModes simMode;
		/// The route data
		private TmCircuitLine _lineData;
		private float pathPosition;
		// used to raycast object points
		private RaycastHit hit = new RaycastHit();
		private RaycastHit hit2 = new RaycastHit();
		private float pathLength;
		private float pathStraightRouteLength;
		private bool _nodesInserted;
		private float _deltaPath;
		private float rayLength = 32f;
		private bool _editionStatus;
		private float[] _routePartialPaths;
		private float[] _routePartialPercents;
		private int _groundLayerMask;
		public bool _isClosed;
		public float _rayCastMaxLenght;
		public bool _isRouteSetFromSerialized;
		private Mesh _mesh;

		public NetworkInstanceId networkId;

		/// <summary>
		///  Editing the route should be disabled when creating a new one.
		/// </summary>
		public bool EditionStatus
		{
			get { return _editionStatus; }
			set
			{
				_editionStatus = value;
				if (!_editionStatus)
				{
					OnLineClosed();
				}
			}
		}

		public int CurrentNode { get; private set; }

		/// <summary>
		/// Route data
		/// </summary>
		public TmCircuitLine lineData
		{
			get { return _lineData; }
			set { _lineData = value; }
		}

		/// <summary>
		/// Gets the point of the road on the floor wil raycast. False when a point has no ground below it.
		/// </summary>
		private bool SetFloorPath()
		{
			var roadPointsNoDuplicates = iTween.getPathPoints(lineData.lineRendererPath);
			var floorGaps = new List<float>();
			var floorPoints = new List<Vector3>();
			// the height above the path point where the ray starts
			var offset = 1;
			RaycastHit hit;
			var pointOnFloor = Vector3.zero;
			rayLength = 32;

			// Terrain colliders that are disabled are switched on for the raycasts and switched
			// off again on every exit path; a collider left on here would stay on after this call.
			Collider[] terrainColliders = Resources.FindObjectsOfTypeAll(typeof(TerrainCollider)) as Collider[];
			List<Collider> switchedOnColliders = new List<Collider>();

			foreach (var item in terrainColliders)
			{
				if (!item.enabled)
				{
					item.enabled = true;
					switchedOnColliders.Add(item);
				}
			}

			foreach (var point in roadPointsNoDuplicates)
			{
				// starts the raycast with the default ray lenght
				var raycastFound = Physics.Raycast(point + Vector3.up * offset, -Vector3.up,
																		out hit, rayLength, _groundLayerMask);
				if (raycastFound)
				{
					pointOnFloor = hit.point;
				}
				// if point doesn't have a ground collider
				if (!raycastFound)
				{
					// On a miss, offset and ray length both double each pass, so the ray starts
					// higher and reaches further. Starting from 1 and 32 the ray length runs 64,
					// 128, 256, 512, 1024, and the loop stops once it reaches 1000 or more.
					while (true)
					{
						// doubles the ray lenght and the offset until the ground is hit
						offset *= 2;
						rayLength *= 2;
						raycastFound = Physics.Raycast(point + Vector3.up * offset, -Vector3.up,
																			out hit, rayLength, _groundLayerMask);
						if (raycastFound || !(offset < rayLength) || !(rayLength < 1000))
						{
							break;
						}
					}
					// One unreachable point aborts the whole projection, so _floorPath and
					// lineData.floorPoints keep whatever they held before this call.
					if (!raycastFound)
					{
						Debug.LogError("Raycast did not hit for point " + point);
						switchedOnColliders.ForEach(col => col.enabled = false);
						return false;
					}
					pointOnFloor = hit.point;
				}
				// This is the vertical gap between the path point and its ground hit. The largest
				// gap, plus the final offset, becomes _rayCastMaxLenght.
				var floorGap = Vector3.Magnitude(point - pointOnFloor);
				floorGaps.Add(floorGap);
				floorPoints.Add(pointOnFloor);
			}
			lineData.floorPoints = floorPoints;
			_floorPath = floorPoints.ToArray();
			// Max() throws on an empty sequence, so the line path needs at least one point by this
			// stage.
			_rayCastMaxLenght = floorGaps.Max() + offset;
			switchedOnColliders.ForEach(col => col.enabled = false);
			return true;
		}

		/// <summary>
		/// This is a self-check of iTween's length helpers against the cached partial arrays. It is
		/// true only when every check passes, and it needs OnLineClosed to have filled
		/// _routePartialPaths and _routePartialPercents first.
		/// </summary>
		private bool iTweenMethodsDebug()
		{
			var segmentLengths = new List<float>();
			var iTweenPathDistancesOk = true;
			// this is a check that should be ok typically, maybe this check can be useful in the
			//  nearest node function
			for (var i = 1; i < lineData.controlPath.Length; i++)
			{
				var path = iTween.getPartialPathLength(lineData.lineRendererPath, lineData.controlPath[i].position);
				var lastPath = iTween.getPartialPathLength(lineData.lineRendererPath, lineData.controlPath[i - 1].position);
				var pathDiff = path - lastPath;
				segmentLengths.Add(pathDiff);
				if (lastPath > path && iTweenPathDistancesOk) { iTweenPathDistancesOk = false; }
			}
			var partialPercentsSumToOne = Math.Abs(_routePartialPercents.ToList().Sum() - 1f) < 0.001;
			var pathLengthsMatch = (_nodesInserted || iTween.PathLength(lineData.controlPath) == iTween.PathLength(lineData.lineRendererPath));
			// Exact float equality is used here, so any rounding difference makes this check
			// false.
			var partialPathsSumEqualTotalPath = _routePartialPaths.ToList().Sum() == pathLength;
			var partialPathsMatch = false;
			var index = 0;
			foreach (var item in segmentLengths)
			{
				if (item != _routePartialPaths[index])
				{
					partialPathsMatch = false;
					break;
				}
				else
				{
					partialPathsMatch = true;
				}
				index++;
			}
			List<bool> checks = new List<bool> { partialPercentsSumToOne, partialPathsMatch,
																						partialPathsSumEqualTotalPath,pathLengthsMatch, iTweenPathDistancesOk };
			return !checks.Contains(false);

		}

		/// <summary>
		/// Things to call when the route line is completely defined.
		/// </summary>
		public void OnLineClosed()
		{
			// A line loaded from XML reuses its stored floor points and casts no rays. Every other
			// line is projected onto the ground again.
			if (_isRouteSetFromSerialized)
			{
				_floorPath = lineData.floorPoints.ToArray();
			}

			else
			{
				_floorPath = new Vector3[iTween.getPathPoints(lineData.lineRendererPath).Length];
				// A point with no ground below it leaves the line unprojected: nothing is measured or drawn.
				if (!SetFloorPath())
				{
					return;
				}
			}



			// With fewer than two nodes there is no segment, so lengths are not computed, nothing
			// is drawn and _isClosed stays false.
			if (lineData.nodes.nodeCount < 2)
			{
				return;
			}
			pathLength = iTween.PathLength(_floorPath);
			pathStraightRouteLength = iTween.PathStraightRouteLength(lineData.controlPath);
			_nodesInserted = lineData.nodes.NodesInserted();
			// Once nodes have been inserted, partial lengths are measured along the projected
			// floor path and no longer along the control transforms alone.
			_routePartialPaths = _nodesInserted ? iTween.PathPartialLengths(lineData.controlPath, _floorPath) :
					iTween.PathPartialLengths(lineData.controlPath);
			_routePartialPercents = _nodesInserted ? iTween.PathPartialPercents(lineData.controlPath, _floorPath) :
	iTween.PathPartialPercents(lineData.controlPath);

			if (simMode.IsTrainingManagerMode())
			{
				// updates node text
				lineData.nodes.ForEach(node => node.SetNodeUITransform());
				LineRendererTMModeSet();

				//nodes should get destroyed after distance text line render initialize,
				// not scalabe, iterates n + n
				lineData.nodes.ForEach(node => node.SetNodeSprites());
			}
			else if (simMode.IsSimulationMode())
			{
				LineRendererSimulationModeSet();
			}

			//distances should get activated after distance text line render initialize ,not scalabe, iterates n + n
			if (simMode.IsTrainingManagerMode())
			{
				_lineManager.DestroyDistanceToNextNodeCanvas();
			}
			_isClosed = true;
		}

		/// <summary>
		/// Initialize your instance
		/// </summary>
		public void Initialize()
		{
			// The training-manager editor takes its ground mask from the manager and creates the
			// mesh that the editor collider is baked into. Other modes build the mask from the
			// three named ground layers.
			if (simMode.IsTrainingManagerMode())
			{
				_groundLayerMask = _lineManager.groundLayerMask;
				_mesh = new Mesh();
				return;
			}

			var basicGround = 1 << LayerMask.NameToLayer("P_Ground");
			var sandTerrain = 1 << LayerMask.NameToLayer("P_SandTerrain");
			var ground = 1 << LayerMask.NameToLayer("P_GroundTerrain");
			_groundLayerMask = basicGround | sandTerrain | ground;
		}

		/// <summary>
		/// Inject to populate properties
		/// </summary>
		[Inject]
		public CircuitLineController(Vector3 initPos)
		{
			rayLength = 32f;
		}

		/// <summary>
		/// Initializes a new empty instance of the <see cref="CircuitLineController"/> class.
		/// </summary>
		public CircuitLineController()
		{
		}

		/// <summary>
		/// Init a new empty created route by creating the control nodes
		/// </summary>
		public void InitCreatedFromFactoryCircuitLine(Vector3 initPos)
		{
			// enables clicks and node creation
			EditionStatus = true;
			// random id
			var tempLineUniqueId = System.Guid.NewGuid().GetHashCode();
			lineData = new TmCircuitLine(initPos, tempLineUniqueId, _lineManager.GetAvailableLineNameId());

			// EditionStatus must already be true here, or CreateCircuitLineNode returns without
			// adding the node and nodes[0] below fails.
			CreateCircuitLineNode(initPos);

			_lineManager._selectedNode = _lineData.nodes[0];
			Initialize();
		}

		/// <summary>
		/// Creates a route node.
		/// </summary>
		/// <param name="pos">The position of the node.</param>
		public void CreateCircuitLineNode(Vector3 pos)
		{
			if (!EditionStatus)
			{
				return;
			}
			// The new node's id is the node count before it is added, so ids run 0..n-1 in
			// creation order.
			var nodeId = lineData.nodes.nodeCount;
			var lineId = lineData.Id;
			var node = _nodeFactory.Create(pos, nodeId, lineId);
			node.transform.position = pos;
			node.Nodepos = pos;
			node.name = "tmCircuitLineNode_" + nodeId + "_fromLine_" + lineId;

			lineData.nodes.Add(node);
			// the canvas node isn't the spirite node thingy
			node.DistancePanelInstantiate();
		}

		/// <summary>
		/// Rebuilds a node from serialized settings. The name prefix shows whether the node belongs
		/// to the drawn path or was inserted.
		/// </summary>
		public void InitializeCircuitLineNode(Vector3 pos, int nodeId, int routeId, Settings serializedNode)
		{
			if (!EditionStatus)
			{
				return;
			}
			var node = _nodeFactory.Create(pos, nodeId, routeId);
			node.transform.position = pos;
			if (serializedNode.IsPartOfLineRenderPath)
			{
				node.name = "tmCircuitLineNode_" + serializedNode.Id + "_fromLine_" + lineData.Id;
			}
			else
			{
				node.name = "InsertedNode_" + serializedNode.Id + "_fromLine_" + lineData.Id;
			}

			node.Settings = serializedNode;
			lineData.nodes.Add(node);
		}

		/// <summary>
		/// ITween method used to draw the routes.
		/// </summary>
		public void OnDrawGizmos()
		{
			if (ObjectUtil.IsNotNull(lineData.controlPath))
			{
				iTween.DrawPath(lineData.lineRendererPath, Color.blue);
			}

			if (ObjectUtil.IsNotNull(_floorPath) && _floorPath.Length != 0)
			{
				iTween.DrawPath(_floorPath, Color.green);
			}
		}

		private Vector3 GetPointOnPath(Transform[] path, float percent)
		{
			return iTween.PointOnPath(path, percent);
		}

		/// <summary>
		/// Sums the elements until and including the node.
		/// </summary>
		/// <returns>The elements until self node included.</returns>
		/// <param name="array">Array.</param>
		/// <param name="node">Node.</param>
		private float SumOfElementsUntilSelfNodeIncluded(float[] array, int node)
		{
			float sum = 0f;

			// Inclusive sum: with partial percents {0.25, 0.5, 0.25} and node = 1, the result is
			// 0.75.
			for (var i = 0; i <= node; i++)
			{
				sum += array[i];
			}

			return sum;
		}

		/// <summary>
		/// Gets the index of the current node.
		/// </summary>
		/// <returns>The index of the current node.</returns>
		/// <param name="pathPos">The normalized position on the path, the route finished = 1</param>
		private int GetCurrentNode(float pathPos)
		{
			// Returns the first node whose cumulative percent reaches pathPos. With {0.25, 0.5,
			// 0.25}, a pathPos of 0.3 returns 1. A pathPos above the total runs past the end of
			// the array.
			var node = 0;
			// check progress in percent
			while (pathPos > SumOfElementsUntilSelfNodeIncluded(_routePartialPercents, node))
			{
				node++;
			}
			return node;
		}
		/// <summary>
		///  Serialization Reading 
		/// </summary>
		/// <param name="reader">Reader.</param>

		public void ReadXml(XmlReader reader)
		{
			// The wrapper element is consumed around the nested CircuitLineData element. WriteXml
			// writes only the nested element, because XmlSerializer writes the wrapper itself.
			reader.ReadStartElement();

			var root = new XmlRootAttribute("CircuitLineData");
			var serializer = new XmlSerializer(typeof(TmCircuitLine), root);
			lineData = (TmCircuitLine)serializer.Deserialize(reader);
			reader.ReadEndElement();
		}
		/// <summary>
		/// Serialization writing
		/// </summary>
		/// <param name="writer">Writer.</param>
		public void WriteXml(XmlWriter writer)
		{
			var root = new XmlRootAttribute("CircuitLineData");
			var serializer = new XmlSerializer(typeof(TmCircuitLine), root);
			serializer.Serialize(writer, lineData);
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Resets the node ids.
		/// </summary>
		public void NodeIdsReset()
		{
			// Ids are renumbered to match list positions after any insert or removal, and the
			// object names are rebuilt from the new ids.
			for (var i = 0; i < lineData.nodes.nodeCount; i++)
			{
				lineData.nodes[i].Id = i;
				var nodeObj = lineData.nodes[i].gameObject;
				nodeObj.name = lineData.nodes[i].IsPartOfLineRenderPath ?
								"tmFreeRouteNode_" + i + "_fromRoute_" + lineData.Id :
								"InsertedNode_" + i + "_fromRoute_" + lineData.Id;
			}
		}
		/// <summary>
		/// Creates the route line renderer.
		/// </summary>
		public void LineRendererTMModeSet()
		{
			// One renderer is kept per line id in the manager, so calling this again for the same
			// line reuses and updates the existing renderer.
			if (!_lineManager._lineRenderers.ContainsKey(lineData.Id))
			{
				// spawns the circuit line renderer
				_lineManager._lineRenderers[lineData.Id] = _lineRenderFactory.Create();
				var gameObject = _lineManager._lineRenderers[lineData.Id].gameObject;
				gameObject.name = gameObject.name + "_Route_" + lineData.Id;
			}

			// cache of the line renderer
			var lineRenderer = _lineManager._lineRenderers[lineData.Id]._unityEngineLineRender;
			// sets the material color
			lineRenderer.material = _settings.TMModeMaterial;
			lineRenderer.material.color = lineData.LineColor;
			// gets the line width from the serialized data, -1 means unset(creating a new track)
			if (lineData.LineWidth == -1f)
			{
				lineData.LineWidth = _settings.defaultLineWidth;
			}
			// sets the line width
			lineRenderer.startWidth = lineData.LineWidth;
			lineRenderer.endWidth = lineData.LineWidth;
			// cache of the mesh collider
			var meshCollider = _lineManager._lineRenderers[lineData.Id]._meshCollider;
			// sets the floor path on the circuit line renderer
			lineRenderer.positionCount = _floorPath.Length;
			lineRenderer.SetPositions(_floorPath);
			// creates the circuit mesh collider
			lineRenderer.BakeMesh(_mesh, _lineManager._cam);
			// sets the mesh collider
			meshCollider.sharedMesh = _mesh;
		}
		///<summary>
		/// Sets up the line renderer spawned in simulation mode.
		/// </summary>
		private void OnLineRendererSpawned(GameObject spawned)
		{
			var createdCircuitLineRenderer = spawned.GetComponent<CircuitLineRenderer>();
			networkId = createdCircuitLineRenderer.GetComponent<NetworkIdentity>().netId;
			var lineRenderer = createdCircuitLineRenderer._unityEngineLineRender;
			// sim mode
			lineRenderer.alignment = LineAlignment.TransformZ;
			lineRenderer.material = _settings.SimModeMaterial;
			lineRenderer.startWidth = lineData.LineWidth;
			lineRenderer.endWidth = lineData.LineWidth;
			// The path is raised in place, so _floorPath itself stays lifted by
			// lineHeightInSimMode after this runs.
			for (var i = 0; i < _floorPath.Length; i++)
			{
				_floorPath[i].y += _settings.lineHeightInSimMode;
			}
			lineRenderer.positionCount = _floorPath.Length;
			lineRenderer.SetPositions(_floorPath);
			lineRenderer.material.color = lineData.LineColor;
		}

		private void LineRendererSimulationModeSet()
		{
			var prefabKey = _settings.circuitLineRenderer.gameObject.name;
			_goCreationService.GetEntity(
							prefabKey,
							loadedObject =>
							{
								_goCreationService.NetCreate(
										loadedObject,
										spawned =>
										{
											OnLineRendererSpawned(spawned);
										});
							});
		}

		/// <summary>
		/// Sets the route on mouse drag from another object.
		/// </summary>
		/// <param name="pathPoints">Distance points.</param>
		/// <param name="lineWidth">Line width.</param>
		/// <param name="lineColor">Line color.</param>
		public void SetLineFromOutside(Vector3[] pathPoints, float lineWidth, Color lineColor)
		{
			// spawns the circuit line renderer
			var createdCircuitLineRenderer = _lineRenderFactory.Create();
			var lineRenderer = createdCircuitLineRenderer._unityEngineLineRender;
			// sim mode
			lineRenderer.alignment = LineAlignment.TransformZ;
			lineRenderer.material = _settings.SimModeMaterial;
			// sets the floor path on the circuit line renderer
			lineRenderer.positionCount = pathPoints.Length;
			// The caller's array is changed in place and then kept as _floorPath.
			for (var i = 0; i < pathPoints.Length; i++)
			{
				pathPoints[i].y += _settings.lineHeightInSimMode;
			}
			_floorPath = pathPoints;
			// now set path
			lineRenderer.SetPositions(pathPoints);
			lineRenderer.startWidth = lineWidth;
			lineRenderer.endWidth = lineWidth;
			lineRenderer.material.color = lineColor;
		}

		/// <summary>
		/// The nearest distance point compared to the ray cast hit point
		/// </summary>
		/// <returns>The nearest <see cref="Vector3"/></returns>
		/// <param name="rayCastHitPoint">Ray cast hit point.</param>
		private Vector3 GetNearestPathPoint(Vector3 rayCastHitPoint)
		{
			// Keyed by position, so duplicate floor points collapse into one entry. Aggregate
			// throws if _floorPath is empty.
			var distancesToPoint = new Dictionary<Vector3, float>();
			_floorPath.ToList().ForEach(point => distancesToPoint[point] = Vector3.SqrMagnitude(point - rayCastHitPoint));
			return distancesToPoint.Aggregate((l, r) => l.Value < r.Value ? l : r).Key;
		}

		/// <summary>
		/// Gets the node from control path which created the ray cast hit point
		/// </summary>
		/// <returns>The neighbor node.</returns>
		/// <param name="clickedPoint">Clicked point.</param>
		private Tuple<int, int> GetNeighborNodeIndexes(Vector3 clickedPoint)
		{
			var nearestPathPos = GetNearestPathPoint(clickedPoint);
			// A click nearest to an existing control node position inserts nothing, and (-1, -1)
			// is returned.
			if (lineData.controlPath.Select(element => element.position).Contains(nearestPathPos))
			{
				return new Tuple<int, int>(-1, -1);
			}
			// percentatge of the line at the clicked point
			var percentageOfPath = iTween.getPathPointPercent(_floorPath, nearestPathPos);
			// acum sum of the percentatges will take the base per line percentatge
			var acumPathPercent = 0f;
			var acumPercentArr = new List<float>();
			foreach (var elem in _routePartialPercents.ToList())
			{
				acumPathPercent += elem;
				acumPercentArr.Add(acumPathPercent);
			}

			int indexA;
			int indexB;
			indexA = -1;
			indexB = -1;
			// Before the first cumulative percent, the pair (1, 2) is chosen. After the final -1,
			// that becomes (0, 1), the first segment.
			if (percentageOfPath > 0 & percentageOfPath < acumPercentArr.ElementAt(0))
			{
				indexA = 1;
				indexB = 2;
			}
			else
			{
				for (var i = 0; i < acumPercentArr.Count() - 1; i++)
				{
					if (acumPercentArr.ElementAt(i) < percentageOfPath
							&& percentageOfPath < acumPercentArr.ElementAt(i + 1))
					{
						// Falling between cumulative i and i+1 gives indexA = i + 2, which after
						// the final -1 becomes (i+1, i+2).
						indexA = i + 2;
						indexB = indexA + 1;
						break;
					}
				}
			}
			if (indexA == -1 || indexB == -1)
			{
				Debug.LogError("Neighbor index find in path error");
				return new Tuple<int, int>(-1, -1);
			}
			return new Tuple<int, int>(indexA - 1, indexB - 1);
		}

		public void DebugLogNearestPointAndPercentage(Vector3 point)
		{
			var nearestPathPos = GetNearestPathPoint(point);
			Debug.LogError(iTween.getPathPointPercent(lineData.controlPath, nearestPathPos).ToString());
		}

		/// <summary>
		/// Inserts a node in point.
		/// </summary>
		/// <param name="clickedPoint">Clicked point.</param>
		public void InsertNodeInPoint(Vector3 clickedPoint)
		{
			if (!EditionStatus)
			{
				return;
			}
			var neighborNodes = GetNeighborNodeIndexes(clickedPoint);
			if (neighborNodes.Equals(new Tuple<int, int>(-1, -1)))
			{
				return;
			}
			var nodeId = neighborNodes.Item2;
			var lineId = lineData.Id;
			var nearestPathPos = GetNearestPathPoint(clickedPoint);
			var node = _nodeFactory.Create(nearestPathPos, nodeId, lineId);
			node.transform.position = nearestPathPos;
			node.IsPartOfLineRenderPath = false;
			// The new node is placed at the second neighbour's index, so it ends up between the
			// two neighbours. It is marked as not part of the line render path.
			lineData.nodes.Insert(neighborNodes.Item2, node);
			NodeIdsReset();
		}
		/// <summary>
		/// Deletes the node in the specified point.
		/// </summary>
		/// <param name="node">Node.</param>
		public void DeleteNode(TmCircuitLineNode node)
		{
			if (node.IsTheFirst())
			{
				lineData.nodes.Find(nodeElement => nodeElement.Id == 1);
			}
			lineData.nodes.Remove(node);
			NodeIdsReset();
		}

	}
}
