/*
 * Runs an in-game window that moves and rotates calibrable scene pieces with one tracked VR
 * controller and writes their poses to .vrc text files. PrintWindow draws buttons whose handlers
 * set the shared flags isDetecting and isCalibrating. A polling coroutine refreshes the controller
 * list every half second, and the Calibrate coroutine reads that list, then follows the
 * controller's buttons frame by frame. Each calibration records the piece's starting world pose in
 * originPositions so RestoreCalibration can undo it. DoStart must run before the window is drawn,
 * because it creates originPositions and the piece list that PrintWindow and Calibrate read; DoEnd
 * clears both and sets them to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;
using Zenject;
using TellaDor.Services;
using TellaDor.Services.VR;


namespace FENVENIA.PerformanceDebugger.Windows
{
    public partial class VRCalibrationWindow : BaseWindow
    {
        /// <summary>
        /// Field separator of each saved calibration line, as in "3;0.1;1.2;-0.5;0;90;0".
        /// </summary>
        public const char SEPARATOR = ';';

        /// <summary>
        /// Global controller Service, used to cfg the emulation.
        /// </summary>
        [Inject]
        private IGlobalVRService globalVrService;

        /// <summary>
        /// Context Service to get the simulator data (exercise Id, etc).
        /// </summary>
        [Inject]
        private IContextService _contextService;

        /// <summary>
        /// Offset of the current window position.
        /// </summary>
        private Vector2 scroll = Vector2.zero;


        /// <summary>
        /// Desired size of the window.
        /// </summary>
        private Vector2 size = new Vector2(250f, 280f);


        /// <summary>
        /// Controllers info contains the info about the controllers we are detecting
        /// </summary>
        private string controllersInfo = String.Empty;

        /// <summary>
        /// Instructions contain primary instructions for the user
        /// </summary>
        private string instructions = String.Empty;

        /// <summary>
        /// MoreInstructions contain secondary instructions such as progress info or final instructions or error warnings
        /// </summary>
        private string moreInstructions = String.Empty;

        /// <summary>
        /// IsDetecting will be true when the program is trying to find controllers
        /// </summary>
        private bool isDetecting = false;

        /// <summary>
        /// isCalibrating will be true whenthe program is trying to calibrate something
        /// </summary>
        private bool isCalibrating = false;

        /// <summary>
        /// isMoving will be true when we are moving the piece
        /// </summary>
        private bool isMoving = false;

        /// <summary>
        /// isRotating will be true when we are rotating the piece
        /// </summary>
        private bool isRotating = false;

        /// <summary>
        /// activeController will be the controller which is used to calibrate the piece
        /// </summary>
        private ControllerChecker activeController;

        /// <summary>
        /// updateControllersCoroutine is used to stop the updating of the controllers when we stop searching
        /// </summary>
        private Coroutine updateControllersCoroutine = null;

        /// <summary>
        /// List of the detected controllers
        /// </summary>
        private List<ControllerChecker> controllers = new List<ControllerChecker>();

        /// <summary>
        /// List of the pieces we are allowed to calibrate
        /// </summary>
        private List<CalibrableObject> _calibrableObjects;


        #region Unity SDK

        /// <summary>
        /// Gets the size of the window.
        /// </summary>
        /// <returns> Returns the size of the window.</returns>
        protected override Vector2 WindowSize() { return size; }

        /// <summary>
        /// Prints the window.
        /// </summary>
        protected override void PrintWindow()
        {
            scroll = GUILayout.BeginScrollView(scroll);

            GUILayout.BeginHorizontal();
            // The colour is saved so each coloured button group can put it back; otherwise the
            // last tint would carry over to every later control and to the next frame.
            var originalColor = GUI.backgroundColor;
            var colorOK = Color.green;
            var colorERROR = Color.red;

            GUI.backgroundColor = colorOK;
            if (GUILayout.Button("Detect/Show"))
            {
                StartDetecting();
            }
            GUI.backgroundColor = colorERROR;
            if (GUILayout.Button("Stop/Hide"))
            {
                StopDetecting();
            }
            GUILayout.EndHorizontal();

            GUI.backgroundColor = Color.blue;
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Reset Head Position"))
            {
                ResetHeadPosition();
            }
            GUILayout.EndHorizontal();
            GUI.backgroundColor = originalColor;

            GUILayout.Label(controllersInfo);

            // An empty string means there is nothing to show, so no empty label takes up layout
            // space.
            if (instructions != String.Empty)
            {
                GUILayout.Label(instructions);
            }

            if (moreInstructions != String.Empty)
            {
                GUILayout.Label(moreInstructions);
            }

            // While a calibration runs, only the stop button is shown, so no second calibration,
            // save or restore can start partway through.
            if (!isCalibrating)
            {
                GUILayout.BeginVertical();

                // The per-piece buttons appear only while detecting, so the controller list that
                // Calibrate checks is being refreshed.
                if (isDetecting)
                {
                    if (GUILayout.Button("Calibrate Steering Wheel"))
                    {
                        StartCalibration(CalibrableObject.CalibrablePiece.Wheel);
                    }
                    if (GUILayout.Button("Calibrate Handlers"))
                    {
                        StartCalibration(CalibrableObject.CalibrablePiece.Handlers);
                    }
                    if (GUILayout.Button("Calibrate LeftThrone"))
                    {
                        StartCalibration(CalibrableObject.CalibrablePiece.LeftThrone);
                    }
                    if (GUILayout.Button("Calibrate RightThrone"))
                    {
                        StartCalibration(CalibrableObject.CalibrablePiece.RightThrone);
                    }
                    if (GUILayout.Button("Calibrate Parking Brake"))
                    {
                        StartCalibration(CalibrableObject.CalibrablePiece.ParkingBrake);
                    }
                    if (GUILayout.Button("Calibrate Seat"))
                    {
                        StartCalibration(CalibrableObject.CalibrablePiece.Seat);
                    }
                    if (GUILayout.Button("Calibrate PedalLevers"))
                    {
                        StartCalibration(CalibrableObject.CalibrablePiece.PedalLevers);
                    }
                    if (GUILayout.Button("Calibrate Vehicle Dashboard"))
                    {
                        StartCalibration(CalibrableObject.CalibrablePiece.VehicleDashboard);
                    }
                }

                GUILayout.Space(10f);

                GUI.backgroundColor = colorOK;
                if (GUILayout.Button("Save Current Calibration"))
                {
                    // A VRCalibrationSettings object in the scene selects the save that uses its
                    // own piece list and file suffix; without one, the save searches the scene for
                    // all pieces and may name the file after the vehicle type.
                    VRCalibrationSettings vrSettings = FindObjectOfType<VRCalibrationSettings>();
                    if (vrSettings.IsNotNull())
                    {
                        SaveCalibrationWithSettings(vrSettings);
                    }
                    else
                    {
                        SaveCalibration();    
                    }
                }

                GUI.backgroundColor = colorERROR;
                // Thanks to the short-circuit, the restore button is not drawn at all until at
                // least one calibration has recorded a starting pose.
                if (originPositions.Count > 0 && GUILayout.Button("Restore Original Positions"))
                {
                    RestoreCalibration();
                }

                GUILayout.EndVertical();
                GUI.backgroundColor = originalColor;
            }
            else
            {
                GUI.backgroundColor = colorERROR;
                if (GUILayout.Button("Stop Calibration"))
                {
                    StopCalibration();
                }
                GUI.backgroundColor = originalColor;
            }

            GUILayout.EndScrollView();
        }

        private void ResetHeadPosition()
        {
            // Recentering makes the current head pose the tracking origin, and the stationary
            // tracking space keeps later poses relative to that seated origin.
            InputTracking.Recenter();
            XRDevice.SetTrackingSpaceType(TrackingSpaceType.Stationary);
        }

        private void StartDetecting()
        {
            this.isDetecting = true;
            // Base-station debugging is switched on together with the flag, so detection mode and
            // the visible stations stay in step.
            globalVrService.DebugBaseStations(true);
        }

        private void StopDetecting()
        {
            this.isDetecting = false;
            globalVrService.DebugBaseStations(false);
        }

        private void StartCalibration(CalibrableObject.CalibrablePiece piece)
        {
            // The flag is set before the coroutine starts, so a repeated click in the same GUI
            // pass cannot start a second calibration coroutine.
            if (isCalibrating) return;
            isCalibrating = true;

            StartCoroutine(Calibrate(piece));
        }

        private void StopCalibration()
        {
            instructions = String.Empty;
            moreInstructions = String.Empty;
            isCalibrating = false;
            isMoving = false;
            isRotating = false;
            // StopAllCoroutines also ends the controller-polling coroutine, so it is started again
            // right after; without that, the controller count shown in the window would freeze.
            StopAllCoroutines();
            StartCoroutine(UpdateControllers());
        }

        /// <summary>
        /// Corotuine which constantly updates the list of detected controllers
        /// </summary>
        /// <returns></returns>
        private IEnumerator UpdateControllers()
        {
            // The loop never ends on its own; it stops only through StopAllCoroutines in
            // StopCalibration or DoEnd.
            while (true)
            {
                if (this.isDetecting)
                {
                    // Takes a fresh snapshot of every ControllerChecker in the scene; Calibrate
                    // reads whatever the last poll stored, which may be up to half a second old.
                    this.controllers = UnityEngine.Object.FindObjectsOfType<ControllerChecker>().ToList<ControllerChecker>();
                    this.controllersInfo = "Detecting controllers: " + this.controllers.Count + " detected";
                }
                else
                {
                    this.controllersInfo = "NOT detecting controllers";
                    // Clearing here also wipes any calibration progress text every half second
                    // while detection is off.
                    this.moreInstructions = String.Empty;
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Checks that a matching piece and exactly one controller exist. It then waits for an A/X
        /// (or app menu) press and release, and moves the piece while the trigger is held and
        /// rotates it while B/Y or the touchpad is held, until A/X is pressed again. Each error
        /// path shows its message for 2 seconds, then calls StopCalibration.
        /// </summary>
        private IEnumerator Calibrate(CalibrableObject.CalibrablePiece piece)
        {
            // Search for the piece we are calibrating
            this.activeController = null;
            // Only pieces found when the window started are searched; a piece created later is
            // reported as missing.
            CalibrableObject calibrable = _calibrableObjects.Find(candidate => candidate.piece == piece);

            // Error if we dont find the pointed piece
            if (calibrable == null)
            {
                this.instructions = "Error: No calibrable piece with that name " + piece.ToString();
                yield return new WaitForSeconds(2f);
                StopCalibration();
                yield break;
            }

            // Get the only available controller
            if (this.controllers.Count != 1)
            {
                // With zero or several controllers it cannot tell which one the user holds, so
                // calibration needs exactly one.
                this.instructions = "Error: There are " + this.controllers.Count + " controllers connected. There must be only one.";
                yield return new WaitForSeconds(2f);
                StopCalibration();
                yield break;
            }

            this.activeController = this.controllers[0];

            // A controller destroyed after the last poll still sits in the list but compares equal
            // to null under Unity's object equality, which this check catches.
            if (this.activeController == null)
            {
                this.instructions = "Error: Cannot find the pressed controller. Try with another one.";
                yield return new WaitForSeconds(2f);
                StopCalibration();
                yield break;
            }

            // First message, wait for confirmation
            this.instructions = "Press the A or X button to start calibrating this piece";

            // Appends one dot per frame as a waiting indicator; when the text passes 20 characters
            // (after 21 dots) it restarts at one dot.
            while (!this.activeController.appmenuPressed && !this.activeController.AorXPressed)
            {
                if (this.moreInstructions.Length > 20)
                {
                    this.moreInstructions = String.Empty;
                }
                this.moreInstructions += ".";

                yield return null;
            }

            this.moreInstructions = "Release the A or X button to continue";
            // Waiting for release keeps the same press from reaching the end-of-calibration check
            // in the main loop, which would otherwise stop the calibration on its first frame.
            while (this.activeController.appmenuPressed || this.activeController.AorXPressed)
            {
                yield return null;
            }

            // Begin calibration
            this.isCalibrating = true;
            // The world pose is recorded before any change, so RestoreCalibration can put the
            // piece back where it was before this calibration.
            this.originPositions.Add(new CalibrationOrigin(calibrable, calibrable.transform.position, calibrable.transform.rotation));
            this.instructions = "Press TRIGGER to translate the piece. Press B or Y to rotate it.";

            // Used to save the origin position and the origin controller position
            Vector3 localPos = Vector3.zero;
            Vector3 controllerOriginPos = Vector3.zero;
            Vector3 localRot = Vector3.zero;
            Vector3 controllerOriginRot = Vector3.zero;

            while (this.isCalibrating && this.activeController != null)
            {
                // Step 1: Check TRIGGER button: save controller and piece origin
                if (!isMoving && activeController.triggerPressed)
                {
                    // The isMoving latch takes the controller and piece origins only on the first
                    // frame of each trigger press, so displacement is measured from where that
                    // press began.
                    controllerOriginPos = this.activeController.transform.position;
                    localPos = calibrable.transform.position;
                    isMoving = true;
                }

                // Step 2: Allow Y button to rotate the piece
                if (!isRotating)
                {
                    if (activeController.touchpadPressed || activeController.BorYPressed)
                    {
                        // Rotation uses the same latch idea: Euler angles of controller and piece
                        // are stored once when the B/Y or touchpad press begins.
                        controllerOriginRot = activeController.transform.rotation.eulerAngles;
                        localRot = calibrable.transform.rotation.eulerAngles;
                        isRotating = true;
                    }
                }

                // Step 3: Handle axis unlocking
                // Translation axis unlocking
                Vector3 detectDirectionTranslation = new Vector3(calibrable.LockTranslateX ? 1.0f : 0.0f,
                                                  calibrable.LockTranslateY ? 1.0f : 0.0f,
                                                  calibrable.LockTranslateZ ? 1.0f : 0.0f);

                // Rotation axis unlocking
                Vector3 detectDirectionRotation = new Vector3(calibrable.LockRotateX ? 1.0f : 0.0f,
                                                  calibrable.LockRotateY ? 1.0f : 0.0f,
                                                  calibrable.LockRotateZ ? 1.0f : 0.0f);

                // Step 4: If the TRIGGER button is pressed the piece translates
                if (activeController.triggerPressed)
                {
                    // A Lock flag set to true puts a 1 into the mask, and the masked part is then
                    // subtracted, so locked axes stay still. Example: the controller moved (0.2,
                    // 0.1, 0) with LockTranslateY on, so the mask is (0,1,0) and the scaled vector
                    // is (0,0.1,0); the piece moves by (0.2, 0, 0).
                    Vector3 controllerNewPos = this.activeController.transform.position - controllerOriginPos;
                    Vector3 controllerPosDirection = Vector3.Scale(controllerNewPos, detectDirectionTranslation);
                    // On the press frame, the origin was stored just above from the same
                    // controller position, so the first displacement is zero and the piece does
                    // not jump.
                    calibrable.transform.position = localPos + controllerNewPos - controllerPosDirection;
                    this.moreInstructions = "Displacement: " + (controllerNewPos - controllerPosDirection).ToString();
                }
                else
                {
                    // Releasing the trigger clears the latch, so the next press takes new origins
                    // and continues from the piece's current position.
                    this.isMoving = false;
                }

                // If the Y button is presed the piece rotates around the controller axis
                if (activeController.touchpadPressed || activeController.BorYPressed)
                {
                    // The rotation offset is a plain difference of Euler angles. Locked axes are
                    // removed with the same mask subtraction as translation before the offset is
                    // added to the stored piece angles.
                    Vector3 controllerNewRot = activeController.transform.rotation.eulerAngles - controllerOriginRot;
                    Vector3 controllerRotDirection = Vector3.Scale(controllerNewRot, detectDirectionRotation);
                    calibrable.transform.rotation = Quaternion.Euler(localRot + controllerNewRot - controllerRotDirection);
                    this.moreInstructions = "Rotation: " + (controllerNewRot - controllerRotDirection).ToString();
                }
                else
                {
                    this.isRotating = false;
                }

                // Step 5: Button A or X means end of calibration            
                if (this.activeController.appmenuPressed || this.activeController.AorXPressed)
                {
                    // Clearing the flag ends the while loop after this frame's yield, so the piece
                    // keeps its last pose.
                    this.isCalibrating = false;
                }

                yield return null;
            }

            // This resets the flags and text and restarts controller polling; it also stops this
            // coroutine, which has nothing left to do.
            StopCalibration();
        }

        /// <summary>
        /// Saves the current calibration on a calibration files with all the positions for the calibrable pieces
        /// If there is a vehicle type set, the calibration is saved as {vehicle}_calibration.vrc
        /// </summary>
        private void SaveCalibration()
        {
            // Collects every CalibrableObject in the scene when saving, not only the pieces listed
            // at start or the ones calibrated.
            CalibrableObject[] calibratedPieces = FindObjectsOfType<CalibrableObject>();
            // Save the generic calibration file
            string fileName = "calibration.vrc";
            // Save vehicle specific calibration file
            string vehicleType;
            // When the exercise has a VEHICLE_TYPE parameter, only the vehicle-specific file is
            // written. Example: "truck" gives truck_calibration.vrc and leaves calibration.vrc
            // untouched.
            if (_contextService.ModifiedExerciseParameteres.TryGetValue("VEHICLE_TYPE", out vehicleType))
            {
                fileName = vehicleType + "_calibration.vrc";
            }
            // Passing false overwrites any existing file. The Temp folder sits one level above
            // Application.dataPath, and StreamWriter throws if that folder does not exist.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(Application.dataPath + "/../Temp/" + fileName, false))
            {
                foreach (CalibrableObject co in calibratedPieces)
                {
                    // Each line holds the piece enum as an integer, then local position x, y, z
                    // and local Euler rotation x, y, z, joined with SEPARATOR. Floats use the
                    // current culture's number format.
                    string calString = ((int)co.piece) + SEPARATOR.ToString();
                    calString += co.transform.localPosition.x + SEPARATOR.ToString();
                    calString += co.transform.localPosition.y + SEPARATOR.ToString();
                    calString += co.transform.localPosition.z + SEPARATOR.ToString();
                    calString += co.transform.localRotation.eulerAngles.x + SEPARATOR.ToString();
                    calString += co.transform.localRotation.eulerAngles.y + SEPARATOR.ToString();
                    calString += co.transform.localRotation.eulerAngles.z;

                    file.WriteLine(calString);
                }
            }
        }

        /// <summary>
        /// Saves the current calibration on a calibration files with all the positions for the calibrable pieces
        /// </summary>
        private void SaveCalibrationWithSettings(VRCalibrationSettings settings)
        {
            // The settings object supplies the piece list, so pieces it does not list are not
            // saved.
            CalibrableObject[] calibratedPieces = settings.calibrableObjects;
            
            // The settings suffix goes between "calibration" and the extension, such as
            // "calibration" + "_left" + ".vrc".
            string fileName = "calibration" + settings.nameAdditionToFile + ".vrc";
                           
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(Application.dataPath + "/../Temp/" + fileName, false))
            {
                foreach (CalibrableObject co in calibratedPieces)
                {
                    string calString = ((int)co.piece) + SEPARATOR.ToString();
                    calString += co.transform.localPosition.x + SEPARATOR.ToString();
                    calString += co.transform.localPosition.y + SEPARATOR.ToString();
                    calString += co.transform.localPosition.z + SEPARATOR.ToString();
                    calString += co.transform.localRotation.eulerAngles.x + SEPARATOR.ToString();
                    calString += co.transform.localRotation.eulerAngles.y + SEPARATOR.ToString();
                    calString += co.transform.localRotation.eulerAngles.z;

                    file.WriteLine(calString);
                }
            }

            // Save the generic calibration file
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(Application.dataPath + "/../Temp/" + "calibration.vrc", false))
            {
                // The same lines are then written to the generic calibration.vrc as well, so the
                // generic file matches the latest settings-based save.
                foreach (CalibrableObject co in calibratedPieces)
                {
                    string calString = ((int)co.piece) + SEPARATOR.ToString();
                    calString += co.transform.localPosition.x + SEPARATOR.ToString();
                    calString += co.transform.localPosition.y + SEPARATOR.ToString();
                    calString += co.transform.localPosition.z + SEPARATOR.ToString();
                    calString += co.transform.localRotation.eulerAngles.x + SEPARATOR.ToString();
                    calString += co.transform.localRotation.eulerAngles.y + SEPARATOR.ToString();
                    calString += co.transform.localRotation.eulerAngles.z;

                    file.WriteLine(calString);
                }
            }
        }


        /// <summary>
        /// This method places all calibrable piece to its original position.
        /// </summary>
        private void RestoreCalibration()
        {
            if (originPositions != null && originPositions.Count > 0)
            {
                // Walking from the newest entry to the oldest matters when one piece was
                // calibrated more than once: its earliest recorded pose is applied last, so it
                // ends where it was before its first calibration.
                for (int i = originPositions.Count - 1; i >= 0; i--)
                {
                    originPositions[i].go.transform.position = originPositions[i].originalPos;
                    originPositions[i].go.transform.rotation = originPositions[i].originalRot;
                }
                // After a restore the history is empty, which hides the restore button until a new
                // calibration records a pose.
                originPositions.Clear();
            }
        }

        protected override void DoStart()
        {
            // Polling starts before detection is switched on; its first pass runs at once and sees
            // isDetecting still false until StartDetecting runs.
            updateControllersCoroutine = StartCoroutine(UpdateControllers());
            this.originPositions = new List<CalibrationOrigin>();
            // The calibrable piece list is taken once here, and Calibrate searches only this list.
            this._calibrableObjects = new List<CalibrableObject>(FindObjectsOfType<CalibrableObject>());            
            // The window opens in detection mode, so the calibrate buttons are available at once.
            StartDetecting();
        }

        protected override void DoEnd()
        {
            // Stops both the polling coroutine and any running calibration, so neither touches the
            // fields cleared below.
            StopAllCoroutines();
            StopDetecting();

            instructions = String.Empty;
            moreInstructions = String.Empty;
            isCalibrating = false;
            isMoving = false;
            isRotating = false;
            updateControllersCoroutine = null;

            this.instructions = String.Empty;
            this.moreInstructions = String.Empty;
            this.controllersInfo = String.Empty;
            this.originPositions.Clear();
            // After this, originPositions and _calibrableObjects are null until DoStart runs
            // again.
            this.originPositions = null;
            this._calibrableObjects.Clear();
            this._calibrableObjects = null;
        }

        #endregion
    }
}
