using FENVENIA.PerformanceDebugger.Windows;

public partial class CalibrableInGameObject
{
    // The calibrated pose read at start (restore point), the model's own pose, and the pose before the last pass.
    private CalibrationOrigin _startingOriginFromFile;
    private CalibrationOriginInModel _originInModel;
    private CalibrationOrigin _originPosition;
}
