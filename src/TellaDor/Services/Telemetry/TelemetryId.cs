/*
 * A closed set of telemetry channels, each identified by its header string. Every channel is
 * created by the private constructor as a static field, and the constructor registers it in
 * NameToTelemetryId. A header read from a file or script can then be resolved back to its channel
 * object.
 */
using System.Collections.Generic;

namespace TellaDor.Services.Telemetry
{
    // A telemetry channel, named by its header in telemetry files and scripts.
    public sealed class TelemetryId
    {
        /// <summary>
        /// Declared above the channel fields on purpose: static initializers run in textual order,
        /// so the dictionary must exist before the first constructor adds to it.
        /// </summary>
        public static readonly Dictionary<string, TelemetryId> NameToTelemetryId = new Dictionary<string, TelemetryId>();

        public string Header { get; }
        /// <summary>
        /// The constructor is private, so only the channels declared below exist. A repeated header
        /// would replace the earlier entry in the dictionary.
        /// </summary>
        TelemetryId(string header) { Header = header; NameToTelemetryId[header] = this; }

        public static readonly TelemetryId Velocity = new TelemetryId("Velocity");
        public static readonly TelemetryId SteerPosition = new TelemetryId("SteerPosition");
        public static readonly TelemetryId GasPedal = new TelemetryId("GasPedal");
        public static readonly TelemetryId BrakePedal = new TelemetryId("BrakePedal");
        public static readonly TelemetryId ClutchPedal = new TelemetryId("ClutchPedal");
        public static readonly TelemetryId GearShift = new TelemetryId("GearShift");
        public static readonly TelemetryId AutomaticGear = new TelemetryId("AutomaticGear");
        public static readonly TelemetryId HandBrake = new TelemetryId("HandBrake");
        public static readonly TelemetryId MotorStatus = new TelemetryId("MotorStatus");
        public static readonly TelemetryId RPM = new TelemetryId("RPM");
        public static readonly TelemetryId EngineRunning = new TelemetryId("EngineRunning");
        public static readonly TelemetryId Forklift = new TelemetryId("Forklift");
        public static readonly TelemetryId MassLoaded = new TelemetryId("MassLoaded");
        public static readonly TelemetryId DumpPosition = new TelemetryId("DumpPosition");
        public static readonly TelemetryId FillRate = new TelemetryId("FillRate");
        public static readonly TelemetryId IsBrokenDown = new TelemetryId("IsBrokenDown");

        // Throws KeyNotFoundException for an unknown name.
        public static TelemetryId GetTelemetryByName(string name) => NameToTelemetryId[name];

        /// <summary>
        /// Printing a channel yields its header, the same string used to look it up.
        /// </summary>
        public override string ToString() => Header;
    }
}
