using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using UnityEngine;
using Zenject;

// Project context: the training manager's exercise and its item managers, and the instructor-vehicle options.
public class TrainingManagerEditorGlobalInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        var configuration = Container.TryResolve<IConfiguration>();
        string Value(string key, string fallback) => configuration?.GetValue(key) ?? fallback;
        Container.Bind<IConfigInstructor>().FromInstance(new ConfigInstructor(Value("Instructor_Vehicle", "Truck"),
            Value("Instructor_Transmission", "MANUAL"), Value("Instructor_Billboard", "NONE")));
        Container.BindInterfacesAndSelfTo<TrainingManagerEditorGlobalService>().AsSingle();
    }
}

// Scene context of the training-manager editor: the item creator (with the prefabs the scene gives it) and the editor scene service.
public class TrainingManagerEditorInstaller : JALTALORMonoInstaller
{
    public SpawnPointController spawnPointPrefab;
    public TriggerController triggerPrefab;
    public GameObject palletPrefab;
    public AssetController assetsPanelPrefab;
    public IndicationController indicationsPanelPrefab;
    public LogSimAssetController logSimAssetsPanelPrefab;

    Transform prefabs;

    // A default prefab, kept under an inactive holder as the scene's assets are: its copies are active.
    T Prefab<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(prefabs);
        return go.AddComponent<T>();
    }

    public override void InstallBindings()
    {
        if (!SimMode.IsTrainingManagerMode()) return;
        var holder = new GameObject("TrainingManagerEditorPrefabs");
        holder.SetActive(false);
        prefabs = holder.transform;
        var creator = Prefab<ItemCreatorManager>("ItemCreatorManager");
        var pallet = palletPrefab ?? Prefab<TMPalletController>("Pallet").gameObject;
        // The pallet is placed by its name, so it is an entity of the object-creation service.
        Container.BindInstance(pallet).WithId(GameObjectCreationService.Entity);
        creator.Assign(spawnPointPrefab ?? Prefab<SpawnPointController>("SpawnPoint"), triggerPrefab ?? Prefab<TriggerController>("Trigger"),
            pallet, assetsPanelPrefab ?? Prefab<AssetController>("AssetOptions"),
            indicationsPanelPrefab ?? Prefab<IndicationController>("IndicationOptions"), logSimAssetsPanelPrefab ?? Prefab<LogSimAssetController>("LogSimAssetOptions"));
        Container.Bind<ItemCreatorManager>().FromComponentInNewPrefab(creator.gameObject).AsSingle().NonLazy();
        Container.BindFactory<RouteCreator.RouteCreatorManager, RouteCreatorManager.Factory>().WithId("userVehicle").FromNewComponentOnNewGameObject();
        Container.BindFactory<RouteCreator.RouteCreatorManager, RouteCreatorManager.Factory>().WithId("traffic").FromNewComponentOnNewGameObject();
        Container.Bind<RouteCreatorManager>().FromNewComponentOnNewGameObject().AsSingle();
        Container.BindInterfacesTo<TrainingManagerEditorSceneService>().FromNewComponentOnNewGameObject().AsSingle();
    }
}
