using UnityEngine;

namespace TellaDor.Services
{
    // Contract part for the camera area (area 10): only what the VR scene service reads. Merge with area 10's interface.
    public interface IAWSCameraService
    {
        Transform MainCamera { get; }
    }
}
