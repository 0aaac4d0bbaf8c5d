using System.Collections.Generic;
using UnityEngine;

namespace TrainingManager
{
    public class TrainingManagerExercise
    {
        public List<TMSpawnPoint> SpawnPoints = new List<TMSpawnPoint>();
        public List<TMTrigger> Triggers = new List<TMTrigger>();
        public List<TMAsset> Assets = new List<TMAsset>();
        public List<TMLogSimAsset> LogSimAssets = new List<TMLogSimAsset>();
        public List<TMPallet> Pallets = new List<TMPallet>();
        public TellaDor.Services.TrainingManager.Routes Routes = new TellaDor.Services.TrainingManager.Routes();
    }

    // A placed item as the exercise XML keeps it.
    public class TMItem
    {
        public int Id;
        public string Name;
        public Vector3 Position;
        public Vector3 Angle;
        public Vector3 Scale = Vector3.one;
    }

    public class TMSpawnPoint : TMItem { }
    public class TMTrigger : TMItem { }
    public class TMPallet : TMItem { public bool Enabled; }
    public class TMAsset : TMItem { public string Prefab; public string Guid; }
    public class TMLogSimAsset : TMAsset { }
}
