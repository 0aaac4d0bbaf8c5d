using System;
using UnityEngine;

namespace RouteCreator
{
    // The colour picker of the circuit-line panel: shows a hue/saturation/value and tells of the colour the user picks.
    public class ColorPickerTM : MonoBehaviour
    {
        public event Action<Color> onColorChanged;
        public Vector3 HSV { get; private set; }

        public void ApplyColor(float h, float s, float v) => HSV = new Vector3(h, s, v);

        public void Pick(Color c)
        {
            Color.RGBToHSV(c, out float h, out float s, out float v);
            ApplyColor(h, s, v);
            onColorChanged?.Invoke(c);
        }
    }
}
