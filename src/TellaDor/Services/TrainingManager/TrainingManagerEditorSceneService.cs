/*
 * Editor scene service. On scene initialization it restores the placed items and, when they are
 * bound, the route creator and the free-route manager, then reports ready at once. It forwards
 * item creation to the item creator and holds the command history and the selected item's options
 * panel.
 */
using TMCommand;
using UnityEngine;
using Zenject;

namespace TellaDor.Services.TrainingManager
{
    public interface ITrainingManagerEditorSceneService
    {
        GameObject CreateItem(GameObject prefab, TMItemType type, Vector3 position, Quaternion rotation);
        TMCommandHistory Commands { get; }
        Component ItemOptionsPanel { get; }
        bool IsItemSelected();
    }

    // The training-manager editor scene: rebuilt from the edited exercise when the scene loads; items are placed through it.
    public class TrainingManagerEditorSceneService : MonoService, ISceneService, ITrainingManagerEditorSceneService
    {
        [Inject] ItemCreatorManager itemCreator;
        /// <summary>
        /// Both of these bindings are optional: a scene without them still initializes, because the
        /// null-conditional calls skip them.
        /// </summary>
        [Inject(Optional = true)] RouteCreatorManager routeCreator;
        [Inject(Optional = true)] TrainingManagerEditorFreeRouteManager freeRoutes;

        public override string ServiceName => "TrainingManagerEditorSceneService";
        public override event ServiceReady OnServiceReady;
        public override event ServiceInitializationFailed OnServiceFailed;
        public TMCommandHistory Commands { get; } = new TMCommandHistory();
        // The options panel of the selected item (none: nothing selected).
        public Component ItemOptionsPanel { get; set; }
        public bool IsItemSelected() => ItemOptionsPanel != null;

        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            itemCreator.Restore();
            routeCreator?.InitializeInScene();
            freeRoutes?.InitializeInScene();
            // Readiness is raised synchronously, right after the three restorations return.
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public GameObject CreateItem(GameObject prefab, TMItemType type, Vector3 position, Quaternion rotation) =>
            itemCreator.CreateItem(prefab, type, position, rotation);

        /// <summary>
        /// Only the route creator is finalized here; the item creator and the free routes get no
        /// finalize call.
        /// </summary>
        public void FinalizeInScene() => routeCreator?.FinalizeInScene();
        public void OnExerciseEndInScene() { }
    }
}
