using UnityEngine;

namespace TellaDor.HUD
{
    // Which open popups a popup's answer closes.
    public enum POPUP_CLOSE_MODE { ALL, SELF }

    // What a popup shows: localization keys of its title and message, and its buttons.
    public class PopUpData : ScriptableObject
    {
        public enum BUTTONS { OK, OK_CANCEL, YES_NO }
        public string title;
        public string message;
        public bool hideScreenOnShow;
        public BUTTONS buttons;
    }
}
