/*
 * Editor nodes of a circuit line, each made by the Zenject factory with a position, a node id and
 * a line id. A node finds its line through the optional lines manager by line id, and uses that
 * line's node order to pick its sprite and to fill its distance label. Settings copies the node's
 * id, path flag and position in and out. Setting the path flag through IsPartOfLineRenderPath
 * raises OnNodeToRendererPathEvent, but the Settings setter writes the field without raising it.
 */
using System;
using System.Linq;
using TellaDor.Services.TrainingManager;
using UnityEngine;
using Zenject;

namespace RouteCreator
{
    public enum CircuitNodeSprite { Start, Node, Inserted, End }

    // A clickable node of a circuit line in the editor, with a label telling the distance to the next node.
    public class TmCircuitLineNode : MonoBehaviour, INodeType
    {
        [Inject(Optional = true)] TrainingManagerEditorCircuitLinesManager manager;
        [Inject(Optional = true)] DistanceToNextNodeCanvas.DistanceToNextNodeCanvasFactory canvasFactory;
        bool isPart = true;
        public int LineId { get; private set; }
        public DistanceToNextNodeCanvas DistanceCanvas { get; private set; }
        public CircuitNodeSprite Sprite { get; private set; }
        public Vector3 Nodepos { get; set; }
        public int Id { get; set; }
        public Transform Transform => transform;
        public event Action OnNodeToRendererPathEvent;

        [Inject]
        void Construct(Vector3 pos, int nodeId, int lineId) { Nodepos = pos; Id = nodeId; LineId = lineId; }

        public bool IsPartOfLineRenderPath
        {
            get => isPart;
            // Assigning the value it already has raises nothing, so listeners hear only real
            // changes.
            set { if (isPart == value) return; isPart = value; OnNodeToRendererPathEvent?.Invoke(); }
        }

        public Settings Settings
        {
            get => new Settings { Id = Id, IsPartOfLineRenderPath = isPart, NodePos = transform.position };
            set { Id = value.Id; isPart = value.IsPartOfLineRenderPath; Nodepos = value.NodePos; }
        }

        public bool IsTheFirst() => Id == 0;

        /// <summary>
        /// Null when no manager was injected or it has no line with this id; callers then skip
        /// their work or treat the node as not last.
        /// </summary>
        TmCircuitLine Line => manager?.GetLineFromLineId(LineId)?.lineData;

        public void DistancePanelInstantiate()
        {
            if (canvasFactory == null) return;
            DistanceCanvas = canvasFactory.Create();
            DistanceCanvas.transform.SetParent(transform, false);
        }

        // The label shows the distance to the next node of the line.
        public void SetNodeUITransform()
        {
            var line = Line;
            if (DistanceCanvas == null || line == null) return;
            int i = line.nodes.ToList().IndexOf(this);
            // A node at index 2 of 4 nodes shows the distance to node 3 with one decimal and a
            // dot, such as "12.5 m"; the last node, or one not in the line, gets an empty text.
            DistanceCanvas._distanceTextField.text = i >= 0 && i + 1 < line.nodes.Count()
                ? Vector3.Distance(transform.position, line.nodes[i + 1].transform.position).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " m" : "";
        }

        public void SetNodeSprites()
        {
            var line = Line;
            // The checks run in order, so a node off the render path is Inserted even when its id
            // is 0, and End compares Id, not the list position, with the last index.
            Sprite = !isPart ? CircuitNodeSprite.Inserted : IsTheFirst() ? CircuitNodeSprite.Start
                : line != null && Id == line.nodes.Count() - 1 ? CircuitNodeSprite.End : CircuitNodeSprite.Node;
        }

        public class Factory : Factory<Vector3, int, int, TmCircuitLineNode> { }
    }
}
