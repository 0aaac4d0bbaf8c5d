// Stand-in for Leap Motion's Unity core assets (Leap.Unity): LeapVRTemporalWarping, the device's manual mounting offset.
using UnityEngine;

namespace Leap.Unity
{
    public class LeapVRTemporalWarping : MonoBehaviour
    {
        public bool allowManualDeviceOffset;
        public float deviceOffsetYAxis = 0f;
        public float deviceOffsetZAxis = 0.12f;
        public float deviceTiltXAxis = 5f;
    }
}
