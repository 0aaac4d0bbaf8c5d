/*
 * Implements ISimulationPhysicsOperations by setting the GameObject's transform position and
 * rotation directly, with no physics involved.
 */
using UnityEngine;

namespace TellaDor.Cargo
{
	//Temporaly fake Behaviour. DO NOT USE
	public class FakePhysicsOperationBehaviour : MonoBehaviour, ISimulationPhysicsOperations
	{
		public void Translate(Vector3 pos, Quaternion rot)
		{
			transform.position = pos;
			transform.rotation = rot;
		}

		/// <summary>
		/// makeInitial is ignored, so this overload does exactly what the two-argument Translate
		/// does.
		/// </summary>
		public void Translate(Vector3 pos, Quaternion rot, bool makeInitial)
		{
			Translate(pos, rot);
		}
	}
}
