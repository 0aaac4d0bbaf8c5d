// Stand-in for the Unity engine (UnityEngine): legacy Input; keys are pressed and released with Input.SetKey and the mouse position
// is set directly (no device), its change being the mouse movement; no mouse button is ever released.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        // key -> (held, frame of the last change)
        static readonly Dictionary<KeyCode, (bool down, int frame)> keys = new Dictionary<KeyCode, (bool, int)>();
        static Vector3 s_Mouse, s_Moved;
        static int s_MovedFrame = -1;

        static Input() { EngineLoop.ResetHook += () => { keys.Clear(); s_Mouse = s_Moved = Vector3.zero; s_MovedFrame = -1; }; }

        // A move is seen by the next frame's scripts as the mouse movement of that frame, as key changes are.
        public static Vector3 mousePosition
        {
            get => s_Mouse;
            set
            {
                if (s_MovedFrame != Time.frameCount + 1) s_Moved = Vector3.zero;
                s_Moved += value - s_Mouse;
                s_MovedFrame = Time.frameCount + 1;
                s_Mouse = value;
            }
        }

        // The engine's mouse axes, "Mouse X" and "Mouse Y": the frame's movement in pixels times the default sensitivity, 0.1.
        public static float GetAxis(string axisName)
        {
            var moved = s_MovedFrame == Time.frameCount ? s_Moved * 0.1f : Vector3.zero;
            return axisName == "Mouse X" ? moved.x : axisName == "Mouse Y" ? moved.y : 0f;
        }
        public static bool GetMouseButtonUp(int button) => false;

        // The change is seen by the next frame's scripts: GetKeyDown/GetKeyUp are true during that frame only.
        public static void SetKey(KeyCode key, bool down)
        {
            if (GetKey(key) != down) keys[key] = (down, Time.frameCount + 1);
        }

        public static bool GetKey(KeyCode key) => keys.TryGetValue(key, out var k) && k.down && k.frame <= Time.frameCount;
        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var k) && k.down && k.frame == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => keys.TryGetValue(key, out var k) && !k.down && k.frame == Time.frameCount;
    }
}
