using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TellaDor.Configuration;
using UnityEngine;
using Zenject;

namespace Program.Tests
{
    // Plays the scene file's part as the start does: the project context with the program's global installer, then
    // the scene context with its scene installer (the given one, holding the scene's entities, or a new one) plus the given ones.
    static class BackboneScene
    {
        static SceneContext current;

        public static SceneContext Start(string configurationFile, params MonoInstaller[] sceneInstallers) =>
            Start(configurationFile, new MonoInstaller[0], sceneInstallers);

        public static SceneContext Start(string configurationFile, MonoInstaller[] projectInstallers, params MonoInstaller[] sceneInstallers)
        {
            current?.Dispose();
            var global = new GameObject("ProjectInstallers").AddComponent<GlobalServicesInstaller>();
            global.configurationFile = configurationFile;
            ProjectContext.Create(new IInstaller[] { global }.Concat(projectInstallers).ToArray());
            var scene = sceneInstallers.OfType<SceneServicesInstaller>().FirstOrDefault() ?? new GameObject("SceneInstallers").AddComponent<SceneServicesInstaller>();
            return current = SceneContext.Create(new IInstaller[] { scene }.Concat(sceneInstallers.Where(i => i != scene)).ToArray()).Run();
        }

        public static void Reset()
        {
            current?.Dispose();
            current = null;
            ProjectContext.Reset();
            EngineLoop.Reset();
        }

        // A copy of the shipped configuration with some keys changed ("key", "value", ...); a null value removes the key.
        public static string ConfigWith(params string[] keyValues)
        {
            var doc = XDocument.Load(ConfigurationService.DefaultFile);
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                var e = doc.Root.Elements("Value").FirstOrDefault(v => (string)v.Attribute("key") == keyValues[i]);
                if (e == null) doc.Root.Add(e = new XElement("Value", new XAttribute("key", keyValues[i])));
                if (keyValues[i + 1] == null) e.Remove(); else e.Value = keyValues[i + 1];
            }
            var file = Path.Combine(Path.GetTempPath(), "backbone-config-" + Guid.NewGuid().ToString("N") + ".xml");
            doc.Save(file);
            return file;
        }
    }
}
