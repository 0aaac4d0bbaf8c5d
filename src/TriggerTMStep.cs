/*
 * Training-manager step that builds the exercise's triggers during scene setup. Each configured
 * trigger becomes a prefab instance that is placed, rotated and sized from its data, given its
 * scripts and halo, and registered with the training-manager service. Only then is it enabled or
 * disabled.
 */
using MojoSharp.SmartObjects;
using TellaDor;
using TellaDor.Services;
using TrainingManager;
using UnityEngine;
using Zenject;

public class TriggerTMStep : BaseTrainingManagerStep
{
    [Inject]
    private IGameObjectCreationService goCreationService;

    public override void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
    {
        CreateTriggers(exerciseConfiguration);
    }

    public override void Update()
    {

    }

    public override void FinalizeInScene()
    {

    }

    private void CreateTriggers(IExerciseConfiguration exerciseConfiguration)
    {
        // XML Triggers
        foreach (TMTrigger trigger in exerciseConfiguration.ExerciseTemplate.TrainingManagerExercise.Triggers)
        {
            // Instantiate
            GameObject instance = goCreationService.Create(TmService.Prefabs.TriggerPrefab);
            instance.name = trigger.Name;
            instance.transform.position = trigger.Position;
            instance.transform.eulerAngles = trigger.Angle;
            // The prefab must carry a BoxCollider and a SmartObject that is a SmartTrigger. The
            // same Size also sizes the halo, with zero offset.
            instance.GetComponent<BoxCollider>().size = trigger.Size;
            var smartObject = instance.GetComponent<SmartObject>();
            LoadScripts(smartObject, trigger.Scripts);
            (smartObject as SmartTrigger).SetHalo(trigger.HaloType, trigger.Size, Vector3.zero, trigger.Visible);
            // Registration happens before SetActive, so disabled triggers are still registered.
            TmService.AddSmartObject(smartObject);
            instance.SetActive(trigger.Enabled); // This needs since Halo does not enable after first disable

        }
    }
}
