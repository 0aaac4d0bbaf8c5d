/*
 * Plain data for one training-manager exercise: TrainingManagerExercise holds the lists of placed
 * items, scripts and route controllers, and the TM classes below describe each entry. They hold
 * values only and run no logic.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TrainingManager
{
    /// <summary>
    /// Every collection starts empty, never null, so a new exercise can be filled or iterated at
    /// once.
    /// </summary>
    public class TrainingManagerExercise
    {
        public List<TMSpawnPoint> SpawnPoints = new List<TMSpawnPoint>();
        public List<TMTrigger> Triggers = new List<TMTrigger>();
        // The Mojo scripts of the user's vehicle and of the exercise itself.
        public List<TMScript> UserVehicleScripts = new List<TMScript>();
        public List<TMScript> RuntimeScripts = new List<TMScript>();
        public List<TMAsset> Assets = new List<TMAsset>();
        public List<TMLogSimAsset> LogSimAssets = new List<TMLogSimAsset>();
        public List<TMPallet> Pallets = new List<TMPallet>();
        public TellaDor.Services.TrainingManager.Routes Routes = new TellaDor.Services.TrainingManager.Routes();
        public List<RouteCreator.FreeRouteController> FreeRoutes = new List<RouteCreator.FreeRouteController>();
        public List<RouteCreator.CircuitLineController> CircuitLines = new List<RouteCreator.CircuitLineController>();
    }

    // A placed item as the exercise XML keeps it.
    public class TMItem
    {
        public int Id;
        public string Name;
        public Vector3 Position;
        public Vector3 Angle;
        /// <summary>
        /// Scale starts at one so an item read without a scale keeps its size; Position and Angle
        /// start at zero.
        /// </summary>
        public Vector3 Scale = Vector3.one;
    }

    public class TMSpawnPoint : TMItem { }

    public enum HaloType { None, Box, Cylinder }

    // A trigger zone: its box size, halo marker, scripts and whether it starts shown and active.
    public class TMTrigger : TMItem
    {
        /// <summary>
        /// A trigger without its own size is a 15 by 15 by 15 box; HaloType starts at None, the
        /// enum's first value.
        /// </summary>
        public Vector3 Size = new Vector3(15, 15, 15);
        public List<TMScript> Scripts = new List<TMScript>();
        public HaloType HaloType;
        public bool Visible = true;
        public bool Enabled = true;
    }

    public class TMScript
    {
        public string Name;
        public string Code;
        public string MethodName, FileName, Folder;
    }

    public class TMGoal
    {
        public string Alias;
        public int Repetitions;
    }

    [System.Serializable]
    public class TMLogSimPallets { }
    /// <summary>
    /// Enabled starts false here, unlike a trigger's Enabled, which starts true.
    /// </summary>
    public class TMPallet : TMItem { public bool Enabled; }
    public class TMAsset : TMItem { public string Prefab; public string Guid; }
    public class TMLogSimAsset : TMAsset { }
}
