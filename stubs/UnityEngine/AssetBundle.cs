// Stand-in for the Unity engine (UnityEngine): AssetBundle, bundle files built by a test (Build) and loaded from disk by path.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, Dictionary<string, Object>> built = new Dictionary<string, Dictionary<string, Object>>();
        static readonly HashSet<string> loaded = new HashSet<string>();
        static AssetBundle() { EngineLoop.ResetHook += () => { built.Clear(); loaded.Clear(); }; }
        string path;
        Dictionary<string, Object> content;

        // Writes a bundle file at path holding the assets (names as in the bundle, e.g. "Cube.prefab").
        public static void Build(string path, IDictionary<string, Object> assets)
        {
            path = Path.GetFullPath(path);
            File.WriteAllLines(path, assets.Keys);
            built[path] = new Dictionary<string, Object>(assets);
        }

        public static AssetBundle LoadFromFile(string path)
        {
            string full = string.IsNullOrEmpty(path) ? "" : Path.GetFullPath(path);
            if (!File.Exists(full) || !built.TryGetValue(full, out var assets)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            if (!loaded.Add(full)) { Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded."); return null; }
            return new AssetBundle { path = full, content = assets };
        }

        public Object LoadAsset(string name) => content != null && content.TryGetValue(name, out var a) ? a : null;
        public void Unload(bool unloadAllLoadedObjects) { loaded.Remove(path); content = null; }
    }
}
