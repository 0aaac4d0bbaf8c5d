/*
 * Drives the maps of deformable surfaces through whole scene lifetimes. Each test builds surfaces
 * backed by small single-channel float render textures, starts a station scene, writes heights
 * into the maps by blitting, then ends or adds scenes and reads the maps back. The
 * streaming-assets path points at a fresh temporary folder, so saved files land there. Dispose
 * deletes that folder and resets the backbone scene, the network server and the simulator mode.
 * Station waits through Loaded until the orchestrator reports the load complete before a test goes
 * on.
 */
using System;
using System.IO;
using System.Linq;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.SimulatorModes;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Zenject;

namespace Program.Tests
{
    // The deformable-terrain service of the program's scene keeps its surfaces' maps (TextureManager): saved at the scene's
    // end, loaded at the next start, streamed from the simulation station to an instructor station that starts.
    public class TextureManagerTests : IDisposable
    {
        /// <summary>
        /// A new folder name for each test instance, so maps saved by one test are never read by
        /// another.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "texman-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can put the global streaming-assets path back.
        /// </summary>
        readonly string streamingAssets = Application.streamingAssetsPath;

        public TextureManagerTests()
        {
            BackboneScene.Reset();
            Application.streamingAssetsPath = folder;
        }

        public void Dispose()
        {
            BackboneScene.Reset();
            NetworkServer.Reset();
            SimMode.Current = SimulatorMode.Simulation;
            Application.streamingAssetsPath = streamingAssets;
            // Deleted recursively, since the maps are written into a DeformableSurfaces subfolder.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        // The simulation station's scene (the program's, with its vehicle), or a second station's scene in the same project.
        static SceneContext Station(bool second = false) => Loaded(second
            ? SceneContext.Create(Make<SceneServicesInstaller>(), Make<VehicleInstaller>(), Make<InfractionsInstaller>()).Run()
            : BackboneScene.Start(null, new MonoInstaller[] { Make<VehicleGlobalInstaller>() }, Make<VehicleInstaller>(), Make<InfractionsInstaller>()));

        /// <summary>
        /// Steps at most ten frames of 0.02 s and fails if loading has not finished by then.
        /// </summary>
        static SceneContext Loaded(SceneContext scene)
        {
            var orchestrator = scene.Resolve<IOrchestrator>();
            for (int i = 0; i < 10 && !orchestrator.IsLoadComplete; i++) EngineLoop.Step(0.02f);
            Assert.True(orchestrator.IsLoadComplete);
            return scene;
        }

        /// <summary>
        /// Each surface gets new empty data and a float render texture of the given size, 4 by 2 by
        /// default, which eight heights fill.
        /// </summary>
        static DeformableSurface Surface(string name, int width = 4, int height = 2)
        {
            var s = new GameObject(name).AddComponent<DeformableSurface>();
            s.Data = ScriptableObject.CreateInstance<DeformableSurfaceData>();
            s.DeformRt = new RenderTexture(width, height, 0, RenderTextureFormat.RFloat);
            return s;
        }

        // The vehicles deform the surface: its shader writes these heights into the map.
        static void Deform(DeformableSurface s, float[] heights)
        {
            // Heights go through the red channel of a temporary texture in pixel order, so the
            // array must hold exactly width times height values.
            var t = new Texture2D(s.DeformRt.width, s.DeformRt.height, TextureFormat.RFloat, false);
            t.SetPixels(heights.Select(h => new Color(h, 0, 0)).ToArray());
            t.Apply();
            Graphics.Blit(t, s.DeformRt);
        }

        /// <summary>
        /// Reads the map back by making the render texture active, copying its pixels into a CPU
        /// texture, then clearing the active target again.
        /// </summary>
        static float[] Map(RenderTexture rt)
        {
            var t = new Texture2D(rt.width, rt.height, TextureFormat.RFloat, false);
            RenderTexture.active = rt;
            t.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            RenderTexture.active = null;
            return t.GetPixels().Select(c => c.r).ToArray();
        }

        [Fact]
        public void SavesTheMapsAtTheSceneEndAsEightBitRedChannelAndLoadsThemAtTheNextStart()
        {
            var surface = Surface("warehouse_ds_1(Clone)");
            var scene = Station();
            Deform(surface, new[] { 0f, 0.5f, 1f, 0.25f, 0.1f, 0.9f, 0f, 1f });
            EngineLoop.Run(1f);
            var log = new System.Collections.Generic.List<string>();
            Application.LogCallback onLog = (m, st, t) => log.Add(m);
            Application.logMessageReceived += onLog;
            // All loaded textures are counted before the scene ends, so the test can check that
            // storing and loading leave no extra texture behind.
            int textures = Resources.FindObjectsOfTypeAll(typeof(Texture2D)).Length;
            scene.Dispose();
            EngineLoop.Step();
            // The store takes no time of the frame loop, and its textures are let go.
            Assert.Contains(log, m => m.StartsWith("Stored time") && m.EndsWith("(Clone)0"));
            Assert.Equal(textures, Resources.FindObjectsOfTypeAll(typeof(Texture2D)).Length);
            // Each height comes back on the eight-bit grid: 0.5 is 127.5/255 and reads as 128/255,
            // 0.25 as 64/255, 0.1 as 26/255 and 0.9 as 230/255, while 0 and 1 stay exact.
            var expected = new[] { 0f, 128 / 255f, 1f, 64 / 255f, 26 / 255f, 230 / 255f, 0f, 1f };
            // The file is named after the surface and holds an int count followed by that many
            // floats.
            using (var r = new BinaryReader(File.OpenRead(Path.Combine(folder, "DeformableSurfaces", "warehouse_ds_1(Clone)"))))
                Assert.Equal(expected, Enumerable.Range(0, r.ReadInt32()).Select(_ => r.ReadSingle()).ToArray());

            // The old surface is destroyed and a new one with the same name is made, so the
            // restored map can only come from the file.
            UnityEngine.Object.DestroyImmediate(surface.gameObject);
            surface = Surface("warehouse_ds_1(Clone)");
            Station();
            EngineLoop.Step();
            Application.logMessageReceived -= onLog;
            Assert.Contains(log, m => m.StartsWith("Loaded") && m.EndsWith("(Clone) time 0"));
            Assert.Equal(textures, Resources.FindObjectsOfTypeAll(typeof(Texture2D)).Length);
            Assert.Equal(expected, Map(surface.DeformRt));
        }

        [Fact]
        public void AnInstructorStationThatStartsGetsTheSimulationStationsMapsInChunks()
        {
            // The server listens on 7777 before either station starts.
            NetworkServer.Listen(7777);
            var simSurface = Surface("warehouse_ds_3", 200, 100);
            Station();
            // The heights fill the 200 by 100 map with 20000 values that step by 1/255 and wrap
            // every 256 pixels, so a chunk placed at a wrong offset shows up as a mismatch.
            var heights = Enumerable.Range(0, 20000).Select(i => (i % 256) / 255f).ToArray();
            Deform(simSurface, heights);

            // The second station runs as instructor, and its surface name carries the (Clone)
            // suffix that the simulation surface lacks.
            SimMode.Current = SimulatorMode.Instructor;
            var piSurface = Surface("warehouse_ds_3(Clone)", 200, 100);
            Station(second: true);
            // Just after the start the instructor's map is still all zero, because the maps arrive
            // over later frames.
            Assert.All(Map(piSurface.DeformRt), h => Assert.Equal(0f, h));
            // In this test, 0.6 s of frames is enough for every chunk to arrive.
            EngineLoop.Run(0.6f);
            Assert.Equal(heights, Map(piSurface.DeformRt));
        }
    }
}
