/*
 * Draws a full-screen debug panel with a button that starts Babel, its active status and a
 * scrollable list of every Babel signal with its raw value, and closes Babel when the component is
 * disabled.
 */
using UnityEngine;

public class BabelPrinter : MonoBehaviour
{
    Vector2 position = Vector2.zero;
    private void OnGUI()
    {
        GUILayout.BeginArea(RuntimeOnGUIUtils.GenerateAreaRectByScreenPercentages(0, 0, 1, 1));
        GUILayout.BeginHorizontal();

        if(GUILayout.Button("Enable Babel"))
        {
            LoadBabel();
        }

        GUILayout.Label("Babel Status: " + BabelInput.IsActive());
        
        // The scroll offset lives in a field so it persists between OnGUI calls.
        position = GUILayout.BeginScrollView(position, GUI.skin.box);

        foreach (var signal in BabelSignal.GetAllSignals())
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label($"{signal.Name}: {BabelInput.GetRawValue(signal)}");
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }

    private void OnDisable()
    {
        BabelInput.CloseBabel();
    }

    private void LoadBabel()
    {
        BabelInput.InitBabel();
    }
}
