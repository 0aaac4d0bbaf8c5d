using UnityEngine;

namespace TellaDor.Services.VR
{
    // The program-wide VR state: XR on or off, Leap Motion, the base-station debug model and the calibrated cockpit poses.
    public interface IGlobalVRService : IGlobalService
    {
        bool IsVR();
        bool UsesLeapMotion();
        void LoadCalibration();
        void LoadCalibration(string vehicle);
        Vector3 GetCalibratedPosition(CalibrableObject.CalibrablePiece piece);
        Vector3 GetCalibratedRotation(CalibrableObject.CalibrablePiece piece);
        void DebugBaseStations(bool debug);
        void SetDebugCenter(Transform parent);
    }

    // The scene's VR set-up; CalibrableObject waits for its ready.
    public interface ISceneVRService : ISceneService
    {
        GameObject FingerIndexRef { get; set; }
    }
}
