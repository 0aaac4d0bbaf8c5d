using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Serialization;
using UnityEngine;

namespace TellaDor.Services.AWSCamera
{
    public enum CAMERA_BEHAVIOUR { PARENT, PARENT_VR, SIM_DRIVER, BLOCK_TRANSFORM }
    public enum LOGIC_CAMERAS { MAIN, EXTERNAL, VR, OTHER }
    public enum PIVOT_TYPE { DRIVING, PASSENGER, EXTERNAL }
    public enum PIVOT_SOURCE { LOCAL, REMOTE }
    public enum APPLY_ON_CAMERA { PI_CAMERA }
    public enum BreathalyzerLevel { NONE, LOW, MEDIUM, HIGH }
    public enum TirednessLevel { NONE, LOW, MEDIUM, HIGH }

    public delegate void CameraPivotChanged(ILogicCamera cam, Pivot pivot, PIVOT_TYPE type);
    public delegate void LogicCameraCreated();
    public delegate void CeilingChanged(bool value);

    // How a logic camera renders: one camera per logic screen, its view and the layers it leaves out.
    [Serializable]
    public class LogicCameraSetting
    {
        public LOGIC_CAMERAS CameraType;
        public int Screens = 1;
        public float FieldOfView = 60f, Near = 0.1f, Far = 2000f;
        public List<string> HiddenLayers = new List<string>();

        public int CullingMask()
        {
            int mask = -1;
            foreach (var l in HiddenLayers) { int i = LayerMask.NameToLayer(l); if (i >= 0) mask &= ~(1 << i); }
            return mask;
        }

        public override string ToString() => $"{CameraType} x{Screens} fov {FieldOfView.ToString(CultureInfo.InvariantCulture)}";
    }

    // The exercise's camera parameters: the field of view from the exercise parameter CAMERA_FOV, if given.
    public class CamParams
    {
        public const string FovKey = "CAMERA_FOV";
        public float? FieldOfView;

        public CamParams() { }
        public CamParams(IExerciseConfiguration exercise)
        {
            if (exercise?.Parameters != null && exercise.Parameters.TryGetValue(FovKey, out var fov) &&
                float.TryParse(fov, NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) FieldOfView = f;
        }
    }

    public interface ICameraBehaviourData
    {
        GameObject Target { set; }
        Pivot Pivot { set; }
    }

    // How a logic camera follows its pivot each frame.
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "$kind")]
    [JsonDerivedType(typeof(ParentBehaviourData), "Parent")]
    [JsonDerivedType(typeof(SimDriverBehaviourData), "SimDriver")]
    [JsonDerivedType(typeof(BlockTransformBehaviourData), "Block")]
    public abstract class AbstractCameraBehaviourData : ICameraBehaviourData
    {
        public CAMERA_BEHAVIOUR Behaviour;
        [JsonIgnore] public GameObject Target { get; set; }
        [JsonIgnore] public Pivot Pivot { get; set; }
        [JsonIgnore] public PIVOT_TYPE PivotType { get; set; }
        public abstract void Apply(Transform camera, Transform pivot, float deltaTime);
        public override string ToString() => $"{GetType().Name} {Behaviour}";
    }

    // The camera is a child of the pivot at its origin; in VR the headset keeps the local rotation.
    public class ParentBehaviourData : AbstractCameraBehaviourData
    {
        public override void Apply(Transform camera, Transform pivot, float deltaTime)
        {
            if (pivot == null) return;
            if (camera.parent != pivot) camera.SetParent(pivot, false);
            camera.localPosition = Vector3.zero;
            if (Behaviour != CAMERA_BEHAVIOUR.PARENT_VR) camera.localRotation = Quaternion.identity;
        }
    }

    // The driver's head: it eases toward the pivot (plus the eye offset) with the given stiffness, so it lags behind sudden moves.
    public class SimDriverBehaviourData : AbstractCameraBehaviourData
    {
        public float[] EyeOffset = { 0f, 0f, 0f };
        public float Stiffness = 10f;

        public override void Apply(Transform camera, Transform pivot, float deltaTime)
        {
            if (pivot == null) return;
            if (camera.parent != null) camera.SetParent(null, true);
            var goal = pivot.TransformPoint(new Vector3(EyeOffset[0], EyeOffset[1], EyeOffset[2]));
            camera.position = Vector3.Lerp(camera.position, goal, Mathf.Clamp01(Stiffness * deltaTime));
            camera.rotation = pivot.rotation;
        }
    }

    // The camera stays where it is, in the world.
    public class BlockTransformBehaviourData : AbstractCameraBehaviourData
    {
        public override void Apply(Transform camera, Transform pivot, float deltaTime)
        {
            if (camera.parent != null) camera.SetParent(null, true);
        }
    }

    // Logic-camera overrides of the configuration (each one, when set, replaces the setting of its type).
    public class LogicCamerasConfigurableSetting : ConfigurableSetting
    {
        public LogicCameraSetting SimulationCameraSetting, SimulationExternalCameraSetting, VRCameraSetting, PassengerCameraSetting;
    }

    // The scenery's camera setting (fetched by the camera service).
    public class CameraScenerySetting : ConfigurableSetting { }
}
