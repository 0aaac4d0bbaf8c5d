// Stand-in for the Obi particle library (Obi): the collider component and the solver's particle-to-actor table.
using UnityEngine;

namespace Obi
{
    public class ObiCollider : MonoBehaviour { }

    public class ObiSolver : MonoBehaviour
    {
        public struct ParticleInActor
        {
            public int indexInActor;
        }

        public ParticleInActor[] particleToActor = new ParticleInActor[0];
    }
}
