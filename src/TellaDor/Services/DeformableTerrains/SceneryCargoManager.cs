using System;
using System.Collections.Generic;
using TellaDor.Services;
using UnityEngine;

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

    // Scene service of the deformable terrains' operations; it holds the scenery's cargo manager.
    public class DeformableTerrainsOperationsService : IDeformableTerrainsOperationsService, ISceneService
    {
        readonly SceneryCargoManager cargoManager = new SceneryCargoManager();

        public string ServiceName => nameof(DeformableTerrainsOperationsService);
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        public ISceneryCargoManager GetCargoManager() => cargoManager;
        public SceneryCargoManager CargoManager => cargoManager;

        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void OnExerciseEndInScene() { }
        public void FinalizeInScene() => IsServiceReady = false;
    }
}
