// Stand-in for the Unity engine (UnityEngine): GUI skin and styles, and windows whose content is drawn at once.
namespace UnityEngine
{
    public class GUIStyle { public string name; public GUIStyle(string name = "") { this.name = name; } }
    public class GUISkin { public GUIStyle box = new GUIStyle("box"); }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static GUISkin skin { get; set; } = new GUISkin();

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            GUILayout.Label(text);
            func(id);
            return clientRect;
        }
    }
}
