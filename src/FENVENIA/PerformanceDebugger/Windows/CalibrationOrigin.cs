using UnityEngine;

namespace FENVENIA.PerformanceDebugger.Windows
{
    // A calibrable piece with the pose it had before it was moved.
    public struct CalibrationOrigin
    {
        public CalibrableObject go;
        public Vector3 originalPos;
        public Quaternion originalRot;

        public CalibrationOrigin(CalibrableObject obj, Vector3 pos, Quaternion rot)
        {
            go = obj;
            originalPos = pos;
            originalRot = rot;
        }
    }

    // A piece's pose as the vehicle model places it.
    public struct CalibrationOriginInModel
    {
        public GameObject go;
        public Vector3 pos;
        public Quaternion rot;

        public CalibrationOriginInModel(GameObject go, Vector3 pos, Quaternion rot)
        {
            this.go = go;
            this.pos = pos;
            this.rot = rot;
        }
    }
}
