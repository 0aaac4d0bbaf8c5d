/*
 * Moves a simulated object to a position and rotation; one overload adds a makeInitial flag.
 */
using UnityEngine;

namespace TellaDor.Cargo
{
    public interface ISimulationPhysicsOperations
    {
        void Translate(Vector3 pos, Quaternion rot);
        void Translate(Vector3 pos, Quaternion rot, bool makeInitial);
    }
}
