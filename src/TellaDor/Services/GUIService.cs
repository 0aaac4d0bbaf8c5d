/*
 * Tracks screen state for a session load and for a stack of popups. LoadingSession marks the
 * loading screen as shown and LoadCompleted hides it, logging each change. ShowPopup appends
 * popups, and only the newest one is answered; its handler decides whether it closes.
 */
using System;
using System.Collections.Generic;
using TellaDor.HUD;
using UnityEngine;

namespace TellaDor.Services
{
    public interface IGUIService
    {
        void LoadingSession();
        void ShowPopup(PopUpData data, string prefabName, Func<string, bool> onButton, POPUP_CLOSE_MODE closeMode);
    }

    // The program's screens: a session load shows the loading screen until the scene's orchestrator completes the load.
    public class GUIService : IGUIService, IGlobalService
    {
        public string ServiceName => "GUIService";
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;
        public bool LoadingScreenShown { get; private set; }

        public void GlobalInitialization()
        {
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void LoadingSession()
        {
            LoadingScreenShown = true;
            Debug.Log("[GUI] loading screen shown");
        }

        readonly List<(PopUpData data, Func<string, bool> onButton, POPUP_CLOSE_MODE mode)> popups = new List<(PopUpData, Func<string, bool>, POPUP_CLOSE_MODE)>();
        /// <summary>
        /// Yields lazily from the live list, oldest first, so adding or closing popups while
        /// enumerating throws.
        /// </summary>
        public IEnumerable<PopUpData> OpenPopups { get { foreach (var p in popups) yield return p.data; } }

        public void ShowPopup(PopUpData data, string prefabName, Func<string, bool> onButton, POPUP_CLOSE_MODE closeMode)
        {
            popups.Add((data, onButton, closeMode));
            Debug.Log($"[GUI] popup {data.title}: {data.message} ({prefabName}, {data.buttons})");
        }

        // The user presses a button of the newest popup; it closes (with the others when its mode is ALL) if its handler agrees.
        public void AnswerPopup(string button)
        {
            if (popups.Count == 0) return;
            var p = popups[popups.Count - 1];
            // A null handler closes the popup on any button; a handler returning false keeps it
            // open and leaves the list unchanged.
            if (p.onButton != null && !p.onButton(button)) return;
            // ALL also closes every popup beneath the answered one; any other mode removes only an
            // entry equal to it.
            if (p.mode == POPUP_CLOSE_MODE.ALL) popups.Clear(); else popups.Remove(p);
        }

        public void LoadCompleted()
        {
            // Returns without logging when no loading screen is shown, so a repeated or unmatched
            // call has no effect.
            if (!LoadingScreenShown) return;
            LoadingScreenShown = false;
            Debug.Log("[GUI] loading screen hidden");
        }
    }
}
