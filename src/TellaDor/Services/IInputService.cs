using System;

namespace TellaDor.Services
{
    // The program's actions (buttons, axes, timed presses) read from the input devices; action ids are RewiredActions.
    public interface IInputService : IGlobalService
    {
        bool GetButton(int actionId);
        bool GetButtonUp(int actionId);
        bool GetButtonDown(int actionId);
        double GetButtonTimePressed(int actionId);
        bool GetAnyButton();
        float GetAxis(int actionId);
        int[] GetActionAxis();
        int[] GetActionButtons();
        void SubscribeAxis(Action<InputEventData> callback, int actionId);
        void SubscribeButtonPressed(Action<InputEventData> callback, int actionId);
        void SubscribeButtonReleased(Action<InputEventData> callback, int actionId);
        void UnsubscribeAxis(Action<InputEventData> callback, int actionId);
        void UnsubscribeButtonPressed(Action<InputEventData> callback, int actionId);
        void UnsubscribeButtonReleased(Action<InputEventData> callback, int actionId);
        int GetActionId(string actionName);
        bool GetButtonTimedPressUp(int actionId, float time, float maxTime);
        bool GetButtonTimedPressDown(int actionId, float pressedTime);
        bool GetButtonTimedPress(int actionId, float pressedTime);
    }

    // What an input subscription hands its callback.
    public class InputEventData
    {
        public int ActionId;
        public string ActionName;
        public bool Button;
        public float Axis;
    }

    // Switches groups of input maps on or off (the map category, or every keyboard or mouse map).
    public interface IInputMapService
    {
        void SetMapEnabled(string mapName, bool enabled);
        void SetKeyboardMapEnabled(bool enabled);
        void SetMouseMapEnabled(bool enabled);
    }

    // Turns device input into other actions each frame (e.g. the ignition key into ignition/starter).
    public interface IMapper
    {
        void Initilize(IInputService inputService);
        void MapCheck();
    }
}
