using UnityEngine;

namespace Perception.Sensor
{
    // The box that ParkingSensor sweeps backwards: its start in the last vehicle's space (back point plus offset) and size.
    public partial class ParkingSensor
    {
        public Vector3 offsetLocalBackPoint;
        Vector3 localBackPoint, boxcastSize, boxcastHalfExtents;
    }
}
