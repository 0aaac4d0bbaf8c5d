/*
 * Holds the single exercise edited in training-manager mode, which is read from an XML catalogue
 * file and saved back as part of the whole catalogue. GlobalInitialization loads it and reports
 * either ready or a critical failure, and Clear reloads it. The item managers get their lists
 * through lambdas, so they always work on whichever exercise object Load last set.
 */
using System.IO;
using TellaDor.Configuration;
using TrainingManager;
using UnityEngine;

namespace TellaDor.Services.TrainingManager
{
    public interface ITrainingManagerGlobalService
    {
        void Clear();
    }

    public interface ITrainingManagerEditorGlobalService
    {
        ExerciseTemplate Exercise { get; }
        TMItemsManager<TMSpawnPoint> TMSpawnPointsManager { get; }
        TMItemsManager<TMTrigger> TMTriggersManager { get; }
        TMAssetsManager<TMAsset> TMAssetsManager { get; }
        TMAssetsManager<TMLogSimAsset> TMLogSimAssetsManager { get; }
        TMPalletsManager TMPalletsManager { get; }
        void SaveExercise();
    }

    // The training manager's exercise (the one edited in training-manager mode), taken from the exercise catalogue file (plain
    // XML) and saved back to it.
    public partial class TrainingManagerEditorGlobalService : IGlobalService, ITrainingManagerEditorGlobalService, ITrainingManagerGlobalService
    {
        readonly IConfiguration configuration;
        ExerciseTemplateDB catalogue;
        string catalogueFile;

        public TrainingManagerEditorGlobalService(IConfiguration configuration)
        {
            this.configuration = configuration;
            // Each lambda reads Exercise when it is invoked, not now, so the managers follow a
            // reload without being rebuilt. Before GlobalInitialization has loaded, Exercise is
            // null and invoking one throws.
            TMSpawnPointsManager = new TMItemsManager<TMSpawnPoint>(() => Exercise.TrainingManagerExercise.SpawnPoints);
            TMTriggersManager = new TMItemsManager<TMTrigger>(() => Exercise.TrainingManagerExercise.Triggers);
            TMAssetsManager = new TMAssetsManager<TMAsset>(() => Exercise.TrainingManagerExercise.Assets);
            TMLogSimAssetsManager = new TMAssetsManager<TMLogSimAsset>(() => Exercise.TrainingManagerExercise.LogSimAssets);
            TMPalletsManager = new TMPalletsManager(() => Exercise.TrainingManagerExercise.Pallets);
        }

        public string ServiceName => "TrainingManagerEditorGlobalService";
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        public ExerciseTemplate Exercise { get; private set; }
        public TMItemsManager<TMSpawnPoint> TMSpawnPointsManager { get; }
        public TMItemsManager<TMTrigger> TMTriggersManager { get; }
        public TMAssetsManager<TMAsset> TMAssetsManager { get; }
        public TMAssetsManager<TMLogSimAsset> TMLogSimAssetsManager { get; }
        public TMPalletsManager TMPalletsManager { get; }
        public RouteCreatorManager TMRouteCreatorManager { get; set; }

        public void GlobalInitialization()
        {
            try
            {
                // Any exception while reading becomes a Critical installation failure;
                // IsServiceReady stays false and OnServiceReady is not raised.
                Load();
            }
            catch (System.Exception e)
            {
                OnServiceFailed?.Invoke(this, FatalErrors.InstallationError, ErrorSeverity.Critical, "Exercise catalogue unreadable: " + e.Message);
                return;
            }
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        void Load()
        {
            // A null setting falls back to the default, giving
            // <streamingAssets>/TrainingManager/Exercises.xml; Path.Combine returns an absolute
            // configured path unchanged.
            catalogueFile = Path.Combine(Application.streamingAssetsPath, configuration.GetValue("TrainingManager_ExercisesFile") ?? "TrainingManager/Exercises.xml");
            string id = configuration.GetValue("TrainingManager_ExerciseId") ?? "TM_1";
            // Without the file, an empty catalogue is used instead of failing; the file first
            // appears on SaveExercise.
            catalogue = File.Exists(catalogueFile) ? ExerciseTemplateDB.LoadExerciseTemplateFile(catalogueFile, true) : new ExerciseTemplateDB();
            Exercise = catalogue.GetTemplate(id);
            // An id absent from the catalogue, such as the default TM_1 on a first run, gets a new
            // template named after the id. It is added to the catalogue so the next save stores
            // it.
            if (Exercise == null) catalogue.AddTemplate(Exercise = new ExerciseTemplate { Id = id, Name = id });
        }

        // The exercise is left: its unsaved edits go (it is read again from the catalogue) with the script removals they queued.
        public void Clear()
        {
            ScriptsToRemove.Clear();
            // Load rereads the configuration, so a changed exercise id or file setting takes
            // effect here.
            Load();
        }

        public void SaveExercise()
        {
            // Free-route scripts are saved first, then the directory is created if absent and the
            // catalogue is written. Queued script removals run only if the save did not throw.
            TMFreeRouteManager?.SaveFreeRouteScripts();
            Directory.CreateDirectory(Path.GetDirectoryName(catalogueFile));
            ExerciseTemplateDB.SaveExerciseTemplateFile(catalogue, catalogueFile);
            RemoveQueuedScripts();
        }
    }
}
