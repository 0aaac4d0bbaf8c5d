/*
 * Drives a free-flying perspective camera as a PlayMaker state action. On entering, it tilts the
 * owner 45° down and listens for the signal that switches to the 2D state. Each frame, Update adds
 * pointer rotation while the zoom button is held, eases the transform's angles toward the clamped
 * targets, cycles a speed multiplier, and eases position toward a target moved along the camera's
 * right and forward axes. Runtime-menu events move the position target.
 */
using HutongGames.PlayMaker;
using Rewired;
using TellaDor.Services;
using TellaDor.Services.AWSCamera;
using TrainingManager.Signals;
using UnityEngine;
using Zenject;

[ActionCategory("JALTALOR Camera")]
public partial class Fly3DCameraAction : FsmStateAction
{
    public FsmFloat ShiftAdd = 4.0f;
    public FsmFloat CamSens = 0.25f;
    public FsmFloat MinVerticalAngle = -80f;
    public FsmFloat MaxVerticalAngle = 80f;
    public FsmFloat MinHorizontalAngle = -180f;
    public FsmFloat MaxHorizontalAngle = 180f;
    public FsmFloat DampingHorizontal = 4.0f;
    public FsmFloat DampingVertical = 4.0f;
    public FsmFloat MoveSpeed = 50.0f;
    public FsmFloat MoveDamping = 5.0f;
    public FsmEvent To2DStateEvent;

    /// <summary>
    /// Movement multiplier, cycled 1, 2, 4, 8 and back to 1 by the speed button.
    /// </summary>
    private int speedLevel = 1;
    private int maxSpeedLevel = 8;

    private Transform _cachedTransform;
    private SignalBus _signalBus;
    private IInputService _inputService;

    private TMRuntimeMenu runtimeMenu;

    public override void Awake()
    {
        _cachedTransform = Owner.transform;
    }

    [Inject]
    void Construct(IInputService inputService, SignalBus signalBus, TMRuntimeMenu runtimeMenu)
    {
        _inputService = inputService;
        _signalBus = signalBus;
        this.runtimeMenu = runtimeMenu;
        this.runtimeMenu.CameraToDefault += HandleOnCameraToDefault;
        this.runtimeMenu.FocusOnGameObject += HandleOnFocusOnGameObject;
    }

    private float _mRotH;
    private float _mRotV;

    public override void OnUpdate()
    {
        Update();
    }

    public override void OnEnter()
    {
        // The target angles reset to zero while the transform starts at 45° pitch, so the view
        // eases back toward level unless the pointer rotates it.
        _mRotH = _mRotV = 0;
        _mPos = _cachedTransform.gameObject.transform.position;
        _cachedTransform.gameObject.transform.rotation = Quaternion.Euler(45, 0, 0);
        _signalBus.Subscribe<Camera2DModeSignal>(HandleOnCameraOrthoModePressed);
    }
    public override void OnExit()
    {
        _signalBus.Unsubscribe<Camera2DModeSignal>(HandleOnCameraOrthoModePressed);
    }

    private void HandleOnCameraOrthoModePressed()
    {
        Fsm.Event(To2DStateEvent);
    }
    private void HandleOnCameraToDefault()
    {
        _mPos = runtimeMenu.DefaultCameraPosition;
    }
    private void HandleOnFocusOnGameObject(GameObject go)
    {
        _mPos = go.transform.position;
    }

    private void Update()
    {
        if (_inputService == null)
        {
            return;
        }

        float inputRotAxisX = 0;
        float inputRotAxisY = 0;

        if (_inputService.GetButton(Actions.ZoomCameraHold))
        {
            // Pointer Y drives pitch (rotation about X) and pointer X drives yaw.
            inputRotAxisX = _inputService.GetAxis(Actions.ZoomCameraY);
            inputRotAxisY = _inputService.GetAxis(Actions.ZoomCameraX);
        }
        _mRotH += inputRotAxisY * CamSens.Value;
        _mRotV += inputRotAxisX * CamSens.Value;

        // The targets pass through ClampAngle with the configured limits, by default ±180° yaw and
        // -80° to 80° pitch.
        _mRotH = BaseCameraBehaviourAction.ClampAngle(_mRotH, MinHorizontalAngle.Value, MaxHorizontalAngle.Value);
        _mRotV = BaseCameraBehaviourAction.ClampAngle(_mRotV, MinVerticalAngle.Value, MaxVerticalAngle.Value);

        // LerpAngle takes the shortest way round, so going from 350° to 10° moves 20°, not 340°.
        // Damping 4 at 0.02 s frames covers 8% of the gap per frame.
        float rotH = Mathf.LerpAngle(_cachedTransform.localEulerAngles.y, _mRotH, DampingHorizontal.Value * Time.deltaTime);
        float rotV = Mathf.LerpAngle(_cachedTransform.localEulerAngles.x, _mRotV, DampingVertical.Value * Time.deltaTime);
        _cachedTransform.localRotation = Quaternion.Euler(rotV, rotH, _cachedTransform.localEulerAngles.z);

        if (_inputService.GetButtonDown(Actions.CameraSpeed))
        {
            speedLevel = speedLevel >= maxSpeedLevel ? 1 : speedLevel * 2;
            runtimeMenu.SetCameraSpeedLabel(speedLevel);
        }

        if (MoveSpeed.Value > 0f)
        {
            // Example: at speed 50, a 0.02 s frame and level 4, moveZ is 4 units for a full axis,
            // or 16 with Run held.
            float moveZ = MoveSpeed.Value * Time.deltaTime * speedLevel;
            if (_inputService.GetButton(Actions.Run))
                moveZ *= ShiftAdd.Value;
            _mPos += _inputService.GetAxis(Actions.Strafe) * _cachedTransform.right * moveZ;
            // The full forward vector is used, pitch included, so vertical input also makes the
            // camera climb or descend.
            Vector3 forward = new Vector3(_cachedTransform.forward.x, _cachedTransform.forward.y, _cachedTransform.forward.z);
            _mPos += _inputService.GetAxis(Actions.Vertical) * forward.normalized * moveZ;
        }

        _cachedTransform.localPosition = Vector3.Lerp(_cachedTransform.localPosition, _mPos, MoveDamping.Value * Time.deltaTime);
    }
}
