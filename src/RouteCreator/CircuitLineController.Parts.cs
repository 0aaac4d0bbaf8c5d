using UnityEngine;
using Zenject;

namespace RouteCreator
{
    public partial class CircuitLineController
    {
        private Vector3[] _floorPath;
        [Inject] private TmCircuitLineNode.Factory _nodeFactory;

        public Vector3[] FloorPath => _floorPath;

        public class Factory : Factory<Vector3, CircuitLineController> { }
    }
}
