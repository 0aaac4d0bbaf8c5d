/*
 * Input for the program through the Rewired library. RewiredInputService binds to the player whose
 * name is injected and reports ready only when that player exists. It wraps callbacks in relays
 * registered with the player, and keeps each relay so it can be removed later. MappedInputService
 * hands itself to each injected mapper at initialization and runs them every tick. The
 * CustomControllerSource classes write values into named Rewired custom controllers once per input
 * update. A value set during a frame holds for one update and is cleared to zero when not set
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using Zenject;

namespace TellaDor.Services
{
    // The input service over the Rewired player named by the configuration; ready once Rewired has loaded its data.
    public class RewiredInputService : IInputService
    {
        [Inject(Id = "InputPlayerName")] string playerName;
        Player player;
        /// <summary>
        /// Maps each callback, action and event type to the relay handed to Rewired, because
        /// removing the delegate needs that same relay instance.
        /// </summary>
        readonly Dictionary<(Action<InputEventData>, int, InputActionEventType), Action<InputActionEventData>> subscriptions =
            new Dictionary<(Action<InputEventData>, int, InputActionEventType), Action<InputActionEventData>>();

        public string ServiceName => "InputService";
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        public void GlobalInitialization()
        {
            // When Rewired is not ready, or the name matches no player, the service reports a
            // critical failure and never becomes ready.
            player = ReInput.isReady ? ReInput.players.GetPlayer(playerName) : null;
            if (player == null)
            {
                OnServiceFailed?.Invoke(this, FatalErrors.InstallationError, ErrorSeverity.Critical, $"input player '{playerName}' not found");
                return;
            }
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        /// <summary>
        /// Each query answers false or 0 while there is no player, so callers need no readiness
        /// check.
        /// </summary>
        public bool GetButton(int id) => player != null && player.GetButton(id);
        public bool GetButtonUp(int id) => player != null && player.GetButtonUp(id);
        public bool GetButtonDown(int id) => player != null && player.GetButtonDown(id);
        public double GetButtonTimePressed(int id) => player?.GetButtonTimePressed(id) ?? 0;
        public bool GetAnyButton() => player != null && player.GetAnyButton();
        public float GetAxis(int id) => player?.GetAxis(id) ?? 0f;
        public int[] GetActionAxis() => ActionIds(InputActionType.Axis);
        public int[] GetActionButtons() => ActionIds(InputActionType.Button);
        /// <summary>
        /// Reads the action list from the global mapping, not from the player, so it works before
        /// initialization.
        /// </summary>
        static int[] ActionIds(InputActionType type) => ReInput.mapping.Actions.Where(a => a.type == type).Select(a => a.id).ToArray();
        public int GetActionId(string actionName) => ReInput.mapping.GetActionId(actionName);
        public bool GetButtonTimedPressUp(int id, float time, float maxTime) => player != null && player.GetButtonTimedPressUp(id, time, maxTime);
        public bool GetButtonTimedPressDown(int id, float pressedTime) => player != null && player.GetButtonTimedPressDown(id, pressedTime);
        public bool GetButtonTimedPress(int id, float pressedTime) => player != null && player.GetButtonTimedPress(id, pressedTime);

        public void SubscribeAxis(Action<InputEventData> callback, int actionId) => Subscribe(callback, actionId, InputActionEventType.AxisActiveOrJustInactive);
        public void SubscribeButtonPressed(Action<InputEventData> callback, int actionId) => Subscribe(callback, actionId, InputActionEventType.ButtonJustPressed);
        public void SubscribeButtonReleased(Action<InputEventData> callback, int actionId) => Subscribe(callback, actionId, InputActionEventType.ButtonJustReleased);
        public void UnsubscribeAxis(Action<InputEventData> callback, int actionId) => Unsubscribe(callback, actionId, InputActionEventType.AxisActiveOrJustInactive);
        public void UnsubscribeButtonPressed(Action<InputEventData> callback, int actionId) => Unsubscribe(callback, actionId, InputActionEventType.ButtonJustPressed);
        public void UnsubscribeButtonReleased(Action<InputEventData> callback, int actionId) => Unsubscribe(callback, actionId, InputActionEventType.ButtonJustReleased);

        void Subscribe(Action<InputEventData> callback, int actionId, InputActionEventType type)
        {
            // A repeated subscription with the same callback, action and type is ignored, which
            // keeps one relay per key. Subscriptions made before a player exists are dropped.
            if (player == null || callback == null || subscriptions.ContainsKey((callback, actionId, type))) return;
            // The relay copies the action id, name, button state and axis value into the program's
            // own event type.
            Action<InputActionEventData> relay = e => callback(new InputEventData { ActionId = e.actionId, ActionName = e.actionName, Button = e.GetButton(), Axis = e.GetAxis() });
            subscriptions[(callback, actionId, type)] = relay;
            player.AddInputEventDelegate(relay, UpdateLoopType.Update, type, actionId);
        }

        void Unsubscribe(Action<InputEventData> callback, int actionId, InputActionEventType type)
        {
            // Removing a subscription that was never made does nothing.
            if (!subscriptions.TryGetValue((callback, actionId, type), out var relay)) return;
            subscriptions.Remove((callback, actionId, type));
            player.RemoveInputEventDelegate(relay, UpdateLoopType.Update, type, actionId);
        }
    }

    // The service the program injects: the Rewired service decorated with the mappers, which run each frame.
    public class MappedInputService : InputServiceDecorator, IInitializable, ITickable
    {
        [Inject] List<IMapper> mappers;

        /// <summary>
        /// Each mapper receives this decorated service, so it reads input through the same object
        /// the program uses.
        /// </summary>
        public override void Initialize() { foreach (var m in mappers) m.Initilize(this); }
        public override void Tick() { foreach (var m in mappers) m.MapCheck(); }
    }

    // Switches the input player's maps on or off.
    public class InputMapService : IInputMapService
    {
        [Inject(Id = "InputPlayerName")] string playerName;
        /// <summary>
        /// Looked up on every call; a missing player makes each SetMapEnabled call a no-op.
        /// </summary>
        Player Player => ReInput.players.GetPlayer(playerName);

        public void SetMapEnabled(string mapName, bool enabled) => Player?.controllers.maps.SetMapsEnabled(enabled, mapName);
        public void SetKeyboardMapEnabled(bool enabled) => Player?.controllers.maps.SetMapsEnabled(enabled, ControllerType.Keyboard);
        public void SetMouseMapEnabled(bool enabled) => Player?.controllers.maps.SetMapsEnabled(enabled, ControllerType.Mouse);
    }

    // Writes action values through a Rewired custom controller (element index = action id). A value holds for the next
    // input frame only, so a source that keeps an action on sets it every frame.
    public abstract class CustomControllerSource : IDisposable
    {
        /// <summary>
        /// pending collects this frame's Set calls; applied remembers what was written in the
        /// previous update, so actions that were not set again can be reset.
        /// </summary>
        readonly Dictionary<int, float> pending = new Dictionary<int, float>(), applied = new Dictionary<int, float>();
        readonly string controllerName;
        protected CustomController Controller => ReInput.controllers.GetCustomController(controllerName);

        protected CustomControllerSource(string controllerName)
        {
            this.controllerName = controllerName;
            // Apply runs on every Rewired input-source update from construction until Dispose.
            ReInput.InputSourceUpdateEvent += Apply;
        }

        /// <summary>
        /// A second Set for the same action in one frame replaces the first.
        /// </summary>
        protected void Set(int actionId, float value) => pending[actionId] = value;

        /// <summary>
        /// For example, Set(5, 1) in one frame writes 1 to element 5. If nothing sets 5 in the next
        /// frame, element 5 is written back to 0.
        /// </summary>
        void Apply()
        {
            var c = Controller;
            // With no controller yet, pending is left as it is, so the values are written once the
            // controller exists.
            if (c == null) return;
            foreach (var id in applied.Keys) if (!pending.ContainsKey(id)) c.SetAxisValue(id, 0f);
            foreach (var p in pending) c.SetAxisValue(p.Key, p.Value);
            applied.Clear();
            foreach (var p in pending) applied[p.Key] = p.Value;
            pending.Clear();
        }

        public void Dispose() => ReInput.InputSourceUpdateEvent -= Apply;
    }

    // Fake button events for mapped actions (IgnitionKeyMapper's ignition and starter).
    public class FalseEventsControllerForRewired : CustomControllerSource
    {
        /// <summary>
        /// Writes into the custom controller named "FalseEvents".
        /// </summary>
        public FalseEventsControllerForRewired() : base("FalseEvents") { }
        public bool ExistCustomController() => Controller != null;
        /// <summary>
        /// A value of 1 for a single input update, which reads like a press of that action.
        /// </summary>
        public void ThrowsAction(int actionId) => Set(actionId, 1f);
    }

    // Action values set from the debug panel (InputRuntimeDebug).
    public class OnGUIControllerForRewired : CustomControllerSource
    {
        public static OnGUIControllerForRewired Instance { get; private set; }
        /// <summary>
        /// Instance points at the most recently constructed source.
        /// </summary>
        public OnGUIControllerForRewired() : base("OnGUI") { Instance = this; }
        /// <summary>
        /// A null action is ignored; true and false become 1 and 0.
        /// </summary>
        public void SetAction(InputAction action, bool value) { if (action != null) Set(action.id, value ? 1f : 0f); }
        public void SetAction(InputAction action, float value) { if (action != null) Set(action.id, value); }
    }
}
