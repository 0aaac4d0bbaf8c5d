/*
 * Drives a 3DOF motion platform through JALTALOR3DOFHandler. Start runs as a coroutine on the
 * injected coroutine service and reports the outcome through a callback. After that, pitch and
 * acceleration updates are each converted to the 0..1 range, cached and sent together, so every
 * motion call carries the latest value of both. Both caches start at 0.5 on every axis.
 */
using System;
using System.Collections.Generic;
using TellaDor.Services;
using UnityEngine;
using Zenject;

public partial class PlatformService : IPlatformService
{
	[Inject]
	private ICoroutineService coroutineService;
	private bool isActive;
	private Vector2 _pitch;
	
	public PlatformService()
	{
		_pitch =  new Vector2(0.5f, 0.5f);
        _acceleration = new Vector3(0.5f, 0.5f, 0.5f);
    }
	
	public void StartPlatform(Action<bool> startedAction)
	{
		coroutineService.StartCoroutine(this, InitPlatform(startedAction));
	}
	
	private IEnumerator<float> InitPlatform(Action<bool> startedAction)
	{
		if (JALTALOR3DOFHandler.Start3DOF() <= 0)
		{
			// A non-positive start result reports failure without touching isActive.
			startedAction(false);
			yield break;
		}
        
        
        bool activated = false;
		// Up to ten attempts: send command 1, yield twice, then poll status 0. A non-zero status
		// ends the loop as activated.
		for (int i = 0; i<10; i++)
		{
			JALTALOR3DOFHandler.SendCommand3DOF(1, 0);
			yield return 0f;
			yield return 0f;	//Wait one frame to allow in-process communications to finish
			if (JALTALOR3DOFHandler.GetStatus3DOF(0) != 0)
			{
				activated = true;
				break;
			}
		}
		// Reached after a successful poll or after all ten attempts fail. Across both exit paths
		// of the coroutine the callback runs exactly once per start.
		isActive = activated;
		startedAction(activated);
	}	
	
	public bool IsPlatfomInitialized()
	{
		return isActive;
	}

    /// <summary>
    /// Stop the 3DOF platform
    /// </summary>
	public void StopPlatform()
	{
		JALTALOR3DOFHandler.Close3DOF();
		isActive = false;
	}

    public void ToInitialPosition()
	{
		JALTALOR3DOFHandler.UpdateMotion3DOF(0.5f, 0.5f, 0.5f, 0.5f, 0.5f);
    }

	public void UpdatePitch(float roll, float pitch)
	{
		UpdatePitch(new Vector2(roll, pitch));
	}

	void UpdatePitch(Vector2 pitch)
	{
		_pitch = OutputTo3DofConverter.To3DofPitch(pitch);
		UpdateMotion();
	}

	public void UpdateAcceleration(float x, float y, float z)
	{
		UpdateAcceleration(new Vector3(x, y, z));
	}

	public void UpdateAcceleration(Vector3 acceleration)
	{
		_acceleration = OutputTo3DofConverter.To3DofAcceleration(acceleration);
		UpdateMotion();
	}

	void UpdateMotion()
	{
		JALTALOR3DOFHandler.UpdateMotion3DOF(_pitch.x, _pitch.y, _acceleration.x, _acceleration.y, _acceleration.z);
	}

	public Vector3 GetCurrentAcceleration()
	{
		return OutputTo3DofConverter.ToVehicleAcceleration(_acceleration);
    }

    public void PlayRumble(RumbleType type, float intensity)
	{
		JALTALOR3DOFHandler.PlayRumble3DOF(type.Value, intensity);
	}

	public void StopRumble()
	{
		JALTALOR3DOFHandler.StopRumble3DOF();
	}
}
