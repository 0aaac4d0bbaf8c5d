using UnityEngine;

// Screen-relative rectangles for the OnGUI monitors.
public static class RuntimeOnGUIUtils
{
    // x, y, width and height are fractions (0..1) of the screen.
    public static Rect GenerateAreaRectByScreenPercentages(float x, float y, float width, float height) =>
        new Rect(x * Screen.width, y * Screen.height, width * Screen.width, height * Screen.height);
}
