/*
 * Lists the Babel signals gathered at start as buttons and lets the user select one. It shows the
 * live axis and button values of the selected signal, and two more buttons init and close Babel.
 * Status and values are queried again on every GUI pass, so they follow changes while the window
 * is open.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FENVENIA.PerformanceDebugger.Windows
{
    public class BabelWindow : BaseWindow
    {
        private List<BabelSignal> allSignals = new List<BabelSignal>();
        private BabelSignal currentSignal;
        private Vector2 scroll = Vector2.zero;

        protected override Vector2 WindowSize()
        {
            return new Vector2(250, 400);
        }

        protected override void DoStart()
        {
            allSignals.Clear();
            // The returned list replaces the field, so the set of signals stays fixed until
            // DoStart runs again.
            allSignals = BabelSignal.GetAllSignals();
        }

        protected override void PrintWindow()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label($"Babel Status: {BabelInput.IsActive()}");
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Init Babel"))
            {
                BabelInput.InitBabel();
            }
            if (GUILayout.Button("Close Babel"))
            {
                BabelInput.CloseBabel();
            }
            GUILayout.EndHorizontal();

            scroll = GUILayout.BeginScrollView(scroll);

            foreach (var signal in allSignals)
            {
                if (GUILayout.Button(signal.Name))
                {
                    // The selection persists across frames, and the readout below uses it until
                    // another signal is clicked.
                    currentSignal = signal;
                }
            }

            GUILayout.EndScrollView();

            GUILayout.BeginHorizontal(GUI.skin.box);

            GUILayout.BeginVertical();
            
            GUILayout.BeginHorizontal();
            GUILayout.Label(currentSignal?.Name ?? "");
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label($"Axis: {Axis()}");
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label($"Button: {Button()}");
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
        }

        private float Axis()
        {
            // With nothing selected the readout shows 0 instead of querying Babel.
            return currentSignal != null ? BabelInput.GetAxisValue(currentSignal) : 0;
        }

        private bool Button()
        {
            // Likewise, this reports false until a signal is chosen.
            return currentSignal != null ? BabelInput.GetButtonValue(currentSignal) : false;
        }
    }
}
