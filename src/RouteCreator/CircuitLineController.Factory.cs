/*
 * Adds the floor path, an injected node factory, and a Zenject factory that builds controllers
 * from a Vector3.
 */
using UnityEngine;
using Zenject;

namespace RouteCreator
{
    public partial class CircuitLineController
    {
        private Vector3[] _floorPath;
        [Inject] private TmCircuitLineNode.Factory _nodeFactory;

        public class Factory : Factory<Vector3, CircuitLineController> { }
    }
}
