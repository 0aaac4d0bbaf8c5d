// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI layout that records what each frame draws and lets a test press buttons and type into fields.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUILayoutOption { }

    public static class GUILayout
    {
        static readonly List<string> drawn = new List<string>();
        static readonly HashSet<string> pressed = new HashSet<string>();
        static readonly Dictionary<int, string> typed = new Dictionary<int, string>();
        static int frame = -1, field;

        // What the current frame drew so far: labels as their text, buttons as "[text]", text fields as "<text>".
        public static IReadOnlyList<string> Drawn { get { Sync(); return drawn; } }
        // The next Button drawn with this text reports a click.
        public static void Press(string button) => pressed.Add(button);
        // The index-th text field drawn in a frame takes this text as if typed (once).
        public static void Type(int index, string text) => typed[index] = text;

        static void Sync()
        {
            if (frame == Time.frameCount) return;
            frame = Time.frameCount; drawn.Clear(); field = 0;
        }
        static void Draw(string s) { Sync(); drawn.Add(s); }

        public static void Label(string text, params GUILayoutOption[] options) => Draw(text ?? "");
        public static bool Button(string text, params GUILayoutOption[] options) { Draw("[" + text + "]"); return pressed.Remove(text); }
        public static string TextField(string text, params GUILayoutOption[] options) => TextField(text, -1, options);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            Sync();
            if (typed.Remove(field++, out var t)) text = maxLength >= 0 && t.Length > maxLength ? t.Substring(0, maxLength) : t;
            Draw("<" + text + ">");
            return text;
        }
        public static void Space(float pixels) { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }
}
