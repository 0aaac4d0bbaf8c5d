/*
 * Lets a rendered circuit line take clicks: a left click reads the line id from this object's name
 * and asks the circuit lines manager to insert a node at the world point where the press raycast
 * hit.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using TellaDor.SimulatorModes;
using Zenject;
using UnityEngine.EventSystems;
using TellaDor.Services.TrainingManager;
using TellaDor.Services;
using UnityEngine.UI;
namespace RouteCreator
{
    /// <summary>
    /// Used to instantiate a route node.
    /// </summary>
    public class CircuitLineRenderer : MonoBehaviour, IPointerClickHandler
    {
        [Inject(Optional = true)]
        private TrainingManagerEditorCircuitLinesManager _clManager;

        [SerializeField]
        public LineRenderer _unityEngineLineRender;
        [SerializeField]
        public MeshCollider _meshCollider;

        /// <summary>
        /// Places a node on click
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            // The fourth underscore-separated token of the name is parsed as the line id, so a
            // name like A_B_Route_7 gives 7; any other layout throws.
            int lineId = int.Parse(name.Split('_')[3]);
            _clManager.InsertNodeInPoint(_clManager.GetLineFromLineId(lineId), eventData.pointerPressRaycast.worldPosition);
        }

        public class CircuitLineRendererFactory : Zenject.Factory<CircuitLineRenderer>
        {
        }
    }
}
