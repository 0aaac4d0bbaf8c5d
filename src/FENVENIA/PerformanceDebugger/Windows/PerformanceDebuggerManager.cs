using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Zenject;

namespace FENVENIA.PerformanceDebugger.Windows
{
    // The performance debugger overlay: hidden (disabled) until shown; the PerformanceDebugger input action shows or hides it,
    // as the input debug panel is toggled. While shown, a toolbar opens and closes its windows, each injected by the scene's
    // container. Hiding closes them.
    public class PerformanceDebuggerManager : MonoBehaviour
    {
        static readonly (string name, Type type)[] windows =
        {
            ("VR", typeof(VRWindow)), ("VR Calibration", typeof(VRCalibrationWindow)), ("Bundles", typeof(BundleWindow)),
            ("Cameras", typeof(CamerasPositionWindow)), ("Vegetation", typeof(VegetationWindow)),
            ("Vehicle Dynamics", typeof(VehicleDynamicsWindow)), ("Babel", typeof(BabelWindow)), ("Babel Dashboards", typeof(BabelDashboardsDebugWindow)),
        };

        [Inject] DiContainer container;
        [Inject(Id = "InputPlayerName")] string inputPlayerName;
        readonly Dictionary<Type, BaseWindow> open = new Dictionary<Type, BaseWindow>();
        int nextIndex = 1;
        Player player;

        // The action is heard while the overlay is hidden too, so it is subscribed here rather than on enable.
        void Awake()
        {
            enabled = false;
            player = ReInput.players.GetPlayer(inputPlayerName);
            player.AddInputEventDelegate(Toggle, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "PerformanceDebugger");
        }

        void OnDestroy() => player.RemoveInputEventDelegate(Toggle);

        void Toggle(InputActionEventData data)
        {
            if (enabled) Hide(); else Show();
        }

        public void Show() => enabled = true;
        public void Hide() => enabled = false;

        public T Open<T>() where T : BaseWindow => (T)Open(typeof(T));

        public BaseWindow Open(Type type)
        {
            if (open.TryGetValue(type, out var w) && w != null) return w;
            w = (BaseWindow)container.InstantiateComponent(type, gameObject);
            w.Place(nextIndex++, new Vector2(20f * open.Count, 40f));
            return open[type] = w;
        }

        public void Close(Type type)
        {
            if (open.TryGetValue(type, out var w) && w != null) w.Close();
            open.Remove(type);
        }

        void OnGUI()
        {
            GUILayout.BeginArea(new Rect(0, 0, Screen.width, 30));
            GUILayout.BeginHorizontal();
            foreach (var (name, type) in windows)
                if (GUILayout.Button(name))
                {
                    if (open.ContainsKey(type)) Close(type); else Open(type);
                }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        void OnDisable()
        {
            foreach (var type in new List<Type>(open.Keys)) Close(type);
        }
    }
}
