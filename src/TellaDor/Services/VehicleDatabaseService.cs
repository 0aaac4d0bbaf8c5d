/*
 * Reads the whole JSON database once, in the constructor, from Data under the application base
 * directory. It then serves read-only views of the vehicles and spawn points, plus a lookup by
 * menu key. A read or parse error throws out of the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using VehicleDynamics;

namespace TellaDor.Services
{
    public interface IVehicleDatabaseService
    {
        IReadOnlyList<VehicleStaticInfo> Vehicles { get; }
        IReadOnlyList<SpawnPoint> SpawnPoints { get; }
        VehicleStaticInfo GetByMenuKey(string menuKey);
    }

    // The vehicle database that ships with the program (Data/VehicleDatabase.json): vehicles by menu key, with the
    // parts the spawner puts on each, and the scene's spawn points.
    public class VehicleDatabaseService : IVehicleDatabaseService
    {
        public const string DefaultFile = "VehicleDatabase.json";

        /// <summary>
        /// Shape of the JSON root. Its public fields are only filled because IncludeFields is set,
        /// and an array missing from the file keeps the empty list from its initializer.
        /// </summary>
        class DatabaseFile
        {
            public List<VehicleStaticInfo> Vehicles = new List<VehicleStaticInfo>();
            public List<SpawnPoint> SpawnPoints = new List<SpawnPoint>();
        }

        DatabaseFile data;

        public VehicleDatabaseService() => Load(Path.Combine(AppContext.BaseDirectory, "Data", DefaultFile));

        /// <summary>
        /// Calling Load again replaces the whole data set, and the exposed lists with it.
        /// </summary>
        public void Load(string path)
        {
            data = JsonSerializer.Deserialize<DatabaseFile>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true });
            Debug.Log($"[VehicleDatabase] {data.Vehicles.Count} vehicles read from {Path.GetFileName(path)}");
        }

        public IReadOnlyList<VehicleStaticInfo> Vehicles => data.Vehicles;
        public IReadOnlyList<SpawnPoint> SpawnPoints => data.SpawnPoints;

        /// <summary>
        /// Uses an exact, case-sensitive match. Among duplicate keys the first one wins, and an
        /// unknown key gives null.
        /// </summary>
        public VehicleStaticInfo GetByMenuKey(string menuKey) => data.Vehicles.FirstOrDefault(v => v.MenuKey == menuKey);
    }
}
