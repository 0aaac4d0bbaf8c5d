// Stand-in for the Unity engine (UnityEngine): automatic-layout GUI; controls are recorded, return their current value (no user) and stack rects.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        const float LineHeight = 20f;
        static readonly Stack<Rect> areas = new Stack<Rect>();
        static float y;
        internal static Rect last;

        static void Line(string text, float height = LineHeight)
        {
            GUI.Record(text);
            var area = areas.Count > 0 ? areas.Peek() : new Rect(0, 0, 1920, 1080);
            last = new Rect(0, y, area.width, height);
            y += height;
        }

        public static void BeginArea(Rect screenRect, string text, GUIStyle style) { areas.Push(screenRect); y = 0; GUI.Record("[" + text + "]"); }
        public static void BeginArea(Rect screenRect) => BeginArea(screenRect, "", null);
        public static void EndArea() { if (areas.Count > 0) areas.Pop(); }
        public static void Space(float pixels) => y += pixels;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] options) => Line(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Line(text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { Line(text + ": " + value); return value; }
        public static string TextField(string text, params GUILayoutOption[] options) { Line(text ?? ""); return text; }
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
