using UnityEngine;
using System.Collections;


using System.Collections.Generic;

using VehiclePhysics;



/// <summary>
/// Example script to make spawnpoints for the vehicle. Requires Alt plus the numeric number keys
/// and some spawnpoints as child objects.
/// </summary>

public class SpawnPoints : MonoBehaviour
	{
	public Transform target;

	/// <summary>
	/// A dynamic body is switched to kinematic and moved between physics steps so no velocity or
	/// contact resolves during the jump. A kinematic or body-less target is teleported through its
	/// Transform at once.
	/// </summary>
	IEnumerator RespawnInternal (Vector3 position, Quaternion rotation)
		{
		if (target != null) {
			Rigidbody rb = target.GetComponent<Rigidbody>();
			if (rb != null && !rb.isKinematic) {
		
				// We are using a kinematic body here, just to make sure the unit doesn't derail due to any strange physics
				// interaction during the relocation or any residual movement. It's optional.
	
				rb.isKinematic = true;
				// Lets the kinematic switch take effect in a physics step before the pose is
				// written.
				yield return new WaitForFixedUpdate();	// important to wait before changing the position
				rb.position = position;
				rb.rotation = rotation;
				// Gives the new pose one physics step before the body is simulated again.
				yield return new WaitForFixedUpdate();	// wait before disabling kinematic mode
				rb.isKinematic = false;
				}
			else {
				target.position = position;
				target.rotation = rotation;
				}
			}
			
		yield return null;
		}


	public void Respawn (Vector3 position, Quaternion rotation)
	{
		StartCoroutine( RespawnInternal(position, rotation));
	}


	/// <summary>
	/// Indexes are child order under this object. Out-of-range indexes are ignored.
	/// </summary>
	public void Respawn (int spawnPointIndex)
	{
		if (spawnPointIndex >= 0  &&  spawnPointIndex < transform.childCount) {
			Transform spawnPoint = transform.GetChild(spawnPointIndex);
			Respawn( spawnPoint.position, spawnPoint.rotation );
			}
	}


	void Update ()
	{
		// Alt+1..Alt+9 select children 0..8 and Alt+0 selects child 9. Later children are
		// reachable only through Respawn(int).
		if (Input.GetKey(KeyCode.LeftAlt)  ||  Input.GetKey(KeyCode.RightAlt)) {

			if ( Input.GetKeyDown( KeyCode.Alpha1) )
				Respawn( 0 );
			if ( Input.GetKeyDown( KeyCode.Alpha2) )
				Respawn( 1 );
			if ( Input.GetKeyDown( KeyCode.Alpha3) )
				Respawn( 2 );
			if ( Input.GetKeyDown( KeyCode.Alpha4) )
				Respawn( 3 );
			if ( Input.GetKeyDown( KeyCode.Alpha5) )
				Respawn( 4 );
			if ( Input.GetKeyDown( KeyCode.Alpha6) )
				Respawn( 5 );
			if ( Input.GetKeyDown( KeyCode.Alpha7) )
				Respawn( 6 );
			if ( Input.GetKeyDown( KeyCode.Alpha8) )
				Respawn( 7 );
			if ( Input.GetKeyDown( KeyCode.Alpha9) )
				Respawn( 8 );
			if ( Input.GetKeyDown( KeyCode.Alpha0) )
				Respawn( 9 );
			}
	}


	/// <summary>
	/// Stops any respawn still waiting for a physics step.
	/// </summary>
	void OnDisable ()
	{
		StopAllCoroutines();
	}


	}
