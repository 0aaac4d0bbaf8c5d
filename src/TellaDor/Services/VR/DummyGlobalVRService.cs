/*
 * Stands in for the VR service when VR is not used. It reports ready at all times and says there
 * is no VR headset or Leap Motion. It returns zero vectors for calibration and ignores calibration
 * and debug calls.
 */
using UnityEngine;

namespace TellaDor.Services.VR
{
    public class DummyGlobalVRService : IGlobalVRService
    {
        #region IGlobalService implementation

        public string ServiceName
        {
            get
            {
                return "DummyGlobalVRService";
            }
        }

        public bool IsServiceReady
        {
            get
            {
                return true;
            }
        }

        public event ServiceReady OnServiceReady;
        /// <summary>
        /// Declared but never raised here.
        /// </summary>
        public event ServiceInitializationFailed OnServiceFailed;

        #endregion


        public void GlobalInitialization()
        {
            // Reaches only handlers subscribed before this call. IsServiceReady is already true
            // beforehand.
            OnServiceReady?.Invoke(this);
        }

        public bool IsVR()
        {
            return false;
        }

        public bool UsesLeapMotion()
        {
            return false;
        }

        public void LoadCalibration()
        {
        }

        public void LoadCalibration(string vehicle)
        {
        }

        public Vector3 GetCalibratedPosition(CalibrableObject.CalibrablePiece piece)
        {
            return Vector3.zero;
        }

        public Vector3 GetCalibratedRotation(CalibrableObject.CalibrablePiece piece)
        {
            return Vector3.zero;
        }

        public void DebugBaseStations(bool debug)
        {
        }

        public void SetDebugCenter(Transform parent)
        {
        }
    }
}
