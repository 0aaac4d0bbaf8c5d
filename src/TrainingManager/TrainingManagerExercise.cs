using System.Collections.Generic;
using UnityEngine;

namespace TrainingManager
{
    // The training-manager part of an exercise template (what the driving scene needs of it).
    public class TrainingManagerExercise
    {
        public List<TMSpawnPoint> SpawnPoints = new List<TMSpawnPoint>();
        public List<TMTrigger> Triggers = new List<TMTrigger>();
        public List<TMScript> UserVehicleScripts = new List<TMScript>();
        public List<TMScript> RuntimeScripts = new List<TMScript>();
    }

    public class TMScript
    {
        public string Name;
        public string Code;
    }

    public class TMSpawnPoint
    {
        public int Id;
        public string Name;
        public Vector3 Position;
        public Vector3 Angle;
    }

    public enum HaloType { None, Box, Cylinder }

    public class TMTrigger
    {
        public int Id;
        public string Name;
        public Vector3 Position;
        public Vector3 Angle;
        public Vector3 Size = new Vector3(15, 15, 15);
        public List<TMScript> Scripts = new List<TMScript>();
        public HaloType HaloType;
        public bool Visible = true;
        public bool Enabled = true;
    }

    public class TMGoal
    {
        public string Alias;
        public int Repetitions;
    }

    [System.Serializable]
    public class TMLogSimPallets { }
}
