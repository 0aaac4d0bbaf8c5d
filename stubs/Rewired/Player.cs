// Stand-in for Rewired (input library): a player's action values, sampled once per frame from its controllers' enabled maps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum UpdateLoopType { Update, FixedUpdate, OnGUI }
    public enum InputActionEventType { Update, ButtonJustPressed, ButtonJustReleased, AxisActiveOrJustInactive }

    public struct InputActionEventData
    {
        public Player player;
        public int actionId;
        public string actionName => ReInput.mapping.GetAction(actionId)?.name;
        public bool GetButton() => player.GetButton(actionId);
        public float GetAxis() => player.GetAxis(actionId);
    }

    public class Player
    {
        class State { public float value, prev; public double pressStart, held, prevHeld, lastHeld; }
        class Listener { public Action<InputActionEventData> callback; public InputActionEventType type; public int actionId; }

        readonly Dictionary<int, State> states = new Dictionary<int, State>();
        readonly List<Listener> listeners = new List<Listener>();
        public int id { get; internal set; }
        public string name { get; internal set; }
        public ControllerHelper controllers { get; }

        internal Player() { controllers = new ControllerHelper(); }

        public class ControllerHelper
        {
            internal readonly List<Controller> assigned = new List<Controller>();
            public MapHelper maps { get; } = new MapHelper();
            internal void Add(Controller controller) { if (!assigned.Contains(controller)) assigned.Add(controller); }
        }

        public class MapHelper
        {
            internal readonly List<ControllerMap> list = new List<ControllerMap>();
            public void SetMapsEnabled(bool state, string categoryName) { foreach (var m in list) if (m.categoryName == categoryName) m.enabled = state; }
            public void SetMapsEnabled(bool state, ControllerType controllerType) { foreach (var m in list) if (m.controllerType == controllerType) m.enabled = state; }
        }

        State Get(int actionId)
        {
            ReInput.Update();
            return states.TryGetValue(actionId, out var s) ? s : new State();
        }

        // The value of an action: the largest in magnitude over the enabled maps of the assigned controllers.
        internal void Sample(double now, double dt)
        {
            foreach (var a in ReInput.mapping.Actions)
            {
                if (!states.TryGetValue(a.id, out var s)) states[a.id] = s = new State();
                float v = 0f;
                foreach (var c in controllers.assigned)
                    foreach (var m in controllers.maps.list)
                        if (m.enabled && m.Fits(c))
                        {
                            float x = m.Value(c, a.id);
                            if (Mathf.Abs(x) > Mathf.Abs(v)) v = x;
                        }
                bool was = Pressed(s.value);
                s.prev = s.value;
                s.value = v;
                s.prevHeld = s.held;
                if (Pressed(v)) { if (!was) s.pressStart = now; s.held = now - s.pressStart + dt; }
                else { if (was) s.lastHeld = s.held; s.held = 0; }
            }
        }

        internal void Dispatch()
        {
            foreach (var l in listeners.ToList())
            {
                if (!states.TryGetValue(l.actionId, out var s)) continue;
                bool fire = l.type == InputActionEventType.Update
                    || (l.type == InputActionEventType.ButtonJustPressed && Pressed(s.value) && !Pressed(s.prev))
                    || (l.type == InputActionEventType.ButtonJustReleased && !Pressed(s.value) && Pressed(s.prev))
                    || (l.type == InputActionEventType.AxisActiveOrJustInactive && (s.value != 0f || s.prev != 0f));
                if (fire) l.callback(new InputActionEventData { player = this, actionId = l.actionId });
            }
        }

        static bool Pressed(float v) => Mathf.Abs(v) >= 0.5f;

        public float GetAxis(int actionId) => Get(actionId).value;
        public bool GetButton(int actionId) => Pressed(Get(actionId).value);
        public bool GetButtonDown(int actionId) { var s = Get(actionId); return Pressed(s.value) && !Pressed(s.prev); }
        public bool GetButtonUp(int actionId) { var s = Get(actionId); return !Pressed(s.value) && Pressed(s.prev); }
        public bool GetAnyButton() { ReInput.Update(); return states.Values.Any(s => Pressed(s.value)); }
        // Seconds the button has been held, counting the current frame.
        public double GetButtonTimePressed(int actionId) => Get(actionId).held;
        public bool GetButtonTimedPress(int actionId, float time) { var s = Get(actionId); return Pressed(s.value) && s.held >= time; }
        public bool GetButtonTimedPressDown(int actionId, float time) { var s = Get(actionId); return s.held >= time && s.prevHeld < time; }
        // Released this frame after being held at least time and at most expireIn seconds.
        public bool GetButtonTimedPressUp(int actionId, float time, float expireIn) =>
            GetButtonUp(actionId) && Get(actionId).lastHeld >= time && Get(actionId).lastHeld <= expireIn;

        /// <summary>
        /// The updateLoop argument is ignored, so every listener fires from ReInput.Update, while
        /// Rewired fires each one in the loop it names.
        /// </summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId) =>
            listeners.Add(new Listener { callback = callback, type = eventType, actionId = actionId });
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName) =>
            AddInputEventDelegate(callback, updateLoop, eventType, ReInput.mapping.GetActionId(actionName));
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback) => listeners.RemoveAll(l => l.callback == callback);
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId) =>
            listeners.RemoveAll(l => l.callback == callback && l.type == eventType && l.actionId == actionId);
    }
}
