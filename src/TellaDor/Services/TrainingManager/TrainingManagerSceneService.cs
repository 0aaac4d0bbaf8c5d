/*
 * Connects an exercise scene to the training-manager steps, the Mojo script context and the audio
 * manager. InitializeInScene subscribes to the orchestrator's load-complete event and picks up the
 * Mojo, smart exercise, smart vehicle and prefab components from this game object. It then starts
 * the step manager and reports the service ready. FinalizeInScene removes the subscription and
 * finalizes the steps. In between, the service hands out steps, goal objectives, media folder
 * paths and a string dictionary of report variables. EndExercise only raises OnExerciseEnded,
 * while OnExerciseEndInScene silences audio and stops the smart exercise from updating.
 */
using MojoSharp;
using MojoSharp.SmartObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TellaDor.HUD;
using TellaDor.Services.Locutions;
using TrainingManager;
using UnityEngine;
using UnityEngine.Video;
using Zenject;
using UnityObject = UnityEngine.Object;
using Application = UnityEngine.Application;

namespace TellaDor.Services.TrainingManager
{
    public class TrainingManagerSceneService : MonoBehaviour, ITrainingManagerSceneService, ITrainingManagerStepManager
    {
        [Inject]
        private IOrchestrator orchestrator;

        [Inject]
        private IContextService context;

        [Inject]
        private IGlobalLocutionService locutionService;

        [Inject(Optional = true)]
        private ITrainingManagerGlobalService tmGlobalService;

        private IExerciseConfiguration exercise;
        private VideoClip exerciseVideo;
        

        [SerializeField]
        private TrainingManagerStepManager stepManager;

        [SerializeField]
        private TrainingManagerAudioManager audioManager;

        [HideInInspector]
        public HCOM_IG_NavigationSystem navSysHudController;

        [HideInInspector]
        public bool _isNavigationSystemActive = false;

        /// <summary>
        /// Delegate method to set Navigation System Active
        /// </summary>
        /// <param name="target"></param>
        public delegate void SetNavigationSystemActive(GameObject target);

        /// <summary>
        /// Delegate method to stop Navigation System
        /// </summary>
        public delegate void StopNavigationSystem();

        public SetNavigationSystemActive setNavigationSystemActive;
        public StopNavigationSystem stopNavigationSystem;


        #region ISceneService implementation

        public string ServiceName { get { return this.GetType().ToString(); } }
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        /// <summary>
        /// The add and remove accessors do nothing, so handlers attached here are neither stored
        /// nor raised.
        /// </summary>
        public event ServiceInitializationFailed OnServiceFailed
        {
            add { }
            remove { }
        }

        #endregion

        #region ITrainingManagerSceneService implementation

        public event Action OnExerciseEnded;

        public SmartExercise SmartExercise { get; private set; }
        public SmartUserVehicle SmartUserVehicle { get; private set; }
        public TrainingManagerScenePrefabs Prefabs { get; private set; }
        public MojoManager MojoManager { get; private set; }

        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            // Subscribing before the load completes is what lets OnLoadCompleted start the
            // exercise.
            orchestrator.OnLoadComplete += OnLoadCompleted;

            exercise = exerciseConfiguration;

            // These four components are read from this same game object. StartExercise and the
            // Mojo methods use them.
            MojoManager = GetComponent<MojoManager>();
            SmartExercise = GetComponent<SmartExercise>();
            SmartUserVehicle = GetComponent<SmartUserVehicle>();
            Prefabs = GetComponent<TrainingManagerScenePrefabs>();



            audioManager.EnableAudioSource(true);
            // Steps are initialized only after the audio source is enabled, and the service is
            // marked ready only after the steps are initialized.
            stepManager.Init(exerciseConfiguration);

            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        private void OnLoadCompleted()
        {
            // The exercise starts automatically only when the context variable "ExerciseType" is
            // true. Otherwise nothing starts here.
            if (context.GetVariableValue<bool>("ExerciseType")) StartExercise();
        }

        public void Reboot()
        {
            // The smart exercise is started right after the reboot request, without checking
            // ExerciseType.
            orchestrator.InvokeReboot();
            StartExercise();
        }

        private void StartExercise()
        {
            SmartExercise.OnStart();
        }

        public void FinalizeInScene()
        {
            // Unsubscribing first keeps a late load-complete event from starting the exercise
            // while the steps are being finalized.
            orchestrator.OnLoadComplete -= OnLoadCompleted;

            stepManager.FinalizeInScene();

            locutionService.ClearLocutions();

            // The global service is an optional injection and may be null.
            tmGlobalService?.Clear();

        }

        /// <summary>
        /// Scene pallet objects by name. The dictionary starts empty, and this class only exposes
        /// it.
        /// </summary>
        public Dictionary<string, GameObject> SceneTMPallets { get; } = new Dictionary<string, GameObject>();

        public void OnExerciseEndInScene()
        {
            locutionService.Stop();
            audioManager.EnableAudioSource(false);

            // Sets a static flag on the Mojo VirtualMachine type, then stops the smart exercise's
            // update execution.
            MojoSharp.Machine.VirtualMachine.exerciseFinished = true;
            SmartExercise.ExerciseUpdateExecute = false;
        }

        public void EndExercise()
        {
            // No cleanup happens here. Listeners of OnExerciseEnded decide what follows.
            OnExerciseEnded?.Invoke();
        }

        #endregion

        #region Mojo

        public void AddSmartObject(SmartObject smartGo)
        {
            MojoManager.Context.AddSmartObject(smartGo);
        }

        public void DeclareObjective(TMGoal goal)
        {
            // Declares the goal's alias in the Mojo objectives with its repetition count.
            // GetObjective reads it back by the same alias.
            MojoManager.Context.Objectives.Declare(goal.Alias, goal.Repetitions);
        }

        public MojoSharp.Context.Objective GetObjective(TMGoal goal)
        {
            return MojoManager.Context.Objectives.GetValue(goal.Alias);
        }

        #endregion

        #region PathsResources

        /// <summary>
        /// Gets the name of the exercise video folder.
        /// </summary>
        /// <returns>The exercise folder.</returns>
        public string GetExerciseFolder()
        {
            // Takes the parent directory name of the exercise file. For example,
            // "C:\\TM\\Ex1\\file.tm" gives "Ex1".
            var folders = Path.GetDirectoryName(context.GetVariableValue<string>("TMFilePath")).Split('\\', '/');
            // A file path with no folder part gives an empty directory name, so the result is an
            // empty string.
            return folders.Last();
        }

        /// <summary>
        /// Returns the path where the videos are found. Normally Streaming Asset of the Engine + TM + [Name of the Exercise].
        /// </summary>
        /// <returns>The video path root.</returns>
        public string VideoPathRoot()
        {
            return "File://" + Application.streamingAssetsPath + "/TrainingManager/" + GetExerciseFolder() + "/videos";
        }

        /// <summary>
        /// Returns the path where the GIF are found. Normally Streaming Asset of the Engine + TM + [Name of the Exercise].
        /// </summary>
        /// <returns>The GIF path root.</returns>
        public string GifPathRoot()
        {
            return Application.streamingAssetsPath + "/TrainingManager/" + GetExerciseFolder() + "/gif";
        }

        /// <summary>
        /// Returns the path where the audios are found. Normally Streaming Asset of the Engine + TM + [Name of the Exercise].
        /// </summary>
        /// <returns>The audio path root.</returns>
        public string AudioPathRoot()
        {
            return Application.streamingAssetsPath + "/TrainingManager/" + GetExerciseFolder() + "/audio";
        }

        #endregion


        #region ITrainingManagerStepManager implementation

        public T GetStep<T>() where T : BaseTrainingManagerStep
        {
            // Returns null for a step type that was not added for this exercise.
            return stepManager.GetStep<T>();
        }

        public void PlayAudioClip(string id)
        {
            audioManager.PlayAudioClip(id);
        }

        public void LoadAudioClip(string id, string path)
        {
            audioManager.LoadAudioClip(id, path);
        }

        public void StopAudioClip()
        {
            audioManager.StopAudioClip();
        }

        #endregion

        #region REPORT

        /// <summary>
        /// Report values are stored by string key, and SetReportVariable overwrites an existing
        /// key.
        /// </summary>
        private Dictionary<string, string> reportVariables = new Dictionary<string, string>();

        public void SetReportVariable(string key, string value)
        {
            reportVariables[key] = value;
        }

        public string GetReportVariable(string key)
        {
            // A missing key yields an empty string after the error is logged.
            var value = string.Empty;

            if (reportVariables.ContainsKey(key))
            {
                value = reportVariables[key];
            }
            else
            {
                UnityEngine.Debug.LogError("Could not get the value for variable '" + key + "'. Returning 0.");
            }

            return value;
        }

        public Dictionary<string, string> GetReportVariables()
        {
            // Returns the live dictionary, so changes made by callers change this service's
            // values.
            return reportVariables;
        }

        public void RemoveReportVariable(string key)
        {
            // Remove returns false for an absent key. That case is only logged.
            var removed = reportVariables.Remove(key);

            if (removed == false)
            {
                UnityEngine.Debug.LogError("Could not remove variable '" + key + "'");
            }
        }

        #endregion

        #region LogSimPallets

        public TMLogSimPallets GetLogSimPallets()
        {
            // Passes through the serialized pallet asset held by the step manager.
            return stepManager.LogSimPallets;
        }
        #endregion

    }
}
