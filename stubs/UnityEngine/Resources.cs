// Stand-in for the Unity engine (UnityEngine): Resources, finding loaded objects of a type (the array is of that type).
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = EngineLoop.FindAll(type, true).ToArray();
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }
    }
}
