using System.Collections.Generic;
using System.Linq;
using RouteCreator;
using UnityEngine;
using Zenject;

namespace TellaDor.Services.TrainingManager
{
    // The circuit lines of the editor: start one at a ground point, add nodes, close it, insert or delete nodes, colour it.
    // The lines are the exercise's (saved with it as XML): the edited one in the editor, the driven one in the driving scene.
    public class TrainingManagerEditorCircuitLinesManager : MonoService, ISceneService
    {
        [Inject] CircuitLineController.Factory lineFactory;
        [Inject] DistanceToNextNodeCanvas.DistanceToNextNodeCanvasFactory canvasFactory;
        [Inject] DiContainer container;
        [InjectOptional] ITrainingManagerEditorGlobalService editorGlobal;
        public int groundLayerMask;
        public TmCircuitLineNode _selectedNode { get; set; }
        public Dictionary<int, CircuitLineRenderer> _lineRenderers = new Dictionary<int, CircuitLineRenderer>();
        public Camera _cam;
        public List<CircuitLineController> Lines { get; private set; } = new List<CircuitLineController>();
        public override event ServiceReady OnServiceReady;
        public override event ServiceInitializationFailed OnServiceFailed { add { } remove { } }
        DistanceToNextNodeCanvas cursorCanvas;
        CircuitLineController editing;

        // The lines lie on the three ground layers, as the free routes do, not on the vehicle or other bodies.
        void Awake() => groundLayerMask = 1 << LayerMask.NameToLayer("P_Ground") | 1 << LayerMask.NameToLayer("P_SandTerrain") | 1 << LayerMask.NameToLayer("P_GroundTerrain");

        public int GetAvailableLineNameId()
        {
            int id = 0;
            while (Lines.Any(l => l.lineData != null && l.lineData.NameId == id)) id++;
            return id;
        }

        public CircuitLineController StartLine(Vector3 point)
        {
            editing = lineFactory.Create(point);
            editing.InitCreatedFromFactoryCircuitLine(point);
            Lines.Add(editing);
            cursorCanvas = canvasFactory.Create();
            return editing;
        }

        public void AddNode(Vector3 point) => editing?.CreateCircuitLineNode(point);

        public void CloseLine()
        {
            if (editing == null) return;
            editing.EditionStatus = false;
            editing = null;
        }

        public void DestroyDistanceToNextNodeCanvas()
        {
            if (cursorCanvas != null) Destroy(cursorCanvas.gameObject);
            cursorCanvas = null;
        }

        public CircuitLineController GetLineFromLineId(int lineId) => Lines.FirstOrDefault(l => l.lineData != null && l.lineData.Id == lineId);

        // A closed line is opened for the change and closed again, so it is drawn anew.
        public void InsertNodeInPoint(CircuitLineController line, Vector3 point)
        {
            if (line == null) return;
            line.EditionStatus = true;
            line.InsertNodeInPoint(point);
            line.EditionStatus = false;
        }

        public void DeleteNode(TmCircuitLineNode node)
        {
            var line = GetLineFromLineId(node.LineId);
            line.EditionStatus = true;
            line.DeleteNode(node);
            Destroy(node.gameObject);
            line.EditionStatus = false;
        }

        public CircuitLineController GetSelectedLine() => _selectedNode == null ? null : GetLineFromLineId(_selectedNode.LineId);
        public CircuitLineController getLineFromSelectedNodeTransform() =>
            _selectedNode == null ? null : Lines.FirstOrDefault(l => l.lineData.controlPath.Contains(_selectedNode.transform));

        public Color GetLineColor(CircuitLineController line) => line.lineData.LineColor;
        public float GetLineAlpha(CircuitLineController line) => line.lineData.LineColor.a;

        public void SetLineRendererColor(CircuitLineController line, Color c)
        {
            line.lineData.LineColor = c;
            if (_lineRenderers.TryGetValue(line.lineData.Id, out var r)) r._unityEngineLineRender.material.color = c;
        }

        // Rebuilds the exercise's saved lines: their nodes from the settings, their ground line from the saved points; each is
        // drawn as its mode draws it (a clickable line in the editor, a networked raised line for the driver).
        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            var exercise = Configuration.SimMode.IsTrainingManagerMode() ? editorGlobal?.Exercise : exerciseConfiguration?.ExerciseTemplate;
            if (exercise != null) Lines = exercise.TrainingManagerExercise.CircuitLines;
            foreach (var line in Lines)
            {
                container.Inject(line);
                line.Initialize();
                line._isRouteSetFromSerialized = true;
                line.EditionStatus = true;
                foreach (var s in line.lineData.NodeSettings.ToList()) line.InitializeCircuitLineNode(s.NodePos, s.Id, line.lineData.Id, s);
                line.EditionStatus = false;
            }
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void FinalizeInScene() { }
        public void OnExerciseEndInScene() { }
    }
}
