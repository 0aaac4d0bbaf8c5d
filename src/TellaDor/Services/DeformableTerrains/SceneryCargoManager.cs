using System;
using System.Collections.Generic;
using TellaDor.Services;
using TellaDor.Services.Network;
using TellaDor.Services.Network.Messages;
using TellaDor.SimulatorModes;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

namespace TellaDor
{
    // The scenery's cargo operations: a shovel unloading into a dumper, and the user clearing the dumpers' load.
    public interface ISceneryCargoManager
    {
        event Action<float> OnShovelUnloaded;
        event Action<float[]> OnUserClearDumpersLoad;
    }

    // Keeps the cargo (kg) that the shovel has put into each dumper of the scenery, by dumper index.
    public class SceneryCargoManager : ISceneryCargoManager
    {
        readonly List<float> loads = new List<float>();

        public event Action<float> OnShovelUnloaded;
        public event Action<float[]> OnUserClearDumpersLoad;

        public float[] DumperLoads => loads.ToArray();

        public int AddDumper()
        {
            loads.Add(0f);
            return loads.Count - 1;
        }

        // A shovel unloads amount into the dumper; subscribers get the dumper's cargo after the unload.
        public void UnloadShovel(int dumper, float amount)
        {
            if (dumper < 0 || dumper >= loads.Count) throw new ArgumentOutOfRangeException(nameof(dumper));
            if (amount <= 0f) return;
            loads[dumper] += amount;
            OnShovelUnloaded?.Invoke(loads[dumper]);
        }

        // The user empties every dumper; subscribers get the loads they held.
        public void ClearDumpersLoad()
        {
            var cleared = DumperLoads;
            for (int i = 0; i < loads.Count; i++) loads[i] = 0f;
            OnUserClearDumpersLoad?.Invoke(cleared);
        }
    }

    // Scene service of the deformable terrains' operations; it holds the scenery's cargo manager and the scene's
    // TextureManager. The simulation station loads its surfaces' maps at scene start, saves them at the end and streams
    // them to each station that asks; another station asks when it starts and loads each map that arrives.
    public class DeformableTerrainsOperationsService : IDeformableTerrainsOperationsService, ISceneService
    {
        readonly SceneryCargoManager cargoManager = new SceneryCargoManager();
        [Inject] ICoroutineService coroutineService;
        [Inject] INetworkMessageService netMessages;
        [Inject] ISimulatorModes simMode;
        TextureManager textureManager;
        DeformableSurface[] surfaces;
        NetworkMessageID mapsMessage;

        public string ServiceName => nameof(DeformableTerrainsOperationsService);
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        public ISceneryCargoManager GetCargoManager() => cargoManager;
        public SceneryCargoManager CargoManager => cargoManager;

        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            exerciseConfiguration.Parameters.TryGetValue("SCENARIO", out string scenary);
            textureManager = new TextureManager(coroutineService, scenary);
            surfaces = UnityEngine.Object.FindObjectsOfType<DeformableSurface>();
            if (simMode.IsSimulationMode())
            {
                foreach (var surface in surfaces) textureManager.LoadTexture(surface);
                netMessages.RegisterServerMessageHandler(NetMessageType.DEFORMABLEMESH_INITIALSTATUS, SendMaps);
            }
            else
            {
                textureManager.OnFilesInPI += file => { foreach (var s in surfaces) if (s.name == file) textureManager.LoadTexture(s); };
                mapsMessage = netMessages.RegisterClientMessageHandler<DefSurfInitialStatusMessage>(NetMessageType.DEFORMABLEMESH_INITIALSTATUS,
                    m => textureManager.ReadNetTexture((DefSurfInitialStatusMessage)m));
                netMessages.ClientSendMessageToServer(NetMessageType.DEFORMABLEMESH_INITIALSTATUS);
            }
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        // A station asks for the maps: they are saved as they are now and streamed to it.
        void SendMaps(NetworkMessage request)
        {
            foreach (var surface in surfaces) textureManager.SaveTexture(surface);
            textureManager.SendNetTextures(netMessages, request);
        }

        public void OnExerciseEndInScene() { }

        public void FinalizeInScene()
        {
            if (simMode.IsSimulationMode()) foreach (var surface in surfaces) textureManager.SaveTexture(surface);
            else netMessages.UnRegisterClientMessageHandler(mapsMessage);
            IsServiceReady = false;
        }
    }
}
