/*
 * Cycles a VPVehicleController between two speeds for acceleration and braking tests. Start turns
 * off the standard and device input components and puts the automatic gearbox in D. Each physics
 * step then requests ignition until the engine runs, applies throttle below minSpeed and brake
 * above maxSpeed.
 */
using UnityEngine;
using VehiclePhysics;

[RequireComponent(typeof(VehiclePhysics.VPVehicleController))]
public class AccelerationTest : MonoBehaviour
{
	[SerializeField]
	private VPVehicleController vpVehicle = null;
	[Range(0f, 1f)]
	public float throttle = 1f;

	[Range(0f, 1f)]
	public float brake = 1f;

	public float maxSpeed;
	public float minSpeed;

	public bool isBraking;
	public bool isAccelerating;

	void Start()
	{
		VPStandardInput input = vpVehicle.GetComponent<VPStandardInput>();
		VPDeviceInput secInput = vpVehicle.GetComponent<VPDeviceInput>();

		if (input != null)
		{
			input.enabled = false;
		}

		if (secInput != null)
		{
			secInput.enabled = false;
		}

		vpVehicle.gearbox.type = Gearbox.Type.Automatic;

		if (vpVehicle.gearbox.type == Gearbox.Type.Automatic)
		{
			// The shift selector is written through the input channel because both input
			// components that would normally write it are disabled.
			vpVehicle.data.Set(Channel.Input, InputData.AutomaticShift, (int)Gearbox.AutomaticGear.D);
		}

		isBraking = false;
		isAccelerating = false;
	}

	void FixedUpdate()
	{
		// While the engine is off, the step only requests ignition and leaves the pedals
		// untouched.
		if (StartingEngine())
		{
			return;
		}

		float speedInMeterSecond = SpeedInMeterPerSecond();

		// Between minSpeed and maxSpeed neither branch runs, so the last pedal commands and flags
		// stay latched, which makes the car swing between the two limits.
		if (speedInMeterSecond < minSpeed)
		{
			Accelerate(throttle);
			Brake(0);

			isAccelerating = true;
			isBraking = false;

			return;
		}

		if (speedInMeterSecond > maxSpeed)
		{
			Accelerate(0);
			Brake(brake);

			isAccelerating = false;
			isBraking = true;
		}
	}

	private bool StartingEngine()
	{
		if (IsEngineWorking() == false)
		{
			vpVehicle.data.Set(Channel.Input, InputData.Ignition, 1);
			return true;
		}

		return false;
	}

	private void Accelerate(float pedal)
	{
		// The data bus takes pedal positions as integers in units of 1/10000, so 0.7 becomes 7000.
		int percent = Mathf.RoundToInt(pedal * 10000);
		vpVehicle.data.Set(Channel.Input, InputData.Throttle, percent);
	}

	private void Brake(float pedal)
	{
		int percent = Mathf.RoundToInt(pedal * 10000);
		vpVehicle.data.Set(Channel.Input, InputData.Brake, percent);
	}

	private float SpeedInMeterPerSecond()
	{
		// The bus value is in thousandths of a metre per second, so 42000 becomes 42 m/s.
		return vpVehicle.data.Get(Channel.Vehicle, VehicleData.Speed) / 1000f;
	}

	private bool IsEngineWorking()
	{
		return vpVehicle.data.Get(Channel.Vehicle, VehicleData.EngineState) > 0;
	}

	private void Reset()
	{
		vpVehicle = GetComponent<VPVehicleController>();
		maxSpeed = 42f;
		minSpeed = 2.5f;
		throttle = 1;
		brake = 0.7f;
	}
}
