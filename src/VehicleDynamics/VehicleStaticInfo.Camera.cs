using System.Collections.Generic;
using TellaDor.Services.AWSCamera;

namespace VehicleDynamics
{
    // The vehicle's own camera settings and behaviours (replace the scene's when not empty); null keeps the scene's.
    public partial class VehicleStaticInfo
    {
        public VehicleCameraSettings CameraSettings;
    }

    public class VehicleCameraSettings
    {
        public List<LogicCameraSetting> CameraSettings = new List<LogicCameraSetting>();
        public List<AbstractCameraBehaviourData> BehaviourData = new List<AbstractCameraBehaviourData>();
    }
}
