using System.Collections.Generic;

namespace FENVENIA.PerformanceDebugger.Windows
{
    public partial class VRCalibrationWindow
    {
        // Pieces moved since the window opened, with their world pose before, for "Restore Original Positions".
        private List<CalibrationOrigin> originPositions;
    }
}
