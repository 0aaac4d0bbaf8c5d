using System.Globalization;
using UnityEngine;

namespace FENVENIA.PerformanceDebugger.Windows
{
    // A performance-debugger window: DoStart when it opens, then its content drawn inside a GUI window every frame; DoEnd
    // when it closes.
    public abstract class BaseWindow : MonoBehaviour
    {
        protected Rect windowPosition;
        protected int windowIndex;
        Vector2 origin;
        bool started, closed;

        protected abstract Vector2 WindowSize();
        protected abstract void PrintWindow();
        protected virtual void DoStart() { }
        protected virtual void DoOnGUI() { }
        protected virtual void DoEnd() { }

        // The host gives the window its GUI id and top-left corner before its first frame.
        public void Place(int index, Vector2 position) { windowIndex = index; origin = position; }

        void Start()
        {
            windowPosition = new Rect(origin, WindowSize());
            started = true;
            DoStart();
        }

        void OnGUI()
        {
            if (!started || closed) return;
            windowPosition = GUI.Window(windowIndex, windowPosition, id => PrintWindow(), GetType().Name);
            DoOnGUI();
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            if (started) DoEnd();
            Destroy(this);
        }

        // A value as text to type in, with -/+ buttons moving it by step.
        protected float PrintFloat(string label, float value, float step)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label);
            float typed;
            if (float.TryParse(GUILayout.TextField(value.ToString(CultureInfo.InvariantCulture)), NumberStyles.Float, CultureInfo.InvariantCulture, out typed)) value = typed;
            if (GUILayout.Button("-", GUILayout.Width(25))) value -= step;
            if (GUILayout.Button("+", GUILayout.Width(25))) value += step;
            GUILayout.EndHorizontal();
            return value;
        }

        protected Vector3 PrintVector3(string label, Vector3 value, float step)
        {
            GUILayout.Label(label);
            return new Vector3(PrintFloat("X", value.x, step), PrintFloat("Y", value.y, step), PrintFloat("Z", value.z, step));
        }
    }
}
