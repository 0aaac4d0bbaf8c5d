/*
 * Blocks every input channel of the vehicle's VPStandardInput while this behaviour is active. On
 * enable it saves the six disable flags and then sets all of them true. On disable it writes the
 * saved values back. If no VPStandardInput is found among the vehicle's children, the component
 * switches itself off.
 */
using UnityEngine;

using VehiclePhysics;
public class DisableStandardInputDevices : VehiclePhysics.VehicleBehaviour {

	bool m_steerInput;
	bool m_throttleInput;
	bool m_brakeInput;
	bool m_handbrakeInput;
	bool m_clutchInput;
	bool m_gearShiftInput;

	VPStandardInput m_standardInput;


	public override void OnEnableVehicle ()
	{
		m_standardInput = vehicle.GetComponentInChildren<VPStandardInput>();
		// Turning the component off stops it from running any further with nothing to block.
		if (m_standardInput == null) {
			enabled = false;
			return;
		}

		// The flags are saved before they are overwritten, so disabling restores the earlier state
		// instead of clearing every flag.
		m_steerInput = m_standardInput.disableSteerInput;
		m_throttleInput = m_standardInput.disableThrottleInput;
		m_brakeInput = m_standardInput.disableBrakeInput;
		m_handbrakeInput = m_standardInput.disableHandbrakeInput;
		m_clutchInput = m_standardInput.disableClutchInput;
		m_gearShiftInput = m_standardInput.disableGearShiftInputs;

		m_standardInput.disableSteerInput = true;
		m_standardInput.disableThrottleInput = true;
		m_standardInput.disableBrakeInput = true;
		m_standardInput.disableHandbrakeInput = true;
		m_standardInput.disableClutchInput = true;
		m_standardInput.disableGearShiftInputs = true;
	}

	public override void OnDisableVehicle()
	{
		// Restores exactly what OnEnableVehicle saved, including flags that were already true
		// before.
		m_standardInput.disableSteerInput = m_steerInput;
		m_standardInput.disableThrottleInput = m_throttleInput;
		m_standardInput.disableBrakeInput = m_brakeInput;
		m_standardInput.disableHandbrakeInput = m_handbrakeInput;
		m_standardInput.disableClutchInput = m_clutchInput;
		m_standardInput.disableGearShiftInputs = m_gearShiftInput;
	}




}
