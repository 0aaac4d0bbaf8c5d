namespace TellaDor.Services.VR
{
    // Contract part for the camera area (the VR area owns the rest of this service): whether a headset is in use.
    public partial interface IGlobalVRService : IGlobalService
    {
        bool IsVR();
    }
}
