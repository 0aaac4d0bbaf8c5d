using System;
using System.Collections.Generic;
using RouteCreator;
using TellaDor.Services.TrainingManager;
using UnityEngine;
using VehicleFactory;
using Zenject;

// Scene context: free routes — the manager (the editor's, or the driving scene's runtime manager), routes, nodes, drawn
// lines, the confirm dialog and the entity choices (option id -> prefab name and kind), default route settings and the
// random vehicle lists.
public class FreeRoutesInstaller : JALTALORMonoInstaller
{
    [Serializable]
    public class RouteDefaultSettings
    {
        public string baseName = "FreeRoute";
        public AssetType FreeRouteEntityType = AssetType.pedrestrian;
    }

    public class TrafficVehicleEntity
    {
        public TrafficVehicleInfo.Id Id;
        public ModelPrefab Model3DPrefab = new ModelPrefab();
        public class ModelPrefab { public string assetNameInBundle; }
    }

    public class VehicleEntities { public List<TrafficVehicleEntity> trafficVehicles = new List<TrafficVehicleEntity>(); }

    [Serializable]
    public class FreeRouteSettings
    {
        public Dictionary<string, Tuple<string, AssetType>> characterOptions = new Dictionary<string, Tuple<string, AssetType>>
        {
            { "Pedestrian", Tuple.Create("NPC_Pedestrian_PF", AssetType.pedrestrian) },
            { "Ball", Tuple.Create("Ball_PF", AssetType.ball) },
            { "Dog", Tuple.Create("Dog_PF", AssetType.animal) },
            { TrafficVehicleInfo.Id.Car.ToString(), Tuple.Create("Car_TM", AssetType.vehicle) },
        };
        public RouteDefaultSettings routeDefaultSettings = new RouteDefaultSettings();
        public GameObject chaseArrowIndication;
        public List<TrafficVehicleInfo.Id> trucks = new List<TrafficVehicleInfo.Id>(), trucksAndCars = new List<TrafficVehicleInfo.Id>(), cars = new List<TrafficVehicleInfo.Id>();
        public VehicleEntities vehicleEntities = new VehicleEntities();
    }

    public FreeRouteSettings settings = new FreeRouteSettings();

    public override void InstallBindings()
    {
        // Missing art: each entity (with its body, which the trainee's vehicle hits, and its network sync, which the routes respawn
        // it through) and the chase arrow is a blank placeholder, an entity known by its name.
        var holder = new GameObject("FreeRoutePrefabs");
        holder.SetActive(false);
        foreach (var option in settings.characterOptions.Values)
        {
            var entity = Placeholder(holder, option.Item1);
            entity.AddComponent<TransformSync>().Configure(kept: true);
            entity.AddComponent<BoxCollider>().isTrigger = true;
        }
        if (settings.chaseArrowIndication == null)
        {
            settings.chaseArrowIndication = Placeholder(holder, "ChaseArrow");
            settings.chaseArrowIndication.AddComponent<ChasedFreeRouteArrow>();
        }
        Container.BindInstance(settings);
        if (!Container.HasBinding<TMRuntimeDialog>()) Container.Bind<TMRuntimeDialog>().AsSingle();
        Container.BindFactory<Vector3, FreeRouteController, FreeRouteController.FreeRouteFactory>();
        Container.BindFactory<Vector3, int, int, FreeRouteNode, FreeRouteNode.Factory>().FromNewComponentOnNewGameObject();
        Container.BindFactory<FreeRouteLineRenderer, FreeRouteLineRenderer.FreeRouteLineRendererFactory>().FromNewComponentOnNewGameObject();
        // The editor's manager only in training-manager mode; elsewhere the routes are kept by the runtime manager.
        if (TellaDor.Configuration.SimMode.IsTrainingManagerMode())
            Container.BindInterfacesAndSelfTo<TrainingManagerEditorFreeRouteManager>().FromNewComponentOnNewGameObject().AsSingle();
        else Container.BindInterfacesAndSelfTo<FreeRouteRuntimeManager>().AsSingle();
    }

    GameObject Placeholder(GameObject holder, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(holder.transform);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        go.AddComponent<UnityEngine.Networking.NetworkIdentity>();
        Container.BindInstance(go).WithId(TellaDor.Services.GameObjectCreationService.Entity);
        return go;
    }
}
