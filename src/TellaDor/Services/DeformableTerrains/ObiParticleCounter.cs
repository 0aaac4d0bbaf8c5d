using Obi;
using UnityEngine;

// This Script should be added to any objects which want to know when a particle is entering (or removing) the terrain

namespace TellaDor.Services.DeformableTerrains
{
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(ObiCollider))]
    public class ObiParticleCounter : MonoBehaviour
    {
        /// <summary>
        /// Particles are only reported through a trigger collider, so a non-trigger collider is
        /// logged as an error.
        /// </summary>
        private void Start()
        {
            if (!GetComponent<Collider>().isTrigger)
            {
                Debug.LogError("The collider should be a trigger, otherwise no particle will enter the collider");
            }
        }

        // This function will get called by the manager right before it destroys contacts, so we get the chance
        // to know which particles are overlapping this collider. The contactIndices array has two parts:
        // - in the [0, start) range, you will find indices of existing contacts (contacts with a start time lower than the current time)
        // - in the [start, end] range, you will find indices of new contacts (contacts with a start time equal to the current time).
        public void NotifyParticlesImpact(ObiSolver obiSolver, Manager.ContactData[] contactData, int[] contactIndices, int start, int end)
        {
            // Only new contacts are visited; the end index is inclusive, matching the range
            // described above.
            for (int i = start; i <= end; i++)
            {
                int particleIndex = contactIndices[i];
                int particleActor = obiSolver.particleToActor[particleIndex].indexInActor;
            }
        }
    }
}
