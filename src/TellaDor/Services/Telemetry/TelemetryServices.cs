/*
 * Telemetry exists in several variants behind the same interface. The project-wide service only
 * holds whichever scene telemetry service last subscribed. On the simulator, TelemetryService
 * reads the main vehicle live through a table of readers and sends every readable value over the
 * network each frame. On an instructor station, PITelemetryService stores the values that
 * TelemetryNetMessage carries and answers queries from them. The dummy variant answers nothing.
 * SceneReplayService counts replay frames.
 */
using System;
using System.Collections.Generic;
using TellaDor.Services.Network;
using TellaDor.Services.Network.Messages;
using UnityEngine;
using UnityEngine.Networking;
using VehicleDynamics;
using VehiclePhysics;
using Zenject;

namespace TellaDor.Services.Telemetry
{
    /// <summary>
    /// It is ready as soon as it is initialized. Current is the last service subscribed, and
    /// unsubscribing clears it whichever service asks.
    /// </summary>
    public class GlobalTelemetryService : IGlobalTelemetryService, IGlobalService
    {
        public string ServiceName => nameof(GlobalTelemetryService);
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;
        public ITelemetryService Current { get; private set; }

        public void GlobalInitialization()
        {
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void SubscribeTelemetryService(ITelemetryService service) => Current = service;
        public void UnsubscribeTelemetryService() => Current = null;
    }

    // Live telemetry of the user's main vehicle, read at the moment of the query.
    public class TelemetryService : MonoService, ITelemetryService
    {
        /// <summary>
        /// A channel with no entry here, such as IsBrokenDown, is never read or sent. Readers
        /// return NaN when the vehicle lacks the needed component, and TryGetValue treats NaN as
        /// not available. For example, an RPM reading of 2500 comes out as 2.5, and an input
        /// channel reading of 5000 comes out as 0.5.
        /// </summary>
        static readonly Dictionary<TelemetryId, Func<IVehicle, VehicleBase, float>> readers = new Dictionary<TelemetryId, Func<IVehicle, VehicleBase, float>>
        {
            [TelemetryId.Velocity] = (v, b) => v.VehicleRigidbody.SpeedInKilometersPerHour(),
            [TelemetryId.SteerPosition] = (v, b) => b.data.Get(Channel.Input, InputData.Steer) / 10000f,
            [TelemetryId.GasPedal] = (v, b) => b.data.Get(Channel.Input, InputData.Throttle) / 10000f,
            [TelemetryId.BrakePedal] = (v, b) => b.data.Get(Channel.Input, InputData.Brake) / 10000f,
            [TelemetryId.ClutchPedal] = (v, b) => b.data.Get(Channel.Input, InputData.Clutch) / 10000f,
            [TelemetryId.HandBrake] = (v, b) => b.data.Get(Channel.Input, InputData.Handbrake) / 10000f,
            [TelemetryId.GearShift] = (v, b) => b.data.Get(Channel.Vehicle, VehicleData.GearboxGear),
            [TelemetryId.AutomaticGear] = (v, b) => b.data.Get(Channel.Vehicle, VehicleData.GearboxMode),
            [TelemetryId.RPM] = (v, b) => b.data.Get(Channel.Vehicle, VehicleData.EngineRpm) / 1000f,
            [TelemetryId.MotorStatus] = (v, b) => b.data.Get(Channel.Input, InputData.Key),
            [TelemetryId.EngineRunning] = (v, b) => b.data.Get(Channel.Vehicle, VehicleData.EngineState) > 0 ? 1f : 0f,
            [TelemetryId.Forklift] = (v, b) => v.GetInteriorComponent<ILifter>()?.LiftValue ?? float.NaN,
            [TelemetryId.MassLoaded] = (v, b) => v.GetInteriorComponent<ICargo>()?.LoadWeight ?? float.NaN,
            [TelemetryId.FillRate] = (v, b) => v.GetInteriorComponent<ICargo>()?.FillLevel() ?? float.NaN,
            [TelemetryId.DumpPosition] = (v, b) => v.GetInteriorComponent<IDumper>()?.DumpPosition ?? float.NaN,
        };

        [Inject] IVehicleService vehicleService;
        [InjectOptional] IGlobalTelemetryService globalTelemetry;
        [InjectOptional] INetworkMessageService network;
        IVehicle vehicle;
        VehicleBase vehicleBase;

        public override string ServiceName => nameof(TelemetryService);
        public override event ServiceReady OnServiceReady;
        public override event ServiceInitializationFailed OnServiceFailed;

        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            globalTelemetry?.SubscribeTelemetryService(this);
            // This simulator hosts the session: its server hands the values on to the instructor stations.
            network?.RegisterServerBroadcastOthers<TelemetryNetMessage>(NetMessageType.TELEMETRY_INFO);
            // Readiness waits for the main vehicle. If no vehicle comes, the service reports a
            // critical failure with the given reason.
            vehicleService.SubscribeVehicleReady(() =>
            {
                vehicle = vehicleService.MainVehicle.Dynamics;
                vehicleBase = vehicleService.MainVehicle.GetComponentInVehicle<VehicleBase>();
                IsServiceReady = true;
                OnServiceReady?.Invoke(this);
            }, reason => OnServiceFailed?.Invoke(this, FatalErrors.InstallationError, ErrorSeverity.Critical, "No vehicle: " + reason));
        }

        public void FinalizeInScene()
        {
            globalTelemetry?.UnsubscribeTelemetryService();
            // With the vehicle cleared, Update stops sending and every query reports no value.
            vehicle = null;
        }

        public void OnExerciseEndInScene() { }

        // Each frame the vehicle's values go to the instructor stations.
        void Update()
        {
            if (network == null || vehicle == null) return;
            var message = new TelemetryNetMessage();
            // Only channels that read successfully go into the message, so a missing component
            // leaves its channel out.
            foreach (var id in readers.Keys) if (TryGetValue(id, out float value)) message.values[id] = value;
            network.ClientSendMessageToServer(NetMessageType.TELEMETRY_INFO, message);
        }

        public bool TryGetValue(TelemetryId id, out float value)
        {
            // A missing value reads -1 through TryGetValue, but 0 through GetValue.
            value = -1f;
            if (vehicle == null || vehicleBase == null || !readers.TryGetValue(id, out var read)) return false;
            value = read(vehicle, vehicleBase);
            if (!float.IsNaN(value)) return true;
            value = -1f;
            return false;
        }

        public float GetValue(TelemetryId id) => TryGetValue(id, out float v) ? v : 0f;
        public bool ContainsId(TelemetryId id) => readers.ContainsKey(id);
        public bool ExistsTelemetryInfo() => vehicle != null;
    }

    // Instructor station: the values are the ones last received from the simulator over the network.
    public class PITelemetryService : MonoService, ITelemetryService
    {
        readonly Dictionary<TelemetryId, float> received = new Dictionary<TelemetryId, float>();
        [Inject] INetworkMessageService network;
        [InjectOptional] IGlobalTelemetryService globalTelemetry;
        NetworkMessageID telemetryMessage;
        public override string ServiceName => nameof(PITelemetryService);
        public override event ServiceReady OnServiceReady;
        public override event ServiceInitializationFailed OnServiceFailed;

        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            globalTelemetry?.SubscribeTelemetryService(this);
            // Each received message overwrites the stored value of every channel it carries.
            // Channels it leaves out keep their last value.
            telemetryMessage = network.RegisterClientMessageHandler<TelemetryNetMessage>(NetMessageType.TELEMETRY_INFO,
                m => { foreach (var v in ((TelemetryNetMessage)m).values) Receive(v.Key, v.Value); });
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void FinalizeInScene()
        {
            globalTelemetry?.UnsubscribeTelemetryService();
            network.UnRegisterClientMessageHandler(telemetryMessage);
            // Cleared, so ExistsTelemetryInfo is false until the next scene receives data.
            received.Clear();
        }
        public void OnExerciseEndInScene() { }

        public void Receive(TelemetryId id, float value) => received[id] = value;
        public bool TryGetValue(TelemetryId id, out float value)
        {
            if (received.TryGetValue(id, out value)) return true;
            value = -1f;
            return false;
        }
        public float GetValue(TelemetryId id) => received.TryGetValue(id, out float v) ? v : 0f;
        public bool ContainsId(TelemetryId id) => received.ContainsKey(id);
        /// <summary>
        /// True once any message has delivered at least one channel.
        /// </summary>
        public bool ExistsTelemetryInfo() => received.Count > 0;
    }

    // The simulation station's telemetry values, sent to the instructor stations: each channel by its place among the
    // TelemetryId channels, with its value.
    public class TelemetryNetMessage : BaseNetMessage
    {
        /// <summary>
        /// Channels travel as their index in this list, so the sending and receiving ends must
        /// build it in the same order.
        /// </summary>
        static readonly List<TelemetryId> ids = new List<TelemetryId>(TelemetryId.NameToTelemetryId.Values);
        public readonly Dictionary<TelemetryId, float> values = new Dictionary<TelemetryId, float>();

        public override void Serialize(NetworkWriter writer)
        {
            // Wire format: the count, then for each channel its int index followed by its float
            // value.
            writer.Write(values.Count);
            foreach (var v in values) { writer.Write(ids.IndexOf(v.Key)); writer.Write(v.Value); }
        }

        public override void Deserialize(NetworkReader reader)
        {
            // For example, count 2 followed by (0, 40.5) and (3, 0.2) stores two values keyed by
            // the channels at list positions 0 and 3. Values are added to whatever the message
            // already holds.
            for (int n = reader.ReadInt32(); n > 0; n--) values[ids[reader.ReadInt32()]] = reader.ReadSingle();
        }
    }

    // Telemetry switched off: ready at once, holds no values.
    public class DummyTelemetryService : ITelemetryService
    {
        public string ServiceName => nameof(DummyTelemetryService);
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void FinalizeInScene() { }
        public void OnExerciseEndInScene() { }
        public float GetValue(TelemetryId id) => 0f;
        /// <summary>
        /// It matches the live service's missing-value convention: false with -1.
        /// </summary>
        public bool TryGetValue(TelemetryId id, out float value) { value = -1f; return false; }
        public bool ContainsId(TelemetryId id) => false;
        public bool ExistsTelemetryInfo() => false;
    }

    // Replay frames: while playing (from PlayReplaySignal until PauseReplaySignal), one frame per fixed step up to
    // LastReplayIndex, which the replay's telemetry sets from its file.
    public class SceneReplayService : ISceneReplayService, IInitializable, IFixedTickable
    {
        [Inject] SignalBus signals;
        bool playing;
        public int CurrentReplayIndex { get; private set; }
        public int LastReplayIndex { get; set; }

        public void Initialize()
        {
            // The signals only start or stop the counting; neither resets the index.
            signals.Subscribe<PlayReplaySignal>(() => playing = true);
            signals.Subscribe<PauseReplaySignal>(() => playing = false);
        }

        public void FixedTick()
        {
            // It stops at LastReplayIndex. If LastReplayIndex is lowered below the current index,
            // counting simply stops.
            if (playing && CurrentReplayIndex < LastReplayIndex) CurrentReplayIndex++;
        }
    }
}
