// Stand-in for Edy's vehicle physics (VehiclePhysics): the vehicle base component. No dynamics are simulated.
using UnityEngine;

namespace VehiclePhysics
{
    public class VehicleBase : MonoBehaviour
    {
    }
}
