/*
 * Lets the user move and rotate a calibrable object in VR with a hand controller, then saves the
 * local pose of every active CalibrableObject to a file. Update polls the first ControllerChecker
 * that the UpdateControllers coroutine found. Holding trigger, touchpad or B/Y starts the
 * CalibrateIngame coroutine: while the trigger is held the object follows the controller's
 * displacement, and while touchpad or B/Y is held it follows the controller's Euler change.
 * Releasing all three ends the session and writes the file. Pressing app menu or A/X alternates
 * between the Wheel pose the VR service reported at Start and the model's default pose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENVENIA.PerformanceDebugger.Windows;
using TellaDor.Services.VR;
using UnityEngine;
using Zenject;

public partial class CalibrableInGameObject : MonoBehaviour
{
    #region Members

    /// <summary>
    /// The object that calibration drags and that restore presses reposition; when it is null,
    /// CalibrateIngame waits two seconds, logs and stops.
    /// </summary>
    public CalibrableObject _calibrableObject;
    /// <summary>
    /// Its local pose at Start becomes the model-default pose for the alternate restore press; when
    /// it is null, Start logs an error and records no default pose.
    /// </summary>
    public GameObject _prefabForDefaultPosInModel;

    [Zenject.Inject]
    private IGlobalVRService globalVrService;

    /// <summary>
    /// Same character SaveCalibration writes between fields.
    /// </summary>
    public const char SEPARATOR = ';';

    // Controllers
    private List<ControllerChecker> controllers = new List<ControllerChecker>();
    /// <summary>
    /// Reassigned each Update to the first entry of controllers; CalibrateIngame reads its button
    /// flags and transform every frame.
    /// </summary>
    private ControllerChecker activeController;

    // Module Controls
    private bool _isDetecting;

    // Calibration control
    private bool _isCalibrating;
    /// <summary>
    /// True during a trigger drag, so the controller and object anchor positions are captured only
    /// on the drag's first frame.
    /// </summary>
    private bool _isMoving;
    /// <summary>
    /// Rotation counterpart of _isMoving: Euler anchors are captured only on the first frame of a
    /// touchpad or B/Y hold.
    /// </summary>
    private bool _isRotating;
    /// <summary>
    /// Chooses what the next restore press applies: false gives the previous calibration, true
    /// gives the model default.
    /// </summary>
    private bool _firstRestore;

    /// <summary>
    /// Set only in Start when the service reports VR; until then Update ignores all input.
    /// </summary>
    private bool _VRServiceInitialized;
    /// <summary>
    /// Kept so StopCalibration can stop exactly this coroutine.
    /// </summary>
    private IEnumerator _calibrationCoroutine;

    private GameObject _debuggerWindow;
    private PerformanceDebuggerManager _performanceVrDebugger;


    #endregion

    #region Methods

    #region MonoBehaviour

    public void Start()
    {
        // OnEnable runs before Start and has already launched UpdateControllers, which skips
        // searching while detection is off, so the first search happens after its first
        // half-second wait.
        StartDetecting();

        if (globalVrService != null && globalVrService.IsVR())
        {
            _VRServiceInitialized = true;
        }

        // Recorded once; RestoreToPrevCalibration applies this Wheel pose to the object's local
        // transform.
        _startingOriginFromFile = new CalibrationOrigin(_calibrableObject, globalVrService.GetCalibratedPosition(CalibrableObject.CalibrablePiece.Wheel), Quaternion.Euler(globalVrService.GetCalibratedRotation(CalibrableObject.CalibrablePiece.Wheel)));
        if(_prefabForDefaultPosInModel != null)
            _originInModel = new CalibrationOriginInModel(_prefabForDefaultPosInModel, _prefabForDefaultPosInModel.transform.localPosition, _prefabForDefaultPosInModel.transform.localRotation);
        else
        {
            Debug.LogError("No game object attached. Attached the game object to be moved in the scene");
        }

        // May be null when the scene has no debugger; Update checks before using it.
        _performanceVrDebugger = FindObjectOfType<PerformanceDebuggerManager>();
	}

    public void Update()
    {
        if (!_VRServiceInitialized)
        {
            return;
        }

        // Calibration input is ignored while the performance debugger is active; a scene may have
        // no such manager.
        if (_performanceVrDebugger != null && _performanceVrDebugger.isActiveAndEnabled)
        {
            return;
        }

        if (controllers.Count == 0)
        {
            return;
        }

        // Only the first controller found drives calibration.
        activeController = controllers?[0];

        // Inits the calibration process by pressing the touchpad
        if (activeController.triggerPressed || activeController.touchpadPressed || activeController.BorYPressed)
        {
            // Once a session is running, CalibrateIngame follows the buttons itself, so repeated
            // presses do not start a second coroutine.
            if (!_isCalibrating)
            {
                StartCalibration(CalibrableObject.CalibrablePiece.Wheel);
            }
        }

        // Press-down flags fire once per press, so each press toggles once. Example: the first
        // press restores the previous calibration and sets _firstRestore; the second restores the
        // model default and clears it.
        if (activeController.appmenuPressedDown || activeController.AorXPressedDown)
        {
            if (!_firstRestore)
            {
                RestoreToPrevCalibration();
            }
            else
            {
                RestoreToDefaultModelOrigin();
            }
        }
    }
	#endregion
	#region IActivable
	public void OnEnable()
    {
        // This also stops any calibration coroutine that is running before the controller search
        // restarts.
        StopAllCoroutines();
        StartCoroutine(UpdateControllers());
    }

		#endregion

		#region Custom

		#region Lifetime management


		private void StopDetecting()
    {
        _isDetecting = false;
        globalVrService.DebugBaseStations(false);
    }

		#endregion

		#region Calibrations

		/// <summary>
		/// Checks its preconditions, then runs one iteration per frame until the buttons are
		/// released. When a check fails, it waits two seconds, logs and stops; because
		/// _isCalibrating is cleared, Update starts a fresh attempt while a button is still held.
		/// </summary>
		private IEnumerator CalibrateIngame(CalibrableObject.CalibrablePiece piece)
    {
        var calibrableObject = _calibrableObject;

        if (calibrableObject == null)
        {
            yield return new WaitForSeconds(2);
            Debug.Log("Calibration not found, trying in 2 seconds");
            StopCalibration();
            yield break;
        }

        // Exactly one detected controller is required; with zero, or with two or more, each
        // attempt aborts.
        if (controllers.Count != 1)
        {
            yield return new WaitForSeconds(2);
            Debug.Log("Not finding proper number of active controllers(1) found this number: " + controllers.Count);
            StopCalibration();
            yield break;
        }

        if (activeController == null)
        {
            yield return new WaitForSeconds(2);
            Debug.Log("Not found a controller. Trying again in 2 secs");
            StopCalibration();
            yield break;
        }

        // Captures the object's world pose as the session begins.
        _originPosition = new CalibrationOrigin(calibrableObject, calibrableObject.transform.position, calibrableObject.transform.rotation);

        var controllerOriginPosition = new Vector3();
        var objectOriginPosition = new Vector3();

        var controllerOriginRotation = new Vector3();
        var objectOriginRotation = new Vector3();

        while (_isCalibrating && activeController != null)
        {
            if (!_isMoving)
            {
                if (activeController.triggerPressed)
                {
                    controllerOriginPosition = activeController.transform.position;
                    objectOriginPosition = calibrableObject.transform.position;

                    _isMoving = true;
                }
            }

            if (!_isRotating)
            {
                if (activeController.touchpadPressed || activeController.BorYPressed)
                {
                    objectOriginRotation = calibrableObject.transform.rotation.eulerAngles;
                    controllerOriginRotation = activeController.transform.rotation.eulerAngles;

                    _isRotating = true;
                }
            }

            // A lock factor of 1 cancels that axis's controller change below. Example: the
            // controller moves (0.2, 0.1, 0.3) with LockTranslateY set; the scaled difference is
            // (0, 0.1, 0), so the object moves by (0.2, 0, 0.3).
            var lockFactorPosition = new Vector3(calibrableObject.LockTranslateX ? 1f : 0f, calibrableObject.LockTranslateY ? 1f : 0f, calibrableObject.LockTranslateZ ? 1f : 0f);
            var lockFactorRotation = new Vector3(calibrableObject.LockRotateX ? 1f : 0f, calibrableObject.LockRotateY ? 1f : 0f, calibrableObject.LockRotateZ ? 1f : 0f);

            if (activeController.triggerPressed)
            {
                var differenceInPosition = activeController.transform.position - controllerOriginPosition;
                var differenceInPositionWithAppliedLocks = Vector3.Scale(differenceInPosition, lockFactorPosition);

                // The offset is measured from the anchors captured on the drag's first frame, so
                // the object follows relative motion rather than jumping to the controller.
                calibrableObject.transform.position = objectOriginPosition + differenceInPosition - differenceInPositionWithAppliedLocks;
            }
            else
            {
                _isMoving = false;
            }

            if (activeController.touchpadPressed || activeController.BorYPressed)
            {
                // The lock factors apply to rotation axes in the same way.
                var differenceInRotation = activeController.transform.rotation.eulerAngles - controllerOriginRotation;
                var differenceInRotationWithAppliedLock = Vector3.Scale(differenceInRotation, lockFactorRotation);

                calibrableObject.transform.rotation = Quaternion.Euler(objectOriginRotation + differenceInRotation -differenceInRotationWithAppliedLock);
            }
            else
            {
                _isRotating = false;
            }

            // The session ends only when all three buttons are up, so the file is written once per
            // session.
            if(!activeController.triggerPressed && !activeController.touchpadPressed && !activeController.BorYPressed)
            {
                _isCalibrating = false;
                SaveCalibration();
            }

            // After any calibration frame, the next restore press goes to the previous calibration
            // first.
            _firstRestore = false;       
            yield return null;
        }

        StopCalibration();
    }

    private void StartCalibration(CalibrableObject.CalibrablePiece piece)
    {
        _isCalibrating = true;
        _calibrationCoroutine = CalibrateIngame(piece);
        StartCoroutine(_calibrationCoroutine);

    }

    #endregion

    private void StartDetecting()
    {
        _isDetecting = true;
        // Base-station debugging stays on from Start until OnDestroy calls StopDetecting.
        globalVrService.DebugBaseStations(true);
        //VRDevice detection is done by regularly checking in coroutines. they stop once VRDevice is found
    }

    private void StopCalibration()
    {
        _isCalibrating = false;
        // No calibration may have started yet, for example when destroyed before any press.
        if (_calibrationCoroutine != null)
            StopCoroutine(_calibrationCoroutine);
    }

    /// <summary>
    /// Polls every half second until at least one ControllerChecker exists; after that, this loop
    /// does not search again.
    /// </summary>
    private IEnumerator UpdateControllers()
    {
        // update controllers. 
        while (controllers.Count == 0)
        {
            if (_isDetecting)
            {
                controllers = FindObjectsOfType<ControllerChecker>().ToList();
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void SaveCalibration()
    {
        // FindObjectsOfType returns only active objects, so inactive pieces are left out of the
        // file.
        var calibrableObjects = FindObjectsOfType<CalibrableObject>();

        // Each save overwrites the file rather than appending to it.
        using (var file = new StreamWriter(Application.dataPath + "/../Temp/calibration.vrc", false))
        {
            foreach (var calibrableObject in calibrableObjects)
            {
                // Line format: the piece enum number, local position x, y and z, then local Euler
                // x, y and z. Example: a Wheel at (0, 1, 2) with no rotation gives 0;0;1;2;0;0;0.
                var info = ((int) calibrableObject.piece) + ";" + calibrableObject.transform.localPosition.x + ";" + calibrableObject.transform.localPosition.y + ";" + calibrableObject.transform.localPosition.z + ";" + calibrableObject.transform.localRotation.eulerAngles.x + ";" + calibrableObject.transform.localRotation.eulerAngles.y + ";" + calibrableObject.transform.localRotation.eulerAngles.z;
                file.WriteLine(info);
            }
        }
    }

    private void RestoreToPrevCalibration()
    {
        // A default-valued origin means no pose was recorded; the press then does nothing and
        // _firstRestore stays false, so the next press tries this path again.
        if (!_startingOriginFromFile.Equals(default(CalibrationOrigin)))
        {
            _calibrableObject.transform.localPosition = _startingOriginFromFile.originalPos;
            _calibrableObject.transform.localRotation = _startingOriginFromFile.originalRot;
            _firstRestore = true;
        }
    }

    private void RestoreToDefaultModelOrigin()
    {
        // With no recorded model pose, nothing moves and the toggle state is left unchanged.
        if (!_originInModel.Equals(default(CalibrationOriginInModel)))
        {
            _calibrableObject.transform.localPosition = _originInModel.pos;
            _calibrableObject.transform.localRotation = _originInModel.rot;
            _firstRestore = false;
        }
    }

    public void OnDestroy()
    {
        base.StopAllCoroutines();
        StopDetecting();
        StopCalibration();
    }

    #endregion

    #endregion
}
