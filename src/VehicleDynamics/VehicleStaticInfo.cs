/*
 * Plain data for one database vehicle: the entry holds a parts record for the motor vehicle and
 * one for each trailer. Each parts record carries its size, mass, axle count, part names and drive
 * settings, with defaults for anything the data leaves out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VehicleDynamics
{
    // One vehicle of the database: its menu key and the parts of the motor vehicle and of each trailer.
    public partial class VehicleStaticInfo
    {
        public string MenuKey;
        public string Name;
        public string Type;
        public bool Roofed;
        public VehiclePartsInfo MotorVehicle = new VehiclePartsInfo();
        public List<VehiclePartsInfo> Trailers = new List<VehiclePartsInfo>();

        /// <summary>
        /// An exact, case-sensitive match on the type string.
        /// </summary>
        public bool IsBus() => Type == "Bus";
    }

    public class VehiclePartsInfo
    {
        public string Name;
        public float[] Size = { 2f, 1.5f, 4f };
        public float Mass = 1500f;
        public int Axles = 2;
        public List<string> Parts = new List<string>();
        public VehicleSerializedSettings SerializedSettings = new VehicleSerializedSettings();

        /// <summary>
        /// Needs at least three entries, read as width, height and length, which is how the factory
        /// places wheels and the collider.
        /// </summary>
        public Vector3 SizeVector => new Vector3(Size[0], Size[1], Size[2]);
    }

    public class VehicleSerializedSettings
    {
        public bool has4WheelDrive;
        public bool automatic;
        public float maxLift = 3f;
        public float cargoCapacity = 1000f;
        public float fuelCapacity = 60f;
    }
}
