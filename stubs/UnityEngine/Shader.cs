// Stand-in for the Unity engine (UnityEngine): Shader global properties, kept by name until EngineLoop.Reset.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Vector4> globals = new Dictionary<string, Vector4>();
        static Shader() { EngineLoop.ResetHook += () => globals.Clear(); }

        public static void SetGlobalFloat(string name, float value) => globals[name] = new Vector4(value, 0, 0, 0);
        public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
        public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out var v) ? v.x : 0f;
        public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(name, out var v) ? v : default(Vector4);
    }
}
