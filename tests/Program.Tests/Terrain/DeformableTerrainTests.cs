/*
 * Checks two scene components by stepping the engine loop by hand: a fake terrain service that,
 * once a frame runs, hands the scene's deformable terrains and terrain modifiers to a manager, and
 * a particle counter that adds a collider component to its object and logs an error when its box
 * collider is not a trigger. Each test starts and ends with EngineLoop.Reset.
 */
using System;
using System.Collections.Generic;
using TellaDor.Services.DeformableTerrains;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class DeformableTerrainTests : IDisposable
    {
        public DeformableTerrainTests() => EngineLoop.Reset();
        public void Dispose() => EngineLoop.Reset();

        [Fact]
        public void FakeServiceRegistersTheSceneTerrainsAndModifiersAtStart()
        {
            var manager = new GameObject("Manager").AddComponent<Manager>();
            var a = new GameObject("Ground A").AddComponent<DeformableTerrain>();
            var b = new GameObject("Ground B").AddComponent<DeformableTerrain>();
            var blade = new GameObject("Blade").AddComponent<TerrainModifier>();
            new GameObject("Terrains").AddComponent<FakeService>();
            // Nothing is registered when the objects are added; the terrains and modifiers appear
            // only after the first step.
            Assert.Empty(manager.Terrains);
            EngineLoop.Step();
            // The terrains are compared as sets, so the order in which the two are found does not
            // matter.
            Assert.Equal(new HashSet<DeformableTerrain> { a, b }, new HashSet<DeformableTerrain>(manager.Terrains));
            Assert.Equal(new[] { blade }, manager.Modifiers);
        }

        [Fact]
        public void ParticleCounterWarnsWhenItsColliderIsNoTrigger()
        {
            var errors = new List<string>();
            // Only error-level messages are kept, and the handler is removed in the finally so a
            // failing assert leaves no listener on the global log event.
            Application.LogCallback onLog = (m, s, t) => { if (t == LogType.Error) errors.Add(m); };
            Application.logMessageReceived += onLog;
            try
            {
                var bed = new GameObject("Truck bed");
                bed.AddComponent<BoxCollider>().isTrigger = true;
                bed.AddComponent<ObiParticleCounter>();
                EngineLoop.Step();
                // A counter on a trigger collider logs nothing.
                Assert.Empty(errors);
                var bucket = new GameObject("Bucket");
                bucket.AddComponent<BoxCollider>();
                bucket.AddComponent<ObiParticleCounter>();
                EngineLoop.Step();
                // The counter on the plain collider still gets its collider component, and it logs
                // the single error checked after the finally.
                Assert.NotNull(bucket.GetComponent<Obi.ObiCollider>());
            }
            finally { Application.logMessageReceived -= onLog; }
            Assert.Equal(new[] { "The collider should be a trigger, otherwise no particle will enter the collider" }, errors);
        }
    }
}
