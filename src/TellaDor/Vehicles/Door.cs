using UnityEngine;

namespace TellaDor.Vehicles
{
    // A door of the vehicle (bus doors); named by VehicleEventLogFactory's door-toggle handler.
    public class Door : MonoBehaviour
    {
    }
}
