/*
 * Publishes named vehicle values into a locked, string-keyed table. DataBusService computes each
 * key that has a source from the main vehicle's DataBus, once when the vehicle becomes ready and
 * again on every Tick, overwriting the previous value. Readers get a copy of the latest value by
 * key name. Keys without a source hold only what Write puts there.
 */
using System;
using System.Collections.Generic;
using VehicleDynamics;
using VehiclePhysics;
using Zenject;

namespace TellaDor.Services
{
    // A named value published on the vehicle's data bus.
    public class DataBusKey
    {
        /// <summary>
        /// Filled by the private constructor as the static fields below are initialised, so it
        /// holds each declared key once, in declaration order.
        /// </summary>
        public static readonly List<DataBusKey> All = new List<DataBusKey>();
        public readonly string key;
        DataBusKey(string key) { this.key = key; All.Add(this); }

        /// <summary>
        /// These strings, some of them with spaces, are the names TryRead looks up; field names and
        /// key names do not always match.
        /// </summary>
        public static readonly DataBusKey RPM = new DataBusKey("RPM"), Gear = new DataBusKey("Gear"), Velocity = new DataBusKey("Velocity"),
            FuelConsumption = new DataBusKey("FuelConsumption"), AverageFuelConsumption = new DataBusKey("AverageFuelConsumption"),
            AccumulatedConsumption = new DataBusKey("AccumulatedConsumption"), Emissions = new DataBusKey("Emissions"),
            MeanEmissions = new DataBusKey("MeanEmissions"), AccumulateEmissions = new DataBusKey("AccumulateEmissions"),
            MotorOilTem = new DataBusKey("MotorOilTem"), MotorOilPressure = new DataBusKey("MotorOilPressure"),
            DistanceTraveled = new DataBusKey("DistanceTraveled"), HandBrake = new DataBusKey("HandBrake"), Retarder = new DataBusKey("Retarder"),
            ClutchPedal = new DataBusKey("ClutchPedal"), GasPedal = new DataBusKey("GasPedal"), BrakePedal = new DataBusKey("BrakePedal"),
            Belt = new DataBusKey("Belt"), PositionLights = new DataBusKey("Position Lights"), BeamLights = new DataBusKey("Beam Lights"),
            FullBeamLights = new DataBusKey("Full Beam Lights"), FrontFogLights = new DataBusKey("Front Fog Lights"),
            RearFogLights = new DataBusKey("Rear Fog Lights"), LeftBlinkerLights = new DataBusKey("Left Blinker Lights"),
            RightBlinkerLights = new DataBusKey("Right Blinker Lights"), WarningLights = new DataBusKey("Warning Lights"),
            Wipers = new DataBusKey("WindshieldWipers"), FrontBrake = new DataBusKey("FrontBrake"), RearBrake = new DataBusKey("RearBrake"),
            UserPosition = new DataBusKey("UserPosition");
    }

    public class DataBusObject
    {
        public object Value;
    }

    public class BusInfo
    {
        /// <summary>
        /// Lists every declared key, including keys no source writes, which read as missing until
        /// something writes them.
        /// </summary>
        public List<DataBusKey> Keys => DataBusKey.All;
    }

    public interface IDataBusService
    {
        BusInfo BusInfo { get; }
        bool TryRead(string key, out DataBusObject value);
        DataBusObject Read(DataBusKey key);
        void Write(DataBusKey key, object value);
    }

    // The bus: as soon as the user's main vehicle is ready, and then every frame, it writes its live values under their keys
    // (the keys with a source in the vehicle), so scripts, from any thread, read the latest ones from the exercise's start.
    public class DataBusService : IDataBusService, ITickable
    {
        /// <summary>
        /// Scaling examples: an engine value of 2500 reads as 2.5, a raw pedal value of 5000 reads
        /// as 0.5, and any handbrake value above zero reads as true.
        /// </summary>
        static readonly Dictionary<DataBusKey, Func<IUserVehicle, DataBus, object>> sources = new Dictionary<DataBusKey, Func<IUserVehicle, DataBus, object>>
        {
            [DataBusKey.RPM] = (v, d) => d.Get(Channel.Vehicle, VehicleData.EngineRpm) / 1000f,
            [DataBusKey.Gear] = (v, d) => d.Get(Channel.Vehicle, VehicleData.GearboxGear),
            [DataBusKey.Velocity] = (v, d) => v.Dynamics.VehicleRigidbody.SpeedInKilometersPerHour(),
            [DataBusKey.HandBrake] = (v, d) => d.Get(Channel.Input, InputData.Handbrake) > 0,
            [DataBusKey.Retarder] = (v, d) => d.Get(Channel.Input, InputData.Retarder),
            [DataBusKey.ClutchPedal] = (v, d) => d.Get(Channel.Input, InputData.Clutch) / 10000f,
            [DataBusKey.GasPedal] = (v, d) => d.Get(Channel.Input, InputData.Throttle) / 10000f,
            [DataBusKey.BrakePedal] = (v, d) => d.Get(Channel.Input, InputData.Brake) / 10000f,
            [DataBusKey.UserPosition] = (v, d) => v.Dynamics.VehicleTransform.Position,
        };

        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly IVehicleService vehicles;

        public DataBusService(IVehicleService vehicles)
        {
            this.vehicles = vehicles;
            // Subscribing Tick writes the first values as soon as the vehicle is ready, without
            // waiting for the next frame.
            vehicles.SubscribeVehicleReady(Tick);
        }

        public void Tick()
        {
            var vehicle = vehicles.MainVehicle;
            var data = vehicle?.GetComponentInVehicle<VehicleBase>()?.data;
            // Without a main vehicle or its VehicleBase data nothing is written, and the last
            // values stay readable.
            if (data == null) return;
            foreach (var source in sources) Write(source.Key, source.Value(vehicle, data));
        }

        public BusInfo BusInfo { get; } = new BusInfo();

        /// <summary>
        /// The lock lets readers on other threads see whole writes.
        /// </summary>
        public void Write(DataBusKey key, object value) { lock (values) values[key.key] = value; }

        public bool TryRead(string key, out DataBusObject value)
        {
            lock (values)
            {
                // Each read wraps the value in a new DataBusObject, so later writes do not change
                // what a caller holds; a null or never-written key gives false and null.
                value = key != null && values.TryGetValue(key, out var v) ? new DataBusObject { Value = v } : null;
                return value != null;
            }
        }

        /// <summary>
        /// Returns null until the key has been written.
        /// </summary>
        public DataBusObject Read(DataBusKey key) => TryRead(key.key, out var value) ? value : null;
    }

    public interface IRearviewService
    {
        bool CheckMirrorsRegulation();
        void RandomizeMirrorsRegulation();
    }
}
