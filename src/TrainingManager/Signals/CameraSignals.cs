namespace TrainingManager.Signals
{
    // The training-manager camera controls: switch to the top-down or free camera, height slider, panning on/off.
    public class Camera2DModeSignal { }
    public class Camera3DModeSignal { }
    public class CameraSliderZoom { public float Value; }
    public class CameraEnableMovement { public bool Value; }
}
