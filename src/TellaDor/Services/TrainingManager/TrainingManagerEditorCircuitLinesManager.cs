using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using RouteCreator;
using UnityEngine;
using Zenject;

namespace TellaDor.Services.TrainingManager
{
    // The circuit lines of the editor: start one at a ground point, add nodes, close it, insert or delete nodes, colour it;
    // the lines are saved and loaded as XML.
    public class TrainingManagerEditorCircuitLinesManager : MonoBehaviour
    {
        [Inject] CircuitLineController.Factory lineFactory;
        [Inject] DistanceToNextNodeCanvas.DistanceToNextNodeCanvasFactory canvasFactory;
        [Inject] DiContainer container;
        public int groundLayerMask = ~0;
        public TmCircuitLineNode _selectedNode { get; set; }
        public Dictionary<int, CircuitLineRenderer> _lineRenderers = new Dictionary<int, CircuitLineRenderer>();
        public Camera _cam;
        public readonly List<CircuitLineController> Lines = new List<CircuitLineController>();
        DistanceToNextNodeCanvas cursorCanvas;
        CircuitLineController editing;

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

        public void Save(string file)
        {
            using (var w = File.Create(file)) new XmlSerializer(typeof(List<CircuitLineController>)).Serialize(w, Lines);
        }

        // Rebuilds the saved lines: their nodes from the settings, their ground line from the saved points.
        public void Load(string file)
        {
            List<CircuitLineController> loaded;
            using (var r = File.OpenRead(file)) loaded = (List<CircuitLineController>)new XmlSerializer(typeof(List<CircuitLineController>)).Deserialize(r);
            foreach (var line in loaded)
            {
                container.Inject(line);
                line.Initialize();
                line._isRouteSetFromSerialized = true;
                line.EditionStatus = true;
                foreach (var s in line.lineData.NodeSettings.ToList()) line.InitializeCircuitLineNode(s.NodePos, s.Id, line.lineData.Id, s);
                Lines.Add(line);
                line.EditionStatus = false;
            }
        }
    }
}
