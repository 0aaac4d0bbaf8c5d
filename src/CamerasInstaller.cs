/*
 * Fills any empty inspector list with built-in defaults, makes sure the shared configuration holds
 * the two camera settings, then binds the lists as arrays and every camera service as a singleton.
 * The configuration comes from the project context, so GlobalServicesInstaller must have run
 * before this. The AWS camera service is not built by the container alone but by a method that
 * creates its host object first.
 */
using System.Collections.Generic;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.AWSCamera;
using TellaDor.Services.ProductService;
using TellaDor.Services.SceneryService;
using TellaDor.Services.VR;
using UnityEngine;
using Zenject;

// Scene context: the camera service on its own object (with its configurator), the camera system and pivots, the scene's
// camera settings and behaviours (the fields; empty ones get the defaults below), the passenger-camera texture, the special
// screens and the display layout. List it after VehicleInstaller: the camera service needs the spawned vehicle.
public class CamerasInstaller : JALTALORMonoInstaller
{
    public List<LogicCameraSetting> cameraSettings = new List<LogicCameraSetting>();
    public List<AbstractCameraBehaviourData> behaviours = new List<AbstractCameraBehaviourData>();
    public RenderTexture passengerTexture;

    public override void InstallBindings()
    {
        // Defaults are added only when the list is empty, one setting per LOGIC_CAMERAS value,
        // where EXTERNAL hides the "Cabin" layer and every other camera hides nothing.
        if (cameraSettings.Count == 0)
            foreach (LOGIC_CAMERAS t in System.Enum.GetValues(typeof(LOGIC_CAMERAS)))
                cameraSettings.Add(new LogicCameraSetting { CameraType = t, HiddenLayers = t == LOGIC_CAMERAS.EXTERNAL ? new List<string> { "Cabin" } : new List<string>() });
        // PARENT and PARENT_VR share the same data type and differ only in their Behaviour value.
        if (behaviours.Count == 0)
            behaviours.AddRange(new AbstractCameraBehaviourData[] {
                new ParentBehaviourData { Behaviour = CAMERA_BEHAVIOUR.PARENT }, new ParentBehaviourData { Behaviour = CAMERA_BEHAVIOUR.PARENT_VR },
                new SimDriverBehaviourData { Behaviour = CAMERA_BEHAVIOUR.SIM_DRIVER }, new BlockTransformBehaviourData { Behaviour = CAMERA_BEHAVIOUR.BLOCK_TRANSFORM } });
        var configuration = Container.Resolve<IConfiguration>();
        // A fresh instance is added only when none is registered, so a setting already supplied by
        // the configuration is kept.
        if (configuration.GetSetting<LogicCamerasConfigurableSetting>() == null) configuration.AddSetting(ScriptableObject.CreateInstance<LogicCamerasConfigurableSetting>());
        if (configuration.GetSetting<CameraScenerySetting>() == null) configuration.AddSetting(ScriptableObject.CreateInstance<CameraScenerySetting>());

        // ToArray copies the lists at install time, so later edits to the fields do not reach what
        // was injected.
        Container.Bind<LogicCameraSetting[]>().FromInstance(cameraSettings.ToArray());
        Container.Bind<AbstractCameraBehaviourData[]>().FromInstance(behaviours.ToArray());
        // If no texture is assigned, a 640x360 ARGB32 texture with a 24-bit depth buffer is
        // created here.
        Container.Bind<RenderTexture>().WithId("passengerCamera").FromInstance(passengerTexture ?? new RenderTexture(640, 360, 24, RenderTextureFormat.ARGB32));
        Container.Bind<IAWSCameraSystem>().To<AWSCameraSystem>().AsSingle();
        Container.Bind<PivotHandler>().AsSingle();
        Container.BindInterfacesAndSelfTo<SpecialScreenService>().AsSingle();
        Container.Bind<IGlobalCameraService>().To<GlobalCameraService>().AsSingle();
        Container.Bind<IProductService>().To<ProductService>().AsSingle();
        Container.Bind<ISceneryService>().To<SceneryService>().AsSingle();
        NetworkSyncInstaller.BindMessageService(Container);
        Container.BindInterfacesAndSelfTo<AWSCameraService>().FromMethod(c =>
        {
            // The configurator is added before the service component, so it is already on the
            // object when the service is instantiated and injected.
            var go = new GameObject("AWSCameraService");
            go.AddComponent<AWSCameraConfigurator>();
            return c.InstantiateComponent<AWSCameraService>(go);
        }).AsSingle();
    }
}
