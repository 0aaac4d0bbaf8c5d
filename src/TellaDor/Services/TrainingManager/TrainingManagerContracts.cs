/*
 * Contracts between the training-manager scene service and the exercise steps. A step reaches the
 * exercise, the user vehicle, prefabs, smart objects and audio through the injected scene service,
 * and other code fetches a step by its type through the step manager.
 */
using System;
using MojoSharp;
using MojoSharp.SmartObjects;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using Zenject;

namespace TellaDor.Services.TrainingManager
{
    public interface ITrainingManagerSceneService : ISceneService
    {
        event Action OnExerciseEnded;
        SmartExercise SmartExercise { get; }
        SmartUserVehicle SmartUserVehicle { get; }
        TrainingManagerScenePrefabs Prefabs { get; }
        MojoManager MojoManager { get; }
        void AddSmartObject(SmartObject smartGo);
        void Reboot();
        void EndExercise();
        string AudioPathRoot();
        void PlayAudioClip(string id);
        void LoadAudioClip(string id, string path);
        void StopAudioClip();
    }

    public interface ITrainingManagerStepManager
    {
        T GetStep<T>() where T : BaseTrainingManagerStep;
    }
}

namespace TellaDor
{
    // One part of a training exercise, created by the step manager when the exercise needs it, then injected,
    // initialized, ticked every frame and finalized; lower orders come first.
    public abstract class BaseTrainingManagerStep
    {
        /// <summary>
        /// Zenject fills this field after construction, so a step's constructor cannot use it.
        /// </summary>
        [Inject] protected ITrainingManagerSceneService TmService;

        public virtual int GetOrder() => 0;
        /// <summary>
        /// An override returns false to leave the step out of that exercise; by default every step
        /// is kept.
        /// </summary>
        public virtual bool ShouldAddStep(IExerciseConfiguration exerciseConfiguration) => true;
        public virtual void InitializeInScene(IExerciseConfiguration exerciseConfiguration) { }
        public virtual void Update() { }
        public virtual void FinalizeInScene() { }

        /// <summary>
        /// Passes the list to the smart object's own AddScripts.
        /// </summary>
        protected void LoadScripts(SmartObject smartObject, System.Collections.Generic.List<TrainingManager.TMScript> scripts) => smartObject.AddScripts(scripts);
    }
}
