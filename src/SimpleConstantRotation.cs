using UnityEngine;
using EdyCommonTools;
using VehiclePhysics;


/// <summary>
/// Simple script to rotate a target at a constant rate.
/// </summary>
public class SimpleConstantRotation : MonoBehaviour
	{
	public Transform target;				// Target to rotate

	public MathUtility.Axis localAxis = MathUtility.Axis.Forward;	// Local axis of rotation
	public float rate = 10.0f;						// Rotation rate in degrees per second


	/// <summary>
	/// With no target assigned, the object rotates itself. This is decided once, at enable.
	/// </summary>
	void OnEnable ()
	{
		if (target == null)
			target = transform;
	}


	/// <summary>
	/// Scaled by frame time so speed doesn't depend on frame rate: 10 deg/s is one turn every 36 s.
	/// </summary>
	void Update ()
	{
		if (target != null)
			target.Rotate( MathUtility.Vector( localAxis ), rate * Time.deltaTime );
	}

	}
