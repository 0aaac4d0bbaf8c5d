using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TellaDor.Services;
using TellaDor.Services.Network.Messages;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests
{
    public class TextureManagerTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "texman-" + Guid.NewGuid().ToString("N"));
        readonly ICoroutineService coroutines;
        readonly string streamingAssets = Application.streamingAssetsPath;

        public TextureManagerTests()
        {
            BackboneScene.Reset();
            Application.streamingAssetsPath = folder;
            coroutines = BackboneScene.Start(null).Resolve<ICoroutineService>();
        }

        public void Dispose()
        {
            NetworkServer.Reset();
            BackboneScene.Reset();
            Application.streamingAssetsPath = streamingAssets;
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        static DeformableSurface Surface(string name, params float[] heights)
        {
            var s = new GameObject(name).AddComponent<DeformableSurface>();
            s.Data = ScriptableObject.CreateInstance<DeformableSurfaceData>();
            s.DeformRt = new RenderTexture(4, 2, 0, RenderTextureFormat.RFloat);
            var t = new Texture2D(4, 2, TextureFormat.RFloat, false);
            t.SetPixels(heights.Select(h => new Color(h, 0, 0)).ToArray());
            t.Apply();
            Graphics.Blit(t, s.DeformRt);
            return s;
        }

        static float[] Map(RenderTexture rt)
        {
            var t = new Texture2D(rt.width, rt.height, TextureFormat.RFloat, false);
            RenderTexture.active = rt;
            t.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            RenderTexture.active = null;
            return t.GetPixels().Select(c => c.r).ToArray();
        }

        static float[] File8(string path)
        {
            using (var r = new BinaryReader(File.OpenRead(path)))
                return Enumerable.Range(0, r.ReadInt32()).Select(_ => r.ReadSingle()).ToArray();
        }

        [Fact]
        public void SavesAndLoadsTheDeformationMapAsEightBitRedChannel()
        {
            var manager = new TextureManager(coroutines, "City");
            var surface = Surface("city_ds_1(Clone)", 0f, 0.5f, 1f, 0.25f, 0.1f, 0.9f, 0f, 1f);
            manager.SaveTexture(surface);
            var stored = File8(Path.Combine(folder, "DeformableSurfaces", "city_ds_1(Clone)"));
            Assert.Equal(new[] { 0f, 128 / 255f, 1f, 64 / 255f, 26 / 255f, 230 / 255f, 0f, 1f }, stored);
            Assert.Equal(new[] { "city_ds_1(Clone)" }, manager.LoadedTexturesFiles);

            surface.DeformRt.Release();
            manager.LoadTexture(surface);
            Assert.Equal(stored, Map(surface.DeformRt));
            manager.RemoveFiles();
            Assert.False(File.Exists(Path.Combine(folder, "DeformableSurfaces", "city_ds_1(Clone)")));
        }

        [Fact]
        public void StreamsTheSavedMapsToANewlyConnectedStationInChunks()
        {
            var sim = new TextureManager(coroutines, "City") { writtingBufferSizeNet = 3 };
            sim.SaveTexture(Surface("terrain_ds_7", 0.2f, 0.4f, 0.6f, 0.8f, 1f, 0f, 0.2f, 0.4f));
            var pi = new TextureManager(coroutines, "City");
            var arrived = new List<string>();
            var chunks = new List<int>();
            pi.OnFilesInPI += arrived.Add;

            NetworkServer.Listen(7777);
            NetworkServer.RegisterHandler(MsgType.Connect, m => sim.SendNetTextures(new NetworkMessageService(), m));
            var client = new NetworkClient();
            client.RegisterHandler((short)NetMessageType.DEFORMABLEMESH_INITIALSTATUS, m =>
            {
                var msg = m.ReadMessage<DefSurfInitialStatusMessage>();
                chunks.Add(msg.texture.Length);
                pi.ReadNetTexture(msg);
            });
            client.Connect("127.0.0.1", 7777);
            EngineLoop.Run(0.3f);
            Assert.Equal(new[] { 3 }, chunks);
            Assert.Empty(arrived);
            EngineLoop.Run(1.5f);
            Assert.Equal(new[] { 3, 3, 2 }, chunks);
            Assert.Equal(new[] { "city_ds_7(Clone)" }, arrived);
            Assert.Equal(File8(Path.Combine(folder, "DeformableSurfaces", "terrain_ds_7")), File8(Path.Combine(folder, "DeformableSurfaces", "city_ds_7(Clone)")));
            pi.Release();
            Assert.False(Directory.Exists(Path.Combine(folder, "DeformableSurfaces")));
        }
    }
}
