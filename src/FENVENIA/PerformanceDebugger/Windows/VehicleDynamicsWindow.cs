/*
 * Draws a one-button window that resets the physics inertia tensor of every VehicleBase in the
 * scene, so the rigidbody computes it again from its colliders.
 */
using UnityEngine;
using VehiclePhysics;

namespace FENVENIA.PerformanceDebugger.Windows
{
    public class VehicleDynamicsWindow : BaseWindow
    {
        /// <summary>
        /// Desired size of the window.
        /// </summary>
        private Vector2 size = new Vector2(250f, 200f);

        protected override Vector2 WindowSize() { return size; }

        protected override void PrintWindow()
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Reset Inertia Tensor"))
            {
                ResetInertiaTensor();
            }
            GUILayout.EndHorizontal();
        }

        private void ResetInertiaTensor()
        {
            VehicleBase[] vehicles = Object.FindObjectsOfType<VehicleBase>();
            foreach (var vehicle in vehicles)
            {
                // The reset goes through each vehicle's cached Rigidbody; vehicles created after
                // the click are not affected.
                vehicle.cachedRigidbody.ResetInertiaTensor();
            }
        }
    }
}
