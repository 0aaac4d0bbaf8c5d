using UnityEngine;
using System.Linq;
using VehiclePhysics;
/// <summary>
/// Changes many settings for the vehicle and physics modeling. It also provides fixed cruise control and limitation values for vehicle testing (from a test window or command window, etc)
/// These values do NOT persist if the vehicle script is reloaded.
/// </summary>

public class VehicleTestSettings : VehicleBehaviour
{
	/// <summary>
	/// Enable cruise speed or limited speed for testing. Must assign a reference speed
	/// </summary>
	public enum SpeedControl
	{
		Disabled,
		Cruise,
		Limit
	}

	/// <summary>
	/// Converted with /3.6 to the m/s the controller expects: 100 km/h is about 27.8 m/s.
	/// </summary>
	public float speedInKph = 100.0f;
	
	public SpeedControl speedControl = SpeedControl.Disabled;

	[Space(5)]
	public bool limitedSteeringWithKeyboard = true;

	public float limitedSteeringSlip = 1.5f;
	
	VPStandardInput m_standardInput;
	VPVehicleController m_vehicleController;
	VPVehicleToolkit m_vehicleToolkit;
	
	bool m_originalSpeedLimiter;
	float m_originalSpeedLimit;
	
	/// <summary>
	/// The prefab checks only log errors and change nothing. Vehicles without driven axles skip
	/// them.
	/// </summary>
	public override void OnEnableVehicle ()
	{
		m_standardInput = vehicle.GetComponentInChildren<VPStandardInput>();
		m_vehicleController = vehicle.GetComponent<VPVehicleController>();
		if( m_vehicleController!=null && m_vehicleController.driveline.drivenAxles!=0 ){
			if ( m_vehicleController.steeringAids.limitMode!=0 || m_vehicleController.steeringAids.helpMode!=0) {
				Debug.LogError(m_vehicleController.gameObject.name+": There are some Steering Aids enabled in the vehicle! Ensure these are DISABLED in the prefab");
			}

			if ( m_vehicleController.gearbox.autoShift ) {
				Debug.LogError(m_vehicleController.gameObject.name+": Auto-shift is enabled in Manual transmission! Disable it");
			}
			if ( m_vehicleController.gearbox.type == Gearbox.Type.Manual && m_vehicleController.clutch.type != Engine.ClutchType.FrictionDisc ) {
				Debug.LogError(m_vehicleController.gameObject.name+": Manual transmission requires a standard clutch");
			}
			if ( m_vehicleController.gearbox.type == Gearbox.Type.Automatic && !m_vehicleController.gearbox.parkRequiresStopAndBrakes) {
				Debug.LogError(m_vehicleController.gameObject.name+": Automatic transmission requires strict park mode.");
			}
		}

		m_vehicleToolkit = vehicle.GetComponentInChildren<VPVehicleToolkit>();
		if( m_vehicleToolkit==null || !m_vehicleToolkit.setAutomaticGear || m_vehicleToolkit.automaticGearMode!=Gearbox.AutomaticGear.P ){
			Debug.LogError(vehicle.gameObject.name+": VPVehicleToolkit is not present or is not configured with setAutomaticGear = P");
		}
		// Save original cruise and limiter settings
		
		if (m_vehicleController != null) {
			// Captured once here. The Disabled mode writes these back every update.
			m_originalSpeedLimiter = m_vehicleController.speedControl.speedLimiter;
			m_originalSpeedLimit = m_vehicleController.speedControl.speedLimit;
		}
	}
	
	
	/// <summary>
	/// Turns cruise control off, puts the limiter flag and limit back and turns steering limits
	/// off, since UpdateVehicle may have left them on.
	/// </summary>
	public override void OnDisableVehicle ()
	{
		if (m_vehicleController != null) {
			m_vehicleController.speedControl.cruiseControl = false;
			m_vehicleController.speedControl.speedLimit = m_originalSpeedLimit;
			m_vehicleController.speedControl.speedLimiter = m_originalSpeedLimiter;
			m_vehicleController.steeringAids.limitMode = SteeringAids.LimitMode.Disabled;
		}
	}
	
	
	public override void UpdateVehicle ()
	{
		if (m_vehicleController != null) {
			m_vehicleController.steeringAids.limitProportionality = 1.0f;
			m_vehicleController.steeringAids.limitCustomSlip = limitedSteeringSlip;

			// The custom steering limit applies only while the standard input is actually
			// steering: component enabled and steer input not blocked.
			if (m_standardInput != null)
				m_vehicleController.steeringAids.limitMode =
					(limitedSteeringWithKeyboard && m_standardInput.enabled && !m_standardInput.disableSteerInput) ?
					SteeringAids.LimitMode.Custom : SteeringAids.LimitMode.Disabled;

			// Each mode sets both cruise and limiter flags, so switching modes at runtime never
			// leaves the two active together.
			m_vehicleController.speedControl.minSpeedForCC = 1.0f;
			if (speedControl == SpeedControl.Cruise) {
				m_vehicleController.speedControl.cruiseSpeed = speedInKph / 3.6f;
				m_vehicleController.speedControl.cruiseControl = true;
				m_vehicleController.speedControl.speedLimiter = false;
				}
			else if (speedControl == SpeedControl.Limit) {
				m_vehicleController.speedControl.speedLimit = speedInKph / 3.6f;
				m_vehicleController.speedControl.speedLimiter = true;
				m_vehicleController.speedControl.cruiseControl = false;
				}
			else {
				m_vehicleController.speedControl.cruiseControl = false;
				m_vehicleController.speedControl.speedLimit = m_originalSpeedLimit;
				m_vehicleController.speedControl.speedLimiter = m_originalSpeedLimiter;
				}
			}
	}
	
}
