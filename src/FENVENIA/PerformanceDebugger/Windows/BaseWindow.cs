using UnityEngine;

namespace FENVENIA.PerformanceDebugger.Windows
{
    // A performance-debugger window: DoStart when it opens, then its content drawn inside a GUI window every frame.
    public abstract class BaseWindow : MonoBehaviour
    {
        protected Rect windowPosition;

        protected abstract Vector2 WindowSize();
        protected abstract void PrintWindow();
        protected virtual void DoStart() { }

        void Start()
        {
            windowPosition = new Rect(Vector2.zero, WindowSize());
            DoStart();
        }

        void OnGUI() => windowPosition = GUI.Window(0, windowPosition, id => PrintWindow(), GetType().Name);
    }
}
