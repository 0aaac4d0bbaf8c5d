// Stand-in for the Unity engine (UnityEngine): automatic-layout GUI; controls are recorded (GUI.Drawn), stack rects, and a
// test presses buttons and toggles (Press) and types into text fields and areas (Type).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        const float LineHeight = 20f;
        static readonly Stack<Rect> areas = new Stack<Rect>();
        static readonly HashSet<string> pressed = new HashSet<string>();
        static readonly Dictionary<int, string> typed = new Dictionary<int, string>();
        static float y;
        static int field;
        internal static Rect last;

        public static IReadOnlyList<string> Drawn => GUI.Drawn;
        // The next Button drawn with this text reports a click.
        public static void Press(string button) => pressed.Add(button);
        // The index-th text field drawn in a frame takes this text as if typed (once).
        public static void Type(int index, string text) => typed[index] = text;

        internal static void NewFrame() => field = 0;

        static void Line(string text, float height = LineHeight)
        {
            GUI.Record(text);
            var area = areas.Count > 0 ? areas.Peek() : new Rect(0, 0, 1920, 1080);
            last = new Rect(0, y, area.width, height);
            y += height;
        }

        public static void BeginArea(Rect screenRect, string text, GUIStyle style) { areas.Push(screenRect); y = 0; GUI.Record("[" + text + "]"); }
        public static void BeginArea(Rect screenRect) { areas.Push(screenRect); y = 0; }
        public static void EndArea() { if (areas.Count > 0) areas.Pop(); }
        public static void Space(float pixels) => y += pixels;
        /// <summary>
        /// Groups do nothing in this stub, so controls in a horizontal group still stack downward,
        /// unlike Unity, which places them side by side.
        /// </summary>
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// Nothing scrolls or clips here, and the position comes back unchanged; Unity returns the
        /// position the user scrolled to.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] options) => Line(text ?? "");
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Line(text ?? "");
        public static bool Button(string text, params GUILayoutOption[] options) { Line("[" + text + "]"); return pressed.Remove(text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { Line(text + ": " + value); return pressed.Remove(text) ? !value : value; }
        /// <summary>
        /// The option carries no width, and controls in this stub ignore their options; Unity uses
        /// it to fix a control's width.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static string TextField(string text, params GUILayoutOption[] options) => TextField(text, -1, options);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            GUI.Touch();
            if (typed.Remove(field++, out var t)) text = maxLength >= 0 && t.Length > maxLength ? t.Substring(0, maxLength) : t;
            Line("<" + text + ">");
            return text;
        }
        public static string TextArea(string text, params GUILayoutOption[] options) => TextField(text, -1, options);
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            Line("slider " + value.ToString("f2", System.Globalization.CultureInfo.InvariantCulture));
            return Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() => GUILayout.last;
    }
}
