using UnityEngine;
using TellaDor.SimulatorModes;
using TMPro;
using Sirenix.OdinInspector;

namespace RouteCreator
{
    /// <summary>
    /// Used to create the route canvas
    /// </summary>
    public class EditCircuitLinesCanvas : MonoBehaviour
    {
        /// <summary>
        /// Zenject factory used to spawn this canvas.
        /// </summary>
        public class EditCircuitLinesCanvasFactory : Zenject.Factory<EditCircuitLinesCanvas>
        {
        }
    }
}
