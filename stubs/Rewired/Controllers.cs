// Stand-in for Rewired (input library): actions, controllers (devices) whose element values are set directly, and controller maps.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum InputActionType { Axis, Button }
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public InputActionType type { get; internal set; }
        public int categoryId { get; internal set; }
    }

    // A device: element index -> value (buttons 0/1, axes -1..1). Joysticks are driven by setting their elements.
    public class Controller
    {
        readonly Dictionary<int, float> values = new Dictionary<int, float>();
        public int id { get; internal set; }
        public string name { get; internal set; }
        public ControllerType type { get; internal set; }
        public virtual float GetElementValue(int index) => values.TryGetValue(index, out var v) ? v : 0f;
        public void SetButton(int index, bool pressed) => values[index] = pressed ? 1f : 0f;
        public void SetAxis(int index, float value) => values[index] = Mathf.Clamp(value, -1f, 1f);
    }

    // The keyboard's elements are the engine's key codes.
    public class Keyboard : Controller
    {
        public override float GetElementValue(int index) => Input.GetKey((KeyCode)index) ? 1f : 0f;
    }

    // The mouse's axes (element 0 horizontal, 1 vertical) are the engine's mouse movement.
    public class Mouse : Controller
    {
        public override float GetElementValue(int index) => index < 2 ? Input.GetAxis(index == 0 ? "Mouse X" : "Mouse Y") : 0f;
    }

    public class Joystick : Controller { }

    // A controller whose elements the program writes itself, usually from ReInput.InputSourceUpdateEvent.
    public class CustomController : Controller
    {
        public void SetButtonValue(int index, bool value) => SetButton(index, value);
        public void SetAxisValue(int index, float value) => SetAxis(index, value);
    }

    public class ActionElementMap
    {
        public int actionId { get; internal set; }
        public int elementIndex { get; internal set; }
        public float scale { get; internal set; } = 1f;
    }

    // Binds a controller's elements to actions; maps are grouped by category and switched on or off together.
    public class ControllerMap
    {
        internal readonly List<ActionElementMap> elements = new List<ActionElementMap>();
        internal bool allActions;
        public string categoryName { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public string controllerName { get; internal set; }
        public bool enabled { get; set; } = true;

        internal bool Fits(Controller c) => c.type == controllerType && (controllerName == null || controllerName == c.name);

        internal float Value(Controller c, int actionId)
        {
            if (allActions) return c.GetElementValue(actionId);
            float best = 0f;
            foreach (var e in elements)
                if (e.actionId == actionId)
                {
                    float v = c.GetElementValue(e.elementIndex) * e.scale;
                    if (Mathf.Abs(v) > Mathf.Abs(best)) best = v;
                }
            return best;
        }
    }
}
