/*
 * Finds every subclass of BaseTrainingManagerStep by reflection, creates one instance of each, and
 * keeps those that ask to be added for the exercise. It then drives their lifecycle. Init injects
 * all kept steps before initializing any, so a step's InitializeInScene can use its injected
 * fields. Unity's Update is switched off until Init has built the steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MojoSharp.Utils;
using RouteCreator;
using TrainingManager;
using Zenject;

namespace TellaDor.Services.TrainingManager
{
    public class TrainingManagerStepManager : UnityEngine.MonoBehaviour, ITrainingManagerStepManager
    {
        [Inject]
        private DiContainer container;

        [UnityEngine.SerializeField]
        private RouteCreatorManager routeCreatorManager;

        public TMLogSimPallets LogSimPallets
        {
            get
            {
                return logSimPallets;
            }
        }

        private System.Collections.Generic.Dictionary<Type, BaseTrainingManagerStep> steps;



        [UnityEngine.SerializeField]
        private TMLogSimPallets logSimPallets;

        public void Awake()
        {
            // Disabled so Unity doesn't call Update before Init creates the steps dictionary.
            enabled = false;

        }

        public void Init(IExerciseConfiguration exerciseConfiguration)
        {
            // Activator needs a public parameterless constructor on each step type. Steps are
            // keyed by their concrete type.
            steps = ReflectionUtils.GetSubTypesOfType(typeof(BaseTrainingManagerStep))
                .Select(type => (Activator.CreateInstance(type)) as BaseTrainingManagerStep)
                .Where(step => step.ShouldAddStep(exerciseConfiguration))
                .OrderBy(step => step.GetOrder())
                .ToDictionary(step => step.GetType(), step => step);

            // Inject dependencies
            foreach (var step in steps.Values)
            {
                container.Inject(step);
            }

            foreach (var step in steps.Values)
            {
                step.InitializeInScene(exerciseConfiguration);
            }

            enabled = true;
        }

        public void Update()
        {
            foreach (var step in steps.Values) step.Update();
        }

        public void FinalizeInScene()
        {
            foreach (var step in steps.Values) step.FinalizeInScene();
        }


        #region ITrainingManagerStepManager implementation

        /// <summary>
        /// Gets the step.
        /// </summary>
        /// <returns>The step.</returns>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public T GetStep<T>() where T : BaseTrainingManagerStep
        {
            BaseTrainingManagerStep step;
            // The lookup is by exact type, so asking for a base class returns null even when a
            // subclass step exists.
            if (steps.TryGetValue(typeof(T), out step))
            {
                return (T)step;
            }
            return default(T);
        }

        #endregion
    }
}
