/*
 * Checks the deformable terrain debug tool by building small terrains, firing its actions one at a
 * time through Act, and reading back heights, particles, log lines and drawn labels. Every terrain
 * is 4 × 4 samples of 0.5 m at 2 m, so each sample covers 0.25 m² and the whole terrain holds 8
 * m³; dividing a volume by 0.25 gives the height it adds or removes. The constructor and Dispose
 * hook the log and reset the engine loop so logs and timing start fresh in each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TellaDor.Services.DeformableTerrains;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class DebugUtilsTests : IDisposable
    {
        readonly List<string> logs = new List<string>();
        readonly Application.LogCallback onLog;
        Manager manager;

        public DebugUtilsTests()
        {
            EngineLoop.Reset();
            onLog = (m, s, t) => logs.Add(m);
            Application.logMessageReceived += onLog;
        }
        public void Dispose() { Application.logMessageReceived -= onLog; EngineLoop.Reset(); }

        // A scene with the manager, the fake service and a 4 x 4 terrain of 0.5 m samples, 2 m high, with the debug tool on it.
        DebugUtils Scene(Vector3 at = default)
        {
            // Reuses any existing manager and adds the terrain service only once, so a second
            // Scene call in one test shares both.
            manager = UnityEngine.Object.FindObjectOfType<Manager>() ?? new GameObject("Manager").AddComponent<Manager>();
            if (UnityEngine.Object.FindObjectOfType<FakeService>() == null) new GameObject("Terrains").AddComponent<FakeService>();
            var go = new GameObject("Ground");
            go.transform.position = at;
            var debug = go.AddComponent<DebugUtils>();
            // Read back right after adding the debug tool, which brings the terrain component with
            // it.
            var t = go.GetComponent<DeformableTerrain>();
            t.NumSamplesX = t.NumSamplesZ = 4;
            t.InitialHeight = 2f;
            return debug;
        }

        void Act(DebugUtils d, DebugUtils.ActionType action, int x, int z)
        {
            d.actionToPerform = action;
            d.CurrentSampleX = x;
            d.CurrentSampleZ = z;
            d.ExecuteSelectedAction();
            // Two steps after executing let the action take effect before the terrain is read.
            EngineLoop.Step();
            EngineLoop.Step();
        }

        float[] LastVolumeLog()
        {
            var line = logs.Last(l => l.StartsWith("Terrain Total Volume"));
            // For "Terrain Total Volume: 8 - Particles Total Volume: 0 - TOTAL VOLUME: 8" this
            // yields 8, 0, 8, because a lone dash with no digit after it does not match; invariant
            // culture keeps "." as the decimal point.
            return Regex.Matches(line, @"-?[\d.]+(E-?\d+)?").Select(m => float.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void CutTurnsSoilIntoAParticleAndTheVolumeLogKeepsTheTotal()
        {
            var d = Scene();
            d.PrintVolumeInformation = true;
            // Just over a second of engine time lets the first volume print happen.
            EngineLoop.Run(1.1f);
            Assert.Contains("Deformable Terrains Debug Utils component is active on object:Ground. Please note this is only for debug and should be disabled.", logs);
            Assert.Equal("Terrain Total Volume: 8 - Particles Total Volume: 0 - TOTAL VOLUME: 8", logs.Last(l => l.StartsWith("Terrain")));

            Act(d, DebugUtils.ActionType.CUT, 1, 2);
            EngineLoop.Run(1.1f);
            var t = d.Terrain;
            Assert.Equal(1, manager.Emitter.ActiveParticles);
            // One particle's volume leaves the cut sample, so its height drops by ParticleVolume /
            // 0.25 from 2 m.
            Assert.Equal(2f - t.ParticleVolume / 0.25f, t.GetHeight(1, 2), 4);
            var v = LastVolumeLog();
            Assert.Equal(t.ParticleVolume, v[1], 5);
            // The total stays 8 m³ because the particle carries what the terrain lost.
            Assert.Equal(8f, v[2], 4);
            Assert.True(t.GetAccumulatedCutPercentage(1, 2) > 0f);
        }

        [Fact]
        public void ArrowsSelectTheSampleWhoseDataTheLabelsShow()
        {
            var d = Scene();
            d.SelectSampleWithArrows = d.DisplayCurrentSampleData = true;
            EngineLoop.Step();
            // Right then Up moves the selection from 0,0 to 1,1, one sample per key step.
            Input.SetKey(KeyCode.RightArrow, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.RightArrow, false);
            Input.SetKey(KeyCode.UpArrow, true);
            EngineLoop.Step();
            Act(d, DebugUtils.ActionType.SET_HEIGHT, d.CurrentSampleX, d.CurrentSampleZ);
            Assert.Equal((1, 1), (d.CurrentSampleX, d.CurrentSampleZ));
            // With the default height the sample is set to 0 m; its compaction label shows 0.5.
            Assert.Equal(new[] { "Height: 1,1 -> 0 / Normalized -> 0", "Compaction: 1,1 -> 0.5" }, GUI.Drawn);
            d.Height = 0.5f;
            d.IsHeightNormalized = true;
            Act(d, DebugUtils.ActionType.SET_HEIGHT_OFFSET, 1, 1);
            Assert.Equal("Height: 1,1 -> 5 / Normalized -> 0.5", GUI.Drawn[0]);
            Input.SetKey(KeyCode.UpArrow, false);
            foreach (var k in new[] { KeyCode.LeftArrow, KeyCode.DownArrow }) { Input.SetKey(k, true); EngineLoop.Step(); Input.SetKey(k, false); }
            Assert.Equal((0, 0), (d.CurrentSampleX, d.CurrentSampleZ));
        }

        [Fact]
        public void SetHeightAndErodeSlidesTheMoundDownToTheReposeAngle()
        {
            var d = Scene();
            EngineLoop.Step();
            var t = d.Terrain;
            d.Height = 4f;
            Act(d, DebugUtils.ActionType.SET_HEIGHT_AND_ERODE, 1, 1);
            EngineLoop.Run(2f);
            // The largest allowed step between neighbours is tan(repose angle) times the 0.5 m
            // sample spacing.
            float total = 0f, maxStep = 0f, limit = Mathf.Tan(t.ReposeAngle * Mathf.Deg2Rad) * 0.5f;
            for (int x = 0; x < 4; x++)
                for (int z = 0; z < 4; z++)
                {
                    total += t.GetHeight(x, z);
                    if (x < 3) maxStep = Math.Max(maxStep, Math.Abs(t.GetHeight(x, z) - t.GetHeight(x + 1, z)));
                    if (z < 3) maxStep = Math.Max(maxStep, Math.Abs(t.GetHeight(x, z) - t.GetHeight(x, z + 1)));
                    Assert.False(t.GetSampleStatus(x, z, DeformableTerrain.SampleStatus.NeedsErosionCheck));
                }
            // Raising one sample from 2 to 4 m gives 15 × 2 + 4 = 34, and erosion moves soil
            // without losing any.
            Assert.Equal(34f, total, 3);
            Assert.True(maxStep <= limit + 1e-3f && t.GetHeight(1, 1) < 4f && t.GetHeight(0, 1) > 2f);
        }

        [Fact]
        public void MergedParticleSplitsBetweenTheSamplesAroundWhereItLands()
        {
            var d = Scene();
            EngineLoop.Step();
            var t = d.Terrain;
            // A share of 0.5 splits the particle evenly between sample 2,2 and its +x neighbour
            // 3,2; 2,3 gets nothing.
            d.xPercentage = 0.5f;
            Act(d, DebugUtils.ActionType.MERGE_PARTICLE, 2, 2);
            // Half the particle volume spread over one 0.25 m² sample.
            float half = t.ParticleVolume / 2f / 0.25f;
            Assert.Equal(2f + half, t.GetHeight(2, 2), 5);
            Assert.Equal(2f + half, t.GetHeight(3, 2), 5);
            Assert.Equal(2f, t.GetHeight(2, 3), 5);
            // Merged soil raises the void ratio above the untouched 0.5.
            Assert.True(t._compactor.GetVoidRatio(2, 2) > 0.5f && t._compactor.GetVoidRatio(2, 3) == 0.5f);
        }

        [Fact]
        public void CutPastTheEdgeDigsTheNeighbourAndRandomParticlesComeFromTheGround()
        {
            // The left terrain sits at x -2, so its last column, sample 3, borders sample 0 of
            // this one.
            var left = Scene(new Vector3(-2, 0, 0));
            var d = Scene();
            d.GetComponent<DeformableTerrain>().LeftNeighbour = left.GetComponent<DeformableTerrain>();
            EngineLoop.Step();
            // Sample -1 lies past the left edge and is cut from the neighbour's column 3 instead.
            Act(d, DebugUtils.ActionType.CUT, -1, 0);
            Assert.True(left.Terrain.GetHeight(3, 0) < 2f);
            Assert.Equal(2f, d.Terrain.GetHeight(0, 0));

            Act(d, DebugUtils.ActionType.CREATE_RANDOM_PARTICLE, 0, 0);
            float sum = 0f;
            for (int x = 0; x < 4; x++) for (int z = 0; z < 4; z++) sum += d.Terrain.GetHeight(x, z);
            Assert.Equal(2, manager.Emitter.ActiveParticles);
            // One particle's worth of height comes off the 32 m of summed heights.
            Assert.Equal(32f - d.Terrain.ParticleVolume / 0.25f, sum, 4);

            d.NumberOfParticlesToGenerate = 3;
            // Three particles at sample 3,3 sit at x = z = 3 × 0.5 = 1.5, stacked upward in
            // creation order.
            Act(d, DebugUtils.ActionType.CREATE_PARTICLES, 3, 3);
            Assert.Equal(5, manager.Emitter.ActiveParticles);
            // Skips the two particles from the cut and the random particle.
            var column = manager.Emitter.Particles.Skip(2).Select(p => p.Position).ToList();
            Assert.All(column, p => Assert.True(Mathf.Abs(p.x - 1.5f) < 1e-5f && Mathf.Abs(p.z - 1.5f) < 1e-5f));
            Assert.True(column[0].y < column[1].y && column[1].y < column[2].y);
        }

        [Fact]
        public void FakeParticleRestsOnTheGroundOfTheSample()
        {
            var d = Scene();
            d.GetComponent<DeformableTerrain>().ParticleDiameter = 1.2f;
            EngineLoop.Step();
            Act(d, DebugUtils.ActionType.MOVE_FAKE_PARTICLE_TO_LOWEST_POSITION_ON_SAMPLE, 2, 1);
            // Diameter 1.2 gives radius 0.6, so on the flat 2 m sample 2,1 at x 1, z 0.5 the
            // sphere centre rests at 2.6.
            Assert.True(Vector3.Distance(new Vector3(1f, 2.6f, 0.5f), GameObject.Find("Sphere").transform.position) < 1e-5f);
            d.Height = 3f;
            Act(d, DebugUtils.ActionType.SET_HEIGHT, 3, 1);
            Act(d, DebugUtils.ActionType.MOVE_FAKE_PARTICLE_TO_LOWEST_POSITION_ON_SAMPLE, 2, 1);
            // With sample 3,1 raised to 3 m, 0.5 m away along x, the sphere rests on that point: y
            // = 3 + √(0.6² − 0.5²) = 3 + √0.11.
            Assert.Equal(3f + Mathf.Sqrt(0.36f - 0.25f), GameObject.Find("Sphere").transform.position.y, 4);
        }
        [Fact]
        public void SetHeightWaitsForErodeWhileCutAllDigsEverySample()
        {
            var d = Scene();
            d.PrintVolumeInformation = true;
            d.PrintUpdateTime = 0.05f;
            EngineLoop.Step();
            var t = d.Terrain;
            d.Height = 4f;
            Act(d, DebugUtils.ActionType.SET_HEIGHT, 1, 1);
            EngineLoop.Run(0.2f);
            // SET_HEIGHT alone leaves the 4 m column standing; only ERODE brings it down.
            Assert.Equal(4f, t.GetHeight(1, 1));
            Act(d, DebugUtils.ActionType.ERODE, 1, 1);
            Assert.True(t.GetHeight(1, 1) < 4f && t.GetHeight(1, 0) > 2f);
            Act(d, DebugUtils.ActionType.CUT_ALL, 0, 0);
            EngineLoop.Run(0.1f);
            // CUT_ALL takes one particle from each of the 16 samples.
            Assert.Equal(16, manager.Emitter.ActiveParticles);
            // With prints every 0.05 s the total reads 34 m of summed height × 0.25 m² = 8.5 m³.
            Assert.Equal(34f * 0.25f, LastVolumeLog()[2], 3);
            d.drawDiscreteMesh = d.DrawCurrentSample = d.drawBoundingBox = d.drawMaximumBoundingBox = true;
            // Repaints every discrete draw mode with all gizmo flags on; the only check is that no
            // exception is logged.
            foreach (DebugUtils.DiscreteDrawMode m in Enum.GetValues(typeof(DebugUtils.DiscreteDrawMode))) { d.discreteDrawMode = m; Gizmos.RepaintSceneView(); }
            Assert.DoesNotContain(logs, l => l.Contains("Exception"));
        }
    }
}
