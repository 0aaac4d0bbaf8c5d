/*
 * On component enable it turns off a VPStandardInput on the same object. On vehicle enable it
 * casts vehicle to VPVehicleController, switches the clutch to a torque converter and writes 1 to
 * the automatic shift input.
 */
using UnityEngine;
using VehiclePhysics;


public class WeridCoM : VehiclePhysics.VehicleBehaviour
{
    VPVehicleController vehicleController;
    public override void OnEnableComponent()
    {
        VPStandardInput input = GetComponent<VPStandardInput>();

        if (input != null)
        {
            input.enabled = false;
        }
    }

    public override void OnEnableVehicle()
    {
        vehicleController = (VPVehicleController)vehicle;
        vehicleController.clutch.type = Engine.ClutchType.TorqueConverter;
        vehicleController.data.Set(Channel.Input, InputData.AutomaticShift, 1);
    }
}
