// Stand-in for the Unity engine (UnityEngine): mouse buttons, pressed and released by the caller (no device); "up" lasts one frame.
namespace UnityEngine
{
    public static partial class Input
    {
        static readonly int[] s_ButtonUpFrame = { -1, -1, -1 };
        public static void ReleaseMouseButton(int button) => s_ButtonUpFrame[button] = Time.frameCount;
        public static bool GetMouseButtonUp(int button) => s_ButtonUpFrame[button] == Time.frameCount;
    }
}
