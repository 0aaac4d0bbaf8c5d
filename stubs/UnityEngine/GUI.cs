// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI state; nothing is rendered, drawn controls are recorded (GUI.Drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle
    {
        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { name = other?.name ?? ""; }
    }

    public class GUISkin
    {
        readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
        public GUIStyle box => GetStyle("box");
        public GUIStyle GetStyle(string styleName) => styles.TryGetValue(styleName, out var s) ? s : styles[styleName] = new GUIStyle { name = styleName };
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        static int frame = -1;
        static readonly List<string> drawn = new List<string>();
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        // What the current frame drew so far, in order: labels as their text, buttons and titled areas as "[text]",
        // text fields as "<text>", toggles as "text: value".
        public static IReadOnlyList<string> Drawn { get { Touch(); return drawn; } }

        public static void Label(Rect position, string text, GUIStyle style) => Record(text ?? "");
        internal static void Record(string text) { Touch(); drawn.Add(text); }
        internal static void Touch() { if (frame != Time.frameCount) { frame = Time.frameCount; drawn.Clear(); GUILayout.NewFrame(); } }

        // The window's content is drawn at once, after its title.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            GUILayout.Label(text);
            func(id);
            return clientRect;
        }
    }
}
