using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace TellaDor.Services.AWSCamera
{
    public interface ILogicCamera
    {
        void ApplyBreathalyerLevel(BreathalyzerLevel level);
        void ApplyTirednessLevel(TirednessLevel level);
        void ApplyNextTirednessLevel(bool nextLevel);
        void ApplyNextBreathalyerLevel(bool nextLevel);
    }

    // Tells whether something is over the camera (a roof within CeilingHeight), raising OnCeilingChanged when that changes.
    public class CameraPerceptionController
    {
        public float CeilingHeight = 30f;
        bool? underCeiling;
        public event CeilingChanged OnCeilingChanged;

        public void Perceive(Vector3 position)
        {
            bool now = Physics.Raycast(new Ray(position, Vector3.up), out RaycastHit _, CeilingHeight, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            if (underCeiling == now) return;
            underCeiling = now;
            OnCeilingChanged?.Invoke(now);
        }
    }

    // A camera rig: one camera per logic screen, moved after each frame by its behaviour toward its pivot; impairments are
    // post-processing on its volume (drunkenness: double-vision aberration; tiredness: closing vignette).
    public class LogicCamera : MonoBehaviour, ILogicCamera
    {
        public AbstractCameraBehaviourData Behaviour { get; set; }
        public Pivot Pivot { get; set; }
        public PIVOT_TYPE PivotType { get; set; }
        public LOGIC_CAMERAS RenderMode { get; set; }
        // The exercise's field of view (CamParams), kept over the render modes' own.
        public float? ExerciseFieldOfView { get; set; }
        public CameraPerceptionController PerceptionController { get; } = new CameraPerceptionController();
        public BreathalyzerLevel Breathalyzer { get; private set; }
        public TirednessLevel Tiredness { get; private set; }
        public PostProcessVolume Volume { get; private set; }

        void Awake()
        {
            Volume = gameObject.AddComponent<PostProcessVolume>();
            Volume.isGlobal = true;
            Volume.profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            Volume.profile.AddSettings<ChromaticAberration>();
            Volume.profile.AddSettings<Vignette>();
        }

        public void Follow() => Behaviour?.Apply(transform, Pivot != null ? Pivot.transform : null, Time.deltaTime);

        void LateUpdate()
        {
            Follow();
            PerceptionController.Perceive(transform.position);
        }

        public void EnableInstancedCamerasWithLayer(bool enable, string layer)
        {
            int l = LayerMask.NameToLayer(layer);
            foreach (var c in GetComponentsInChildren<Camera>(true).Where(c => c.gameObject.layer == l)) c.enabled = enable;
        }

        public void ApplyBreathalyerLevel(BreathalyzerLevel level)
        {
            Breathalyzer = level;
            Volume.profile.TryGetSettings(out ChromaticAberration ca);
            ca.intensity.Override((int)level / 3f);
        }

        public void ApplyTirednessLevel(TirednessLevel level)
        {
            Tiredness = level;
            Volume.profile.TryGetSettings(out Vignette v);
            v.intensity.Override(0.2f * (int)level);
        }

        // true: one level worse, false: one level better (within NONE..HIGH).
        public void ApplyNextTirednessLevel(bool nextLevel) => ApplyTirednessLevel((TirednessLevel)Mathf.Clamp((int)Tiredness + (nextLevel ? 1 : -1), 0, 3));
        public void ApplyNextBreathalyerLevel(bool nextLevel) => ApplyBreathalyerLevel((BreathalyzerLevel)Mathf.Clamp((int)Breathalyzer + (nextLevel ? 1 : -1), 0, 3));
    }

    public interface IAWSCameraSystem
    {
        ILogicCamera CreateCamera(LogicCameraSetting setting, CamParams camParams);
        void ChangeBehaviour(ILogicCamera cam, ICameraBehaviourData data);
        void ChangeRenderMode(ILogicCamera cam, LogicCameraSetting setting);
        void ChangePivot(ILogicCamera cam, Pivot pivot, PIVOT_TYPE type);
    }

    // Builds logic cameras and sets their behaviour, render mode and pivot.
    public class AWSCameraSystem : IAWSCameraSystem
    {
        public ILogicCamera CreateCamera(LogicCameraSetting setting, CamParams camParams)
        {
            // Cameras are named by display, Camera_<i>, as the debug windows look for them; a one-screen rig is itself the camera.
            var cam = new GameObject(setting.Screens == 1 ? "Camera_0" : "LogicCamera_" + setting.CameraType).AddComponent<LogicCamera>();
            cam.ExerciseFieldOfView = camParams?.FieldOfView;
            if (setting.Screens == 1) cam.gameObject.AddComponent<Camera>();
            else for (int i = 0; i < setting.Screens; i++)
            {
                var c = new GameObject("Camera_" + i).AddComponent<Camera>();
                c.transform.SetParent(cam.transform, false);
                c.targetDisplay = i;
                // Side screens look 60 degrees apart around the middle one.
                c.transform.localRotation = Quaternion.Euler(0f, 60f * (i - (setting.Screens - 1) * 0.5f), 0f);
            }
            ChangeRenderMode(cam, setting);
            return cam;
        }

        public void ChangeBehaviour(ILogicCamera cam, ICameraBehaviourData data)
        {
            var lc = (LogicCamera)cam;
            lc.Behaviour = (AbstractCameraBehaviourData)data;
            lc.Follow();
        }

        public void ChangeRenderMode(ILogicCamera cam, LogicCameraSetting setting)
        {
            var lc = (LogicCamera)cam;
            lc.RenderMode = setting.CameraType;
            foreach (var c in lc.GetComponentsInChildren<Camera>(true))
            {
                // The exercise's field of view holds for the whole exercise on every view but the external ones.
                c.fieldOfView = setting.CameraType == LOGIC_CAMERAS.EXTERNAL ? setting.FieldOfView : lc.ExerciseFieldOfView ?? setting.FieldOfView;
                c.nearClipPlane = setting.Near;
                c.farClipPlane = setting.Far;
                c.cullingMask = setting.CullingMask();
            }
        }

        public void ChangePivot(ILogicCamera cam, Pivot pivot, PIVOT_TYPE type)
        {
            var lc = (LogicCamera)cam;
            lc.Pivot = pivot;
            lc.PivotType = type;
            lc.Follow();
        }
    }

    // Seat adjustment of the driving view: once activated, arrows and PageUp/PageDown move the current pivot by Step each
    // frame (right/left, forward/back, up/down); Return ends it.
    public class AWSCameraConfigurator : MonoBehaviour
    {
        public float Step = 0.01f;
        public bool Active { get; private set; }

        public void Activate() => Active = true;

        void Update()
        {
            if (!Active) return;
            var pivot = GetComponent<IAWSCameraService>()?.CurrentPivot;
            if (Input.GetKeyDown(KeyCode.Return) || pivot == null) { Active = false; return; }
            var d = new Vector3(Axis(KeyCode.RightArrow, KeyCode.LeftArrow), Axis(KeyCode.PageUp, KeyCode.PageDown), Axis(KeyCode.UpArrow, KeyCode.DownArrow));
            pivot.transform.localPosition += d * Step;
        }

        static float Axis(KeyCode plus, KeyCode minus) => (Input.GetKey(plus) ? 1f : 0f) - (Input.GetKey(minus) ? 1f : 0f);
    }
}
