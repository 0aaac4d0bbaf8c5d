/*
 * Keeps the editor's free routes in sync with the exercise they belong to, and turns user edits
 * into changes on each route's controller and its data. Zenject calls Construct first, which takes
 * the exercise's route list and registers this manager on the global service. Initialize then
 * injects and initializes each route and loads the text of its first script. InitializeInScene
 * rebuilds nodes, characters and extra entities from the serialized settings. Each frame, Update
 * plays the active routes, commits dragged nodes when the mouse is released, and redraws route
 * lines once the camera stops. Per-node setters find the selected node's id by parsing its
 * GameObject name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MojoSharp.IO;
using MojoSharp.Parseator.Report;
using RouteCreator;
using TellaDor.Interfaces.Aws;
using TellaDor.Interfaces.Generic;
using TellaDor.Interfaces.LocalizationService;
using TellaDor.Interfaces.Orchestrator;
using TellaDor.Interfaces.TMController;
using TellaDor.Interfaces.TrainingManager;
using TrainingManager;
using UnityEngine;
using UtilsUnity;
using Zenject;

namespace TellaDor.Services.TrainingManager {
	public partial class TrainingManagerEditorFreeRouteManager : MonoBehaviour, IInitializable {
		/// <summary>
		/// Construct dereferences this service without a null check, so the optional injection must
		/// still supply it.
		/// </summary>
		[InjectOptional]   private readonly TrainingManagerEditorGlobalService      trainingManagerGlobalService;
		[InjectOptional]   private readonly ITrainingManagerEditorSceneService _tmEditorSceneService;
		[InjectOptional]   private          TMRuntimeDialog                     _tmRuntimeDialog;
		[InjectOptional]   private          IOrchestrator                       _orchestrator;
		[InjectOptional]   private          ILocalizationService                _localizationService;
		[InjectOptional]   private          IAWSCameraService                   _cameraService;
		[InjectOptional]   private          FreeRoutesInstaller.FreeRouteSettings _settings;
		/// <summary>
		/// Read by Update and every selected-node helper. The node id and route id come from
		/// underscore-separated tokens in its GameObject name.
		/// </summary>
		[HideInInspector] public            FreeRouteNode                      _selectedNode;
		public                              List<FreeRouteController>          _freeRoutes;
		public                              DiContainer                        _container;
		/// <summary>
		/// Set when the node's transform has moved away from its stored NodePos. Cleared once
		/// Update commits the move on mouse release.
		/// </summary>
		private                             bool                               _selectedNodeMoving;
		private                             bool                               _createFreeRouteNodeOnClick;
		/// <summary>
		/// Set by CreateFreeRoute. While it is true, Update does not commit dragged node positions.
		/// </summary>
		[HideInInspector] public            bool                               _underInitCreationRoute;
		[HideInInspector] public            int                                groundLayerMask;
		[HideInInspector] public            Camera                             _cam;
		/// <summary>
		/// True when the camera position differed from _lastCamPos on the previous Update.
		/// </summary>
		private                             bool                               _isCameraMoving;
		/// <summary>
		/// Maps a route id to that route's current script text. Saving, validation and error lookup
		/// all read the script from here.
		/// </summary>
		[HideInInspector] public            Dictionary<int, string>            _routeIdsWithMojoScripts;
		/// <summary>
		/// Maps a route id to the value ScriptHashChecker.StringHashCode returns for the string
		/// FileIO.PathTo gives for the script file.
		/// </summary>
		public Dictionary<int, string> ScriptLastHashes { get; set; } = new Dictionary<int, string>();
		/// <summary>
		/// Keyed by route id. DeleteConfirm and SetRouteLineRendererEnabled index it directly, so a
		/// route reaching them must have an entry or a KeyNotFoundException follows.
		/// </summary>
		[SerializeField] public Dictionary<int, FreeRouteLineRenderer> _lineRenderers;

		/// <summary>
		/// The setter goes through ConditionalCreateNodeOnClickSet, which may refuse to turn the
		/// flag off and leave it true.
		/// </summary>
		public bool CreateFreeRouteNodeOnClick {
			get { return _createFreeRouteNodeOnClick; }
			set { ConditionalCreateNodeOnClickSet(value); }
		}

		/// <summary>
		/// Routes whose extraChars is null are skipped. The result is true if go belongs to any
		/// extra character of any route.
		/// </summary>
		public bool isRouteExtraChar(GameObject go) {
			return _freeRoutes
				   .Where(route => route.extraChars.IsNotNull())
				   .Any(route => route.extraChars.Select(el => el.gameObject).Contains(go));
		}

		[Inject]
		void Construct(DiContainer container, FreeRouteController.FreeRouteFactory freeRouteFactory) {
			_container           = container;
			_freeRouteFactory    = freeRouteFactory;
			// This is the exercise's own list instance, so adding or removing routes here changes
			// the exercise data directly.
			_freeRoutes          = trainingManagerGlobalService.Exercise.TrainingManagerExercise.FreeRoutes;
			trainingManagerGlobalService.TMFreeRouteManager = this;
		}

		public void Initialize() {
			// Each layer index becomes one bit. For example, layer 8 gives 1 << 8 = 256, and the
			// three bits are then ORed into one mask.
			var groundLayer = 1 << LayerMask.NameToLayer("P_Ground");
			var sandLayer   = 1 << LayerMask.NameToLayer("P_SandTerrain");
			var terrainLayer = 1 << LayerMask.NameToLayer("P_GroundTerrain");
			groundLayerMask = groundLayer | sandLayer | terrainLayer;


			// Both maps are recreated here, so any entries added before Initialize are lost.
			_routeIdsWithMojoScripts = new Dictionary<int, string>();
			_lineRenderers           = new Dictionary<int, FreeRouteLineRenderer>();
			for (int i = 0; i < _freeRoutes.Count; i++) {
				// The route is injected before its Initialize runs, so its dependencies are in
				// place first.
				_container.Inject(_freeRoutes[i]);
				_freeRoutes[i]
				   .Initialize();
				// Only the last path segment is used as the folder name for FileIO reads and
				// writes.
				var exercisePath = Path.GetFileName(trainingManagerGlobalService.ExercisePath);
				if (_freeRoutes[i]
					   .routeData.Scripts.Count > 0) {
					// Only the first script of a route is read. UpdateMojoScriptsInManager stores
					// its text by route id and adds the OnHit script entry through AddWithCheck.
					var script = _freeRoutes[i]
					   .routeData.Scripts.ElementAt(0);
					var scriptCode = FileIO.ReadScript(exercisePath, script.FileName);
					UpdateMojoScriptsInManager(_freeRoutes[i], scriptCode);
					ScriptLastHashes[_freeRoutes[i]
									   .routeData.id] = ScriptHashChecker.StringHashCode(FileIO.PathTo(exercisePath, script.FileName));
				}
			}
		}

		/// <summary>
		/// Turning the flag on just stores it. Turning it off is refused with a popup when the
		/// single route in edit mode has fewer than 2 nodes. Otherwise the flag is cleared and that
		/// route leaves edit mode.
		/// </summary>
		private void ConditionalCreateNodeOnClickSet(bool value) {
			_createFreeRouteNodeOnClick = value;
			if (!_createFreeRouteNodeOnClick == true) {
				var underEditModeRoute = GetUnderEditModeRoute();
				if (underEditModeRoute != null && underEditModeRoute.routeData.nodes.NodeCount < 2) {
					var title    = _localizationService.Get("hud_not_available_title");
					var subTitle = _localizationService.Get("locution_1931");
					ShowPopUp(title, subTitle);
					_createFreeRouteNodeOnClick = true;
					return;
				}
				_createFreeRouteNodeOnClick = false;
				if (underEditModeRoute != null) {
					underEditModeRoute.EditionStatus = false;
				}
			}
		}

		void OnDrawGizmos() {
			// Routes with fewer than 2 nodes are not drawn, because a line needs two points.
			if (_freeRoutes == null || _freeRoutes.Count() == 0) {
				return;
			}
			_freeRoutes.ForEach(fr => {
				if (fr.routeData.nodes.NodeCount >= 2) {
					fr.OnDrawGizmos();
				}
			});
		}

		/// <summary>
		/// The new controller is added to the exercise list. Its first node then gets its sprites,
		/// is moved up and is sized.
		/// </summary>
		public void CreateFreeRoute(Vector3 initPos) {
			_underInitCreationRoute = true;
			var freeRouteController = _freeRouteFactory.Create(initPos);
			freeRouteController
			   .InitCreatedFromFactoryFreeRoute(initPos);
			_freeRoutes.Add(freeRouteController);

			freeRouteController
			   .routeData.nodes[0].SetNodeSprites();
			freeRouteController
			   .routeData.nodes[0].MoveUp();
			freeRouteController
			   .routeData.nodes[0].SizeSet();
		}

		/// <summary>
		/// Tries baseName_0 up to baseName_N, where N is the route count. With routes named R_0 and
		/// R_1, it tries R_0, R_1 and R_2, and returns R_2.
		/// </summary>
		public string GenerateName() {
			string baseName = _settings.routeDefaultSettings.baseName;
			for (int i = 0; i <= _freeRoutes.Count; i++) {
				string newName = baseName + "_" + i;
				if (CanUseName(newName)) {
					return newName;
				}
			}
			return baseName;
		}

		private bool CanUseName(string name) {
			foreach (FreeRouteController freeRoute in _freeRoutes) {
				// string.Equals compares ordinally, so names that differ only in case count as
				// different.
				if (freeRoute.routeData.name.Equals(name)) {
					return false;
				}
			}
			return true;
		}

		private void DeleteConfirm(FreeRouteController frc) {
			// Within this class, Destroy binds to the local overload below, which checks for null
			// and then calls DestroyImmediate.
			Destroy(frc.character.gameObject);
			frc.routeData.nodes
			   .ForEach(node => DestroyImmediate(node.gameObject));

			// Script files are not deleted here. They are queued on the global service for
			// removal.
			foreach (var script in frc.routeData.Scripts) {
				trainingManagerGlobalService.AddScriptToRemove(script.FileName);
			}

			// Entries are removed from every map keyed by the route id, so save and validation no
			// longer see this route.
			_routeIdsWithMojoScripts.Remove(frc.routeData.id);
			ScriptLastHashes.Remove(frc.routeData.id);
			_freeRoutes.Remove(frc);
			Destroy(_lineRenderers[frc.routeData.id].gameObject);
			_lineRenderers.Remove(frc.routeData.id);

			if (frc.routeData.extraEntities) {
				frc.DestroyExtraEntities();
			}
		}

		public void ShowDialog(string title, string subtitle,
							   string content, Action confirm, Action cancel) {
			_tmRuntimeDialog.ShowDialog(title, subtitle, content, confirm, cancel);
		}

		/// <summary>
		/// Nothing is removed unless the user confirms. Cancel only closes the dialog.
		/// </summary>
		public void DeleteFreeRoute(FreeRouteController frc) {
			var title      = _localizationService.Get("locution_1932");
			var subtitle   = _localizationService.Get("locution_1933");
			var confirm    = new Action(() => DeleteConfirm(frc));
			var cancel     = new Action(_tmRuntimeDialog.Close);
			var content    = "";
			ShowDialog(title, subtitle, content, confirm, cancel);
		}

		public void CreateFreeRouteNode(FreeRouteController freeRoute, Vector3 pos) {
			// Nodes are only appended while the route is in edit mode. From the second node on,
			// the new last node gets its UI transform set.
			if (freeRoute.EditionStatus == true) {
				freeRoute.CreateFreeRouteNode(pos);
				if (freeRoute.routeData.nodes.NodeCount > 1) {
					freeRoute.routeData.nodes[freeRoute.routeData.nodes.NodeCount - 1]
					   .SetNodeUITransform();
				}
			} else {
				Debug.LogError("Route is not in edition mode");
			}
		}

		public void AllSelectedRouteNodesPartOfRenderPath() {
			// Needs a selected node, because GetSelectedRoute looks the route up by the node's
			// name.
			foreach (var node in GetSelectedRoute()
			   .routeData.nodes) {
				node.IsPartOfLineRenderPath = true;
			}
		}

		public void AllNodesPartOfRenderPath(FreeRouteController frc) {
			foreach (var node in frc.routeData.nodes) {
				node.IsPartOfLineRenderPath = true;
			}
		}

		public void Update() {
			if (_freeRoutes != null) {
				// ToList iterates a copy of the playing routes rather than the live list.
				_freeRoutes.Where(fr => fr.IsPlaying)
						   .ToList()
						   .ForEach(fr => {
							   fr.Update();
						   });

				// Routes that have stopped but still have extra characters waiting for an update
				// get their stop update here.
				if (_freeRoutes.Any(fr => fr.extraCharsNeedUpdate)) {
					_freeRoutes.Where(fr => !fr.IsPlaying && fr.extraCharsNeedUpdate)
							   .ToList()
							   .ForEach(fr => {
								   fr.ExtraCharsOnrouteStopUpdate();
							   });
				}
			}

			if (_selectedNode.IsNotNull()) {
				if (_selectedNode.gameObject
								 .transform.position !=
					_selectedNode.NodePos) {
					_selectedNodeMoving = true;
				}

				// A drag is committed only on left mouse release and only outside route creation.
				// The new position is stored, the whole route joins the render path, and
				// OnRouteClosed rebuilds it.
				if (_selectedNodeMoving == true && Input.GetMouseButtonUp(0) &&
					!_underInitCreationRoute) {
					_selectedNode.NodePos = _selectedNode.transform.position;
					if (_selectedNode.IsPartOfLineRenderPath == false) {
						_selectedNode.IsPartOfLineRenderPath = true;
					}
					AllSelectedRouteNodesPartOfRenderPath();
					GetSelectedRoute()
						.OnRouteClosed();
					_selectedNodeMoving = false;
					_selectedNode.SetNodeUIClickable(true);
				}
			}
			if (_cam.IsNotNull()) {
				// Lines are redrawn only on the first frame the camera stops. If the camera moved
				// on frame 1 and holds still on frame 2, frame 2 redraws and frame 3 does not.
				if (_isCameraMoving && _lastCamPos == _cam.transform.position) {
					_freeRoutes.ForEach(route => {
						if (route.floorPath.IsNotNull()) {
							route.RouteLineRendererSet();
						}
					});
				}
				_isCameraMoving = _lastCamPos != _cam.transform.position;
				_lastCamPos     = _cam.transform.position;
			}
		}

		public void InitializeInScene() {
			// Sets _cam, which Update needs before it can detect camera movement.
			_cam = _cameraService.MainCamera.GetComponentInChildren<Camera>();
			for (int i = 0; i < _freeRoutes.Count; i++) {
				// The route is put in edit mode while its nodes are rebuilt from the serialized
				// settings. Edit mode is switched off again before the character is placed.
				_freeRoutes[i].EditionStatus = true;
				foreach (var settings in _freeRoutes[i].routeData.nodeSettingsSerializable) {
					_freeRoutes[i].InitializeFreeRouteNode(settings.NodePos, settings.Id, settings.BelongingRouteId, settings);
				}
				bool anyNotPartOfRenderPath =
					_freeRoutes[i].routeData.nodeSettingsSerializable.Any(node => !node.IsPartOfLineRenderPath);
				// If any serialized node is not on the render path, all nodes are flagged and
				// marked dirty. In that case isRouteSetFromSerialized stays false while the
				// character is placed.
				if (anyNotPartOfRenderPath) {
				    AllNodesPartOfRenderPath(_freeRoutes[i]);
				    _freeRoutes[i]
				        .routeData.nodes.SetDirty();
				}
				var name = _freeRoutes[i].routeData.prefab;
				(_freeRoutes[i])
				.InstantiateByName(name);
				_freeRoutes[i].isRouteSetFromSerialized = !anyNotPartOfRenderPath;
				(_freeRoutes[i])
				   .EditionStatus = false;
				_freeRoutes[i]
				   .SetCharacterInitPosAndRot();
				_freeRoutes[i].isRouteSetFromSerialized = false;
				if (_freeRoutes[i].routeData.extraEntities) {
					// The array is sized from NumOfExtraEntitiesNeeded before the extra characters
					// are instantiated into it.
					_freeRoutes[i].extraChars =
						new FreeRouteCharacter[_freeRoutes[i].NumOfExtraEntitiesNeeded()];
					_freeRoutes[i]
					   .ExtraCharactersInstiate();
				}
			}
		}

		public bool IsSelectedNodeInner() {
			int nodeCount = GetSelectedRoute()
			   .routeData.nodes.NodeCount;
			int idNode = GetNodeIdFromSelectedNode();
			// With 4 nodes, ids 0 to 3, only ids 1 and 2 count as inner.
			return idNode != nodeCount - 1 && idNode != 0;
		}

		public bool IsSelectedNodeTheFirst() {
			return GetNodeIdFromSelectedNode() == 0;
		}

		public FreeRouteController GetUnderEditModeRoute() {
			// Returns null when no route, or more than one route, is in edit mode.
			if (_freeRoutes.Where(route => route.EditionStatus == true)
						   .Count() != 1) {
				return null;
			}

			return _freeRoutes.Find(route => route.EditionStatus == true);
		}

		public FreeRouteController GetFrcFromRouteId(int routeId) {
			return _freeRoutes.Find(x => x.routeData.id == routeId);
		}

		public FreeRouteController GetSelectedRoute() {
			return GetFrcFromSelectedNodeTransform();
		}

		public int GetRouteIdFromSelectedNode() {
			if (_selectedNode == null) {
				Debug.LogError("No node selected");
				return -1;
			}

			// For a name such as Node_2_5, the route id is the last token, 5. int.Parse throws if
			// that token is not numeric.
			string[] nameSplit = _selectedNode.gameObject
											  .name
											  .Split('_');
			return int.Parse(nameSplit[nameSplit.Length - 1]);
		}

		public int GetNodeIdFromSelectedNode() {
			if (_selectedNode == null) {
				Debug.LogError("No node selected");
				return -1;
			}
			// The node id is the second token, so Node_2_5 gives 2. Returns -1 when nothing is
			// selected.
			return int.Parse(_selectedNode.gameObject
										  .name
										  .Split('_')[1]);
		}

		public FreeRouteController GetFrcFromSelectedNodeTransform() {
			// GetRouteIdFromSelectedNode is evaluated again for each route the predicate checks.
			return _freeRoutes.Find(route => route.routeData.id == GetRouteIdFromSelectedNode());
		}

		public void SetRouteName(FreeRouteController frc, string name) {
			frc.SetRouteName(name);
		}

		public void SetEntity(FreeRouteController frc, string entity) {
			frc.SetEntity(entity);
		}

		public void SetLights(FreeRouteController frc, bool value) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetLights(idNode, value);
		}

		public void SetBackwardsLights(FreeRouteController frc, bool value) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetBackwardsLights(idNode, value);
		}

		public void SetBlinkerLights(FreeRouteController frc, int value) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetBlinkerLights(idNode, value);
		}

		public void SetBackwards(FreeRouteController frc, bool value) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetBackwards(idNode, value);
		}

		public void SetForceSpeedBool(FreeRouteController frc, bool value) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetForceSpeedBool(idNode, value);
		}

		/// <summary>
		/// Speed changes also refresh extra entities, so they follow the new values while the route
		/// plays.
		/// </summary>
		public void SetForcedSpeed(FreeRouteController frc, float speed) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetForcedSpeed(idNode, speed);
			if (frc.routeData.extraEntities) {
				frc.SetExtraEntitiesForTMModePlayRoute();
			}
		}

		public void SetInitialSpeed(FreeRouteController frc, float speed) {
			frc.routeData.initialSpeed = speed;
			if (frc.routeData.extraEntities) {
				frc.SetExtraEntitiesForTMModePlayRoute();
			}
		}

		public void SetMaxSpeed(FreeRouteController frc, float speed) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetMaxSpeed(idNode, speed);
			if (frc.routeData.extraEntities) {
				frc.SetExtraEntitiesForTMModePlayRoute();
			}
		}

		public void SetAcceleration(FreeRouteController frc, float accel) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetAcceleration(idNode, accel);
			if (frc.routeData.extraEntities) {
				frc.SetExtraEntitiesForTMModePlayRoute();
			}
		}

		public void SetBrakeIntensity(FreeRouteController frc, float brake) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetBrakeIntensity(idNode, brake);
		}

		public void SetLoop(FreeRouteController frc, bool value) {
			frc.routeData.loop = value;
		}

		public void SetChased(FreeRouteController frc, bool value) {
			frc.routeData.chased = value;
		}

		public void SetExtraEntitiesRandomize(FreeRouteController frc, bool value) {
			frc.routeData.extraEntityRandomize = value;
			if (value == true) {
				// For vehicles the random pick uses the route's chosen list. Other characters
				// always use RandomVehicleList.THIRTY.
				var entityRandName =
					frc.GetRandomEntityName(frc.character.type,
											frc.character.isVehicle
												? frc.routeData.extraEntitiesRandomizeList
												: RandomVehicleList.THIRTY);
				frc.SetEntity(entityRandName);
				frc.SetExtraEntitiesForTMModePlayRoute();
				return;
			}
			// Turning randomization off restores the entity whose Item2 matches the default type
			// from settings, and uses its Item1 as the name.
			var routeDefaultEntity = _settings.characterOptions
				.FirstOrDefault(entity => entity.Value.Item2 == _settings.routeDefaultSettings.FreeRouteEntityType).Value
				.Item1;
			frc.SetEntity(routeDefaultEntity);
		}

		public void SetExtraEntitiesSecRandomizePercentage(FreeRouteController frc, int value) {
			frc.routeData.extraEntitySecRandomizePercentage = value;
		}

		public void SetExtraEntity(FreeRouteController frc, bool value) {
			frc.routeData.extraEntities = value;
			if (value) {
				frc.SetExtraEntitiesForTMModePlayRoute();
			}
		}

		public void SetExtraEntitySeconds(FreeRouteController frc, float seconds) {
			// Extra entities are refreshed only when the value actually changes.
			if (frc.routeData.extraEntitySeconds != seconds) {
				frc.routeData.extraEntitySeconds = seconds;
				frc.SetExtraEntitiesForTMModePlayRoute();
			}
		}

		public void SetExtraEntitiesRandomizationListOption(FreeRouteController frc, int value) {
			// The int is cast to RandomVehicleList. A new random entity is picked only when the
			// list changes.
			if (frc.routeData.extraEntitiesRandomizeList != (RandomVehicleList) value) {
				frc.routeData.extraEntitiesRandomizeList = (RandomVehicleList) value;
				var entityRandName =
					frc.GetRandomEntityName(frc.character.type,
											frc.character.isVehicle
												? frc.routeData.extraEntitiesRandomizeList
												: RandomVehicleList.THIRTY);
				frc.SetEntity(entityRandName);
			}
		}

		public void SetPassive(FreeRouteController frc, bool value) {
			int idNode = GetNodeIdFromSelectedNode();
			frc.SetPassive(idNode, value);
		}

		/// <summary>
		/// Destroys immediately, so callers can rely on the object being gone before they continue.
		/// </summary>
		public void Destroy(GameObject go) {
			if (go != null) {
				DestroyImmediate(go);
			}
		}

		public void SetSelectedDataAsPreviousNode() {
			int idNode = GetNodeIdFromSelectedNode();
			var frc = GetFrcFromSelectedNodeTransform();
			// Copies the previous node's data onto the selected node but keeps the selected node's
			// own position. The selected id must be at least 1.
			var newPos = frc.routeData.nodes[idNode].NodePos;
			frc.routeData.nodes[idNode]
			   .Clone(frc.routeData.nodes[idNode - 1], newPos);
		}

		public void SaveFreeRouteScripts() {
			// The edit canvas is closed before saving.
			if (_tmEditorSceneService.ItemOptionsPanel != null && _tmEditorSceneService.ItemOptionsPanel is FreeRoutePanelController panel) {
				DestroyImmediate(panel.GetComponentInParent<EditFreeRoutesCanvas>().gameObject);
			}

			if (_freeRoutes.Count > 0) {
				var exercisePath = Path.GetFileName(trainingManagerGlobalService.ExercisePath);
				// The keys are copied with ToList because entries may be removed during the loop.
				// Routes that no longer have scripts are dropped from both maps.
				foreach (var id in _routeIdsWithMojoScripts.Keys.ToList()) {
					var           route  = GetFrcFromRouteId(id);
					if (route.routeData.Scripts.Count > 0) {
						foreach (var script in route.routeData.Scripts) {
							// The stored text is written to every script file of the route, and
							// each file's hash is updated after the write.
							FileIO.WriteScript(_routeIdsWithMojoScripts[id], exercisePath, script.FileName);
							ScriptLastHashes[id] =
								ScriptHashChecker.StringHashCode(FileIO.PathTo(exercisePath,
																			   script.FileName));
						}
					}
					else {
						_routeIdsWithMojoScripts.Remove(id);
						ScriptLastHashes.Remove(id);
					}
				}
			}
		}

		public void DebugLogNearestPointAndPercentage(Vector3 point) {
			// Uses only the first route, and throws when the list is empty.
			_freeRoutes[0].DebugLogNearestPointAndPercentage(point);
		}

		public void InsertNodeInPoint(FreeRouteController frc, Vector3 clickedPoint) {
			// Only runs when no editor item is selected. Edit mode is switched on just for the
			// insert.
			if (!_tmEditorSceneService.IsItemSelected()) {
				frc.EditionStatus = true;
				frc.InsertNodeInPoint(clickedPoint);
				frc.EditionStatus = false;
			}
		}

		public void ShowPopUp(string title, string subtitle) {
			// The confirm button does nothing. Only cancel closes the dialog.
			_tmRuntimeDialog.ShowDialog(title, subtitle, "", () => { }, _tmRuntimeDialog.Close);
		}

		public void OnResolveGizmo(IInputMapService inputMapService) {
			_selectedNode.SetNodeUIClickable(true);
			inputMapService.SetKeyboardMapEnabled(true);
			inputMapService.SetMouseMapEnabled(true);
			// Nodes 0 and 1 set the character's starting pose, so moving either one recomputes it.
			if (_selectedNode.Id == 0 || _selectedNode.Id == 1) {
				GetSelectedRoute()
				   .SetCharacterInitPosAndRot();
			}
		}

		public void SetRouteLineRendererEnabled(FreeRouteController frc, bool enabled) {
			// Enabled lines are fully opaque, and disabled ones are drawn at alpha 0.2.
			float alpha = enabled ? 1 : 0.2f;
			Color color = _lineRenderers[frc.routeData.id]._unityEngineLineRender.material.color;
			color.a = alpha;
			_lineRenderers[frc.routeData.id]._unityEngineLineRender.material.color = color;
		}

		/// <summary>
		/// Counts matches across the exercise's routes. The result is true only if exactly one
		/// route has this name.
		/// </summary>
		public bool Unique(string name) {
			var count = 0;
			foreach (var route in trainingManagerGlobalService.Exercise.TrainingManagerExercise.FreeRoutes) {
				if (route.routeData.name.Equals(name)) {
					count++;
				}
			}
			if (count != 1) {
				return false;
			}
			return true;
		}

		public bool IsScriptsCodeOK() {
			foreach (var code in _routeIdsWithMojoScripts.Values) {
				// Empty scripts are skipped. Any other script with one or more parse errors fails
				// the check.
				if (code != String.Empty && ParseReporter.Report(code).GetAllErrors()
													   .Count > 0) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns 14 on the first route name that is not unique, 23 if any script fails to parse,
		/// and 0 otherwise.
		/// </summary>
		public int Validate() {
			foreach (var route in trainingManagerGlobalService.Exercise.TrainingManagerExercise.FreeRoutes) {
				if (!Unique(route.routeData.name)) {
					return 14;
				}
			}

			if (!IsScriptsCodeOK()) {
				return 23;
			}
			return 0;
		}

		private string getFirstRouteNameFromScript(string script) {
			// Finds the first route id whose stored script equals this text. Two routes with
			// identical text map to the first one found.
			var routeId = _routeIdsWithMojoScripts.First(route => route.Value == script)
												  .Key;
			var name = _freeRoutes.FirstOrDefault(route => route.routeData.id == routeId)
								  .routeData
								  .name;
			if (string.IsNullOrEmpty(name)) {
				Debug.LogError($"Unexpected error, did not find route for script: {script}, and routeId: {routeId}");
			}

			return name;
		}

		/// <summary>
		/// Returns the name of the first route with script parse errors, or an empty string when
		/// there are none.
		/// </summary>
		public string FirstWrongItem() {
			foreach (var code in _routeIdsWithMojoScripts.Values) {
				if (code != String.Empty && ParseReporter.Report(code).GetAllErrors()
													   .Count > 0) {
					return getFirstRouteNameFromScript(code);
				}
			}

			return String.Empty;
		}

		public void UpdateMojoScriptsInManager(FreeRouteController route, string script) {
			var methodName     = "OnHit";
			// With baseName Route and route id 3, the file name becomes Route_3_OnHit.
			var filename = _settings.routeDefaultSettings.baseName + "_" +
				route.routeData.id + "_" +
						  methodName;

			var exercisePath = Path.GetFileName(trainingManagerGlobalService.ExercisePath);

			var newScript = new TMScript {
				MethodName = methodName,
				FileName   = filename,
				Folder     = exercisePath
			};
			route.routeData.Scripts.AddWithCheck(newScript);
			// Replaces any text already stored for this route id.
			_routeIdsWithMojoScripts[route.routeData.id] = script;
		}
	}
}
