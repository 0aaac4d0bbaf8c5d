using UnityEngine;

using VehiclePhysics;
/// <summary>
/// Instantiate a vehicle prefab in runtime (test)
/// </summary>

public class VehicleInstancer : MonoBehaviour 
{
	
	public GameObject vehiclePrefab;
	
	/// <summary>
	/// Spawns one copy at this object's position and rotation. With no prefab assigned, nothing
	/// happens.
	/// </summary>
	void Start () 
	{
		if (vehiclePrefab != null)
		{
			Instantiate(vehiclePrefab,transform.position,transform.rotation);
		}
	}
	
	}
