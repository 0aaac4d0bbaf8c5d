/*
 * Builds a scene from the vehicle-global, vehicle and telemetry installers and subscribes one
 * handler to each declared signal on the resolved SignalBus. It then fires every signal once and
 * checks that each one arrived in firing order with its payload. Handlers record the payload where
 * a signal has one and the signal itself otherwise, so the indexes in the asserts follow the order
 * of the Fire calls.
 */
using System.Collections.Generic;
using TellaDor.Signals;
using UnityEngine;
using Xunit;
using Zenject;

namespace Program.Tests
{
    public class SignalsTests
    {
        public SignalsTests() => BackboneScene.Reset();

        // The signals are declared by the installers that own them: the scene's base installer (GUI control), the vehicle
        // installer (spawn, zone) and the telemetry installer (replay).
        [Fact]
        public void SignalsCarryTheirPayloadToSubscribers()
        {
            var scene = BackboneScene.Start(null, new MonoInstaller[] { new GameObject("G").AddComponent<VehicleGlobalInstaller>() },
                new GameObject("V").AddComponent<VehicleInstaller>(), new GameObject("T").AddComponent<TelemetryInstaller>());
            var bus = scene.Resolve<SignalBus>();
            var got = new List<object>();
            bus.Subscribe<EndSpawnSignal>(s => got.Add(s));
            bus.Subscribe<StartSpawnSignal>(s => got.Add(s));
            bus.Subscribe<ErrorGUIControlSignal>(s => got.Add(s.Value));
            bus.Subscribe<ExitGUIControlSignal>(s => got.Add(s));
            bus.Subscribe<PauseReplaySignal>(s => got.Add(s));
            bus.Subscribe<PlayReplaySignal>(s => got.Add(s));
            bus.Subscribe<SpawnRequestedSignalByTransform>(s => got.Add(s.Value));
            bus.Subscribe<SpawnRequestedSignalByVectorQuaternion>(s => got.Add(s.Position + s.Rotation * Vector3.forward));
            bus.Subscribe<VehicleEnterInZone>(s => got.Add(s.Value));

            var spawn = new GameObject("spawn").transform;
            bus.Fire(new EndSpawnSignal());
            bus.Fire(new StartSpawnSignal());
            bus.Fire(new ErrorGUIControlSignal("no licence server"));
            bus.Fire(new ExitGUIControlSignal());
            bus.Fire(new PauseReplaySignal());
            bus.Fire(new PlayReplaySignal());
            bus.Fire(new SpawnRequestedSignalByTransform(spawn));
            bus.Fire(new SpawnRequestedSignalByVectorQuaternion(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0)));
            bus.Fire(new VehicleEnterInZone(true));

            // Nine fires give nine recorded items, all present as soon as the last Fire returns,
            // with no frame stepped.
            Assert.Equal(9, got.Count);
            Assert.Equal("no licence server", got[2]);
            Assert.Same(spawn, got[6]);
            // Position (1, 2, 3) plus forward turned by the 90-degree yaw, which is (1, 0, 0),
            // gives (2, 2, 3). The tolerance absorbs float rounding.
            Assert.True(Vector3.Distance(new Vector3(2, 2, 3), (Vector3)got[7]) < 1e-4f);
            Assert.Equal(true, got[8]);
        }
    }
}
