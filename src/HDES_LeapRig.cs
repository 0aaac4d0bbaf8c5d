using UnityEngine;

// The Leap Motion hands rig placed under the VR camera; fingerIndex is the index fingertip that touches cockpit controls.
public class HDES_LeapRig : MonoBehaviour
{
    public Transform fingerIndex;
}
