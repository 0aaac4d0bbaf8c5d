/*
 * Draws a debug panel for the Babel input layer. It shows whether Babel was active when the window
 * started. Only when it was active, the panel offers a text field to reload a named Babel config
 * and two short fields to set one module parameter by index and value. Every button press stores
 * its outcome in _result, which the panel prints at the bottom.
 */
using System;
using UnityEngine;

namespace FENVENIA.PerformanceDebugger.Windows
{
    public class BabelDashboardsDebugWindow : BaseWindow
    {
        private string _babelConfigDataPath = string.Empty;
        private bool _babelActive = false;
        private Vector2 scroll = Vector2.zero;
        private string _paramIndex = string.Empty;
        private string _paramValue = string.Empty;

        protected override Vector2 WindowSize()
        {
            return new Vector2(500, 350);
        }

        public string _result { get; private set; }

        protected override void DoStart()
        {
            // This value is read once here and the panel never re-checks it, so Babel becoming
            // active later is not shown until DoStart runs again.
            _babelActive = BabelInput.IsActive();
        }

        protected override void PrintWindow()
        {
            scroll = GUILayout.BeginScrollView(scroll);
            PrintDashBoardsSettings();

            GUILayout.EndScrollView();
        }

        private void PrintDashBoardsSettings()
        {
            GUILayout.BeginVertical();

            GUILayout.Label($"Babel Status: {_babelActive}");

            if (_babelActive)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Babel Config Name");
                _babelConfigDataPath = GUILayout.TextField(_babelConfigDataPath);
                if (GUILayout.Button("Reload Babel Config"))
                {
                    _result = BabelInput.ReloadBabelConfig(_babelConfigDataPath) ? "Babel Config Reloaded" : "Reloading Error";
                }

                GUILayout.EndHorizontal();

                GUILayout.Space(10);

                GUILayout.BeginHorizontal();
                GUILayout.Label("Param Index");
                // The max length of 3 keeps each entry to three characters, so "999" and "-99" are
                // the widest numbers that can be typed.
                _paramIndex = GUILayout.TextField(_paramIndex, 3);
                GUILayout.Space(5);
                GUILayout.Label("Param Value");
                _paramValue = GUILayout.TextField(_paramValue, 3);
                if (GUILayout.Button("Set Module Parameter"))
                {
                    // Both fields must parse; an index of "12" with a value of "abc" fails the
                    // second parse and reports Wrong Parameters without calling Babel.
                    if (int.TryParse(_paramIndex, out int index) && int.TryParse(_paramValue, out int value))
                    {
                        _result = BabelInput.SetModuleParameter(index, value) ? "parameter modified successfully" : "parameter modification error";
                    }
                    else
                    {
                        _result = "Wrong Parameters";
                    }
                }

                GUILayout.EndHorizontal();
            }
            else
            {
                // This is overwritten on every GUI pass while Babel is inactive, so the bottom
                // label always shows this text in that state.
                _result = "Babel Not Found";
            }

            GUILayout.Space(25);
            GUILayout.Label(_result);
            GUILayout.EndVertical();
        }
    }
}
