/*
 * Drives a top-down camera as a PlayMaker state action. On entering, it points the owner straight
 * down and listens for bus signals that set the height, toggle movement or switch to the 3D state.
 * Each frame, Update turns input into a target position and eases the transform toward it. Pan
 * speed scales with how far away the scene under the mouse is, measured by averaging five physics
 * raycasts. Runtime-menu events move the same target to the default spot or to a chosen object.
 */
using HutongGames.PlayMaker;
using Rewired;
using TellaDor.Services;
using TrainingManager.Signals;
using UnityEngine;
using Zenject;
using System;
using System.Collections.Generic;
using System.Linq;

[ActionCategory("JALTALOR Camera")]
public partial class Fly2DCameraAction : FsmStateAction
{
    public FsmFloat ShiftAdd = 4.0f;
    public FsmFloat CamSens = 0.25f;
    public FsmFloat DampingHorizontal = 4.0f;
    public FsmFloat DampingVertical = 4.0f;
    public FsmFloat MoveSpeed = 50.0f;
    public FsmFloat MoveDamping = 5.0f;
    public FsmEvent To3DStateEvent;

    private Transform _cachedTransform;
    private IInputService _inputService;
    private IAWSCameraService cameraService;
    private SignalBus _signalBus;

    private Camera camera;

    /// <summary>
    /// Target height: the camera's y eases toward this value every frame, so the slider signal sets
    /// altitude directly.
    /// </summary>
    private float _valueFromSlider = 0.5f;
    private bool _enableMovement = true;

    private TMRuntimeMenu runtimeMenu;

    /// <summary>
    /// Pixel offset of the four extra sample rays from the mouse, one in each diagonal direction.
    /// </summary>
    private FsmFloat distanceBetweenRays = 300;
    /// <summary>
    /// Divisor that turns average ray distance into sensitivity; a distance of 1150 gives 1.0.
    /// </summary>
    private readonly int distanceCamsensRatio = 1150;
    private readonly int camSensKeyboardMultiplier = 5;
    private readonly float defaultCamSens = 0.25f;

    public override void Awake()
    {
        _cachedTransform = Owner.transform;
    }

    [Inject]
    void Construct(IInputService inputService, IAWSCameraService cameraService, SignalBus signalBus, TMRuntimeMenu runtimeMenu)
    {
        _inputService = inputService;
        this.cameraService = cameraService;
        // The Camera used by ShootRay is fetched when this event fires.
        cameraService.OnServiceReady += HandleOnCameraServiceReady;
        _signalBus = signalBus;
        this.runtimeMenu = runtimeMenu;
        // The menu handlers only set the target; the damping in Update then glides the camera
        // there.
        runtimeMenu.CameraToDefault += HandleOnCameraToDefault;
        runtimeMenu.FocusOnGameObject += HandleOnFocusOnGameObject;
    }

    private void HandleOnCameraToDefault()
    {
        _mPos = runtimeMenu.DefaultCameraPosition;
    }
    private void HandleOnFocusOnGameObject(GameObject go)
    {
        _mPos = go.transform.position;
    }

    public override void OnUpdate()
    {
        Update();
    }

    private void HandleOnCameraServiceReady(IService service)
    {
        camera = cameraService.MainCamera.GetComponent<Camera>();
        cameraService.OnServiceReady -= HandleOnCameraServiceReady;
    }

    public override void OnEnter()
    {
        _mPos = _cachedTransform.transform.position;
        // Euler(90,0,0) points the camera straight down, which puts transform.up along world Z, so
        // forward input pans across the ground.
        _cachedTransform.transform.rotation = Quaternion.Euler(90, 0, 0);

        _signalBus.Subscribe<Camera3DModeSignal>(HandleOnCameraOrthoModePressed);
        _signalBus.Subscribe<CameraSliderZoom>(HandleOnCameraSliderZoom);
        _signalBus.Subscribe<CameraEnableMovement>(HandleOnCameraEnableMovement);

    }

    public override void OnExit()
    {
        _signalBus.Unsubscribe<Camera3DModeSignal>(HandleOnCameraOrthoModePressed);
        _signalBus.Unsubscribe<CameraSliderZoom>(HandleOnCameraSliderZoom);
        _signalBus.Unsubscribe<CameraEnableMovement>(HandleOnCameraEnableMovement);
    }

    private void HandleOnCameraOrthoModePressed()
    {
        Fsm.Event(To3DStateEvent);
    }

    private void HandleOnCameraSliderZoom(CameraSliderZoom signal)
    {
        _valueFromSlider = signal.Value;
    }

    private void HandleOnCameraEnableMovement(CameraEnableMovement signal)
    {
        _enableMovement = signal.Value;
    }

    private void Update()
    {
        if (_inputService == null)
        {
            return;
        }

        // A MoveSpeed of zero or less skips all input, but the damping at the end still runs and
        // keeps easing toward the last target.
        if (MoveSpeed.Value > 0f)
        {
            float moveZ = MoveSpeed.Value * Time.deltaTime;
            if (_inputService.GetButton(Actions.Run))
            {
                moveZ *= ShiftAdd.Value;
            }

            float deltaForward = 0;
            float deltaRight = 0;
            if (_inputService.GetButton(Actions.ZoomCameraHold) && _enableMovement)
            {
                // While the zoom button is held, the pointer axes pan the view, and CamSens is
                // recomputed from scene distance, replacing its previous value.
                CamSens.Value = CalculateCamSens();

                deltaForward = _inputService.GetAxis(Actions.ZoomCameraY) * CamSens.Value;
                // Only the pointer X axis is negated, so a positive value moves the camera along
                // -right.
                deltaRight = -_inputService.GetAxis(Actions.ZoomCameraX) * CamSens.Value;
            }
            else if (_enableMovement)
            {
                // Keyboard panning uses five times the distance-based sensitivity; for example,
                // 0.5 becomes 2.5.
                CamSens.Value = CalculateCamSens() * camSensKeyboardMultiplier;

                deltaForward = _inputService.GetAxis(Actions.Vertical) * CamSens.Value;
                deltaRight = _inputService.GetAxis(Actions.Strafe) * CamSens.Value;
            }

            _mPos += deltaRight * _cachedTransform.right * moveZ;
            // Height eases toward the slider value with t = moveZ, which Lerp clamps to 1. At
            // speed 50 and 0.02 s frames, moveZ is 1, so y snaps straight to the slider value.
            _mPos = new Vector3(_mPos.x, Mathf.Lerp(_mPos.y, _valueFromSlider, moveZ), _mPos.z);
            Vector3 up = new Vector3(_cachedTransform.up.x, _cachedTransform.up.y, _cachedTransform.up.z);
            _mPos += deltaForward * up.normalized * moveZ;
        }

        // With MoveDamping 5 and 0.02 s frames, the transform closes 10% of the remaining gap to
        // the target each frame.
        _cachedTransform.localPosition = Vector3.Lerp(_cachedTransform.localPosition, _mPos, MoveDamping.Value * Time.deltaTime);
    }

    /// <summary>
    /// Example: hits at 500, 600 and 650 average 583.3, giving 583.3 / 1150 ≈ 0.507. When nothing
    /// is hit, the result is 0 and the default of 0.25 is used instead.
    /// </summary>
    private float CalculateCamSens()
    {
        float distance = MouseMultiRayDistance();
        if (distance == 0f)
        {
            return defaultCamSens;
        }

        return distance / distanceCamsensRatio;
    }

    private float MouseMultiRayDistance()
    {
        // Sampling the cursor point plus four diagonal points still gives hits when the cursor
        // itself is over empty space.
        List<Vector3> screenPoints = new List<Vector3>();
        screenPoints.Add(Input.mousePosition);
        screenPoints.Add(Input.mousePosition + new Vector3(-distanceBetweenRays.Value, distanceBetweenRays.Value, 0));
        screenPoints.Add(Input.mousePosition + new Vector3(distanceBetweenRays.Value, distanceBetweenRays.Value, 0));
        screenPoints.Add(Input.mousePosition + new Vector3(-distanceBetweenRays.Value, -distanceBetweenRays.Value, 0));
        screenPoints.Add(Input.mousePosition + new Vector3(distanceBetweenRays.Value, -distanceBetweenRays.Value, 0));

        List<float> distances = new List<float>();
        foreach (Vector3 screenPoint in screenPoints)
        {
            RaycastHit hitResult;
            if (ShootRay(screenPoint, out hitResult))
            {
                distances.Add(hitResult.distance);
            }
        }

        // Rays that hit nothing are left out of the average; if none hit, 0 tells the caller to
        // use the default.
        if (distances.Count <= 0)
        {
            return 0f;
        }

        return distances.Average();
    }

    private bool ShootRay(Vector3 screenPoint, out RaycastHit hitResult)
    {
        // The ray has unlimited length, checks every layer and ignores trigger colliders, so
        // trigger volumes don't affect the distance.
        Ray ray = camera.ScreenPointToRay(screenPoint);
        int layerMask = Physics.AllLayers;
        QueryTriggerInteraction interaction = QueryTriggerInteraction.Ignore;

        return Physics.Raycast(ray, out hitResult, Mathf.Infinity, layerMask, interaction);
    }
}
