using UnityEngine;
using TellaDor.SimulatorModes;
using TMPro;
using Sirenix.OdinInspector;
namespace RouteCreator
{
    /// <summary>
    /// Used to create the route canvas
    /// </summary>
    public class DistanceToNextNodeCanvas : MonoBehaviour
    {
        /// <summary>
        /// Text field used to show the distance to the next node.
        /// </summary>
        public TextMeshProUGUI _distanceTextField;
        public class DistanceToNextNodeCanvasFactory : Zenject.Factory<DistanceToNextNodeCanvas>
        {
        }
    }
}
