using UnityEngine;

using System.Linq;

using VehiclePhysics;


/// <summary>
/// Mute the assigned AudioSource for the car when the RPMs are below a certain running threshold.
/// This prevents the car from sounding when it's parked.
/// </summary>

public class MuteAudioSourceBelowRpms : VehicleBehaviour
	{
	// Assigned AudioSource must be directly driven by the value of the engine RPMs.

	public AudioSource audioSource;
	public float minRpm = 500.0f;


	/// <summary>
	/// Checked on every vehicle update, so the sound comes back as soon as the threshold is crossed
	/// again.
	/// </summary>
	public override void UpdateVehicle ()
	{
		if (audioSource == null)
			return;

		// The data channel holds integers scaled by 1000.
		float engineRpm = vehicle.data.Get( Channel.Vehicle, VehicleData.EngineRpm ) / 1000.0f;
		audioSource.mute = (engineRpm < minRpm);
	}


	}
