using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace RouteCreator
{
    // What a node saves: its id, place and whether the drawn line passes through it.
    public class Settings
    {
        public int Id;
        public bool IsPartOfLineRenderPath = true;
        public Vector3 NodePos;
    }

    public interface INodeType
    {
        bool IsPartOfLineRenderPath { get; }
        Transform Transform { get; }
        Settings Settings { get; }
        event Action OnNodeToRendererPathEvent;
    }

    public interface ICustomArrayProvidable<T>
    {
        Transform[] ControlPath { get; }
        Transform[] LineRendererPath { get; }
    }

    public partial class FreeRouteNode : MonoBehaviour { }

    // A circuit line as saved (root CircuitLineData): id, look, the nodes' settings and the line projected on the ground.
    public class TmCircuitLine
    {
        public int Id;
        public int NameId;
        public Color LineColor = Color.red;
        public float LineWidth { get; set; } = -1f;
        public List<Vector3> floorPoints = new List<Vector3>();
        List<Settings> savedNodes = new List<Settings>();
        [XmlIgnore] public CircuitLineNodeCustomList<TmCircuitLineNode> nodes = new CircuitLineNodeCustomList<TmCircuitLineNode>();

        public TmCircuitLine() { }
        public TmCircuitLine(Vector3 initPos, int id, int nameId) { Id = id; NameId = nameId; }

        public List<Settings> NodeSettings { get => nodes.Count() > 0 ? nodes.SettingsList() : savedNodes; set => savedNodes = value; }
        [XmlIgnore] public Transform[] controlPath => nodes.ControlPath;
        [XmlIgnore] public Transform[] lineRendererPath => nodes.LineRendererPath;
    }
}
