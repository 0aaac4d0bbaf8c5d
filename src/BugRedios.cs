/*
 * Each physics step moves the wheel collider down and its suspension anchor toward zero by
 * bugRatio. A negative wheel applies this to every wheel, and any other value applies it only to
 * the wheel at that index.
 */
using UnityEngine;


public class BugRedios : VehiclePhysics.VehicleBehaviour
{
	public int wheel;

	[Range(0, 1)]
	public float bugRatio;

	public override void FixedUpdateVehicle ()
	{
		if (wheel < 0) {

			foreach (VehiclePhysics.VehicleBase.WheelState ws in vehicle.wheelState)
				SetBugRatio( ws, bugRatio );
			}
		else
			SetBugRatio( vehicle.wheelState[wheel], bugRatio );
	}

	/// <summary>
	/// EnableBug and DisableBug set the same values that SetBugRatio gives at ratio 1 and ratio 0.
	/// </summary>
	void EnableBug (VehiclePhysics.VehicleBase.WheelState ws)
	{
		Vector3 pos = ws.wheelCol.transform.localPosition;
		pos.y = -0.325f;
		ws.wheelCol.transform.localPosition = pos;
		ws.wheelCol.suspensionAnchor = 0;
	}

	void DisableBug (VehiclePhysics.VehicleBase.WheelState ws)
	{
		Vector3 pos = ws.wheelCol.transform.localPosition;
		pos.y = -0.075f;
		ws.wheelCol.transform.localPosition = pos;
		ws.wheelCol.suspensionAnchor = 1.0f;
	}

	void SetBugRatio (VehiclePhysics.VehicleBase.WheelState ws, float ratio)
	{
		Vector3 pos = ws.wheelCol.transform.localPosition;
		// Ratio 0 gives y -0.075 and anchor 1, ratio 1 gives y -0.325 and anchor 0, and 0.5 gives
		// y -0.2 and anchor 0.5.
		pos.y = Mathf.Lerp( -0.075f, -0.325f, ratio );
		ws.wheelCol.transform.localPosition = pos;
		ws.wheelCol.suspensionAnchor = Mathf.Lerp( 1.0f, 0.0f, ratio );
	}
	
}
