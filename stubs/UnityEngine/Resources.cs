// Stand-in for the Unity engine (UnityEngine): Resources, the assets of the project's Resources folders, registered by path;
// and the loaded objects of a type (the array is of that type).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static Resources() { EngineLoop.ResetHook += assets.Clear; }
        // Puts an asset in a Resources folder (path without extension).
        public static void Add(string path, Object asset) => assets[path] = asset;
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var a) ? a as T : null;

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = EngineLoop.FindAll(type, true).Concat(Texture.s_Loaded.Where(t => !t.m_Destroyed && type.IsInstanceOfType(t))).ToArray();
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }
    }
}
