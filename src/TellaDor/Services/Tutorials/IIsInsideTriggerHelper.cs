/*
 * Finds the trigger GameObject by name and checks the eight corners of each matching vehicle's
 * size box in the collider's local space. A missing trigger or BoxCollider, or any corner outside,
 * gives false. If no vehicle matches the name, nothing can fail, so the result is true.
 */
using UnityEngine;
using VehicleDynamics;

namespace TellaDor.Services.Tutorials
{
    public interface IIsInsideTriggerHelper
    {
        bool IsInsideTrigger(string triggerName, string vehicleName);
    }

    // Whether the user's vehicles (or the one named) lie wholly inside a trigger zone's box collider, corner by corner.
    public class IsInsideTriggerHelper : IIsInsideTriggerHelper
    {
        readonly IVehicleService vehicles;

        public IsInsideTriggerHelper(IVehicleService vehicles) { this.vehicles = vehicles; }

        public bool IsInsideTrigger(string triggerName, string vehicleName)
        {
            var trigger = GameObject.Find(triggerName)?.GetComponent<BoxCollider>();
            if (trigger == null) return false;
            var half = trigger.size * 0.5f;
            foreach (var vehicle in vehicles)
            {
                if (!string.IsNullOrEmpty(vehicleName) && vehicle.Model3D.name != vehicleName) continue;
                var size = vehicle.Dynamics.VehicleSizeQuery.Size;
                for (int i = 0; i < 8; i++)
                {
                    // Bits of i choose the corner: bit 0 for x, bit 1 for y, bit 2 for z. X and z
                    // are centred on the model origin, and y runs from the origin up to size.y.
                    // For example, i = 5 (binary 101) gives (0.5·size.x, 0, 0.5·size.z).
                    var corner = new Vector3(((i & 1) - 0.5f) * size.x, (i >> 1 & 1) * size.y, ((i >> 2 & 1) - 0.5f) * size.z);
                    // The corner goes from model space to world space, then into the trigger's
                    // local space minus its centre, so the trigger's rotation and scale are
                    // accounted for.
                    var p = trigger.transform.InverseTransformPoint(vehicle.Model3D.transform.TransformPoint(corner)) - trigger.center;
                    if (Mathf.Abs(p.x) > half.x || Mathf.Abs(p.y) > half.y || Mathf.Abs(p.z) > half.z) return false;
                }
            }
            return true;
        }
    }
}

namespace TellaDor.Creators.TrainingManager { }
