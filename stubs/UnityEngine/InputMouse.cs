// Stand-in for the Unity engine (UnityEngine): the legacy Input's mouse position in pixels, set directly (no device).
namespace UnityEngine
{
    public static partial class Input
    {
        static Vector3 s_Mouse;
        static readonly bool s_MouseHooked = HookMouse();
        static bool HookMouse() { EngineLoop.ResetHook += () => s_Mouse = Vector3.zero; return true; }
        public static Vector3 mousePosition { get => s_Mouse; set => s_Mouse = value; }
    }
}
