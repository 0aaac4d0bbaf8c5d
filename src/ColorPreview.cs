/*
 * Connects a color picker and an alpha slider to the selected circuit line. On Start it subscribes
 * to picker changes and loads the line's current color into the picker as hue, saturation and
 * value, and its alpha into the slider. Each picker change is written back to the selected line,
 * and OnDestroy removes the subscription.
 */
using RouteCreator;
using TellaDor.Services.TrainingManager;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ColorPreview : MonoBehaviour
{
    public ColorPickerTM colorPicker;
    public Slider alphaSlider;
    [Inject]
    private TrainingManagerEditorCircuitLinesManager _lineManager;
    void Start()
    {
        colorPicker.onColorChanged += OnColorChanged;
        UpdateColorPickerFromLineColor();
        UpdateAlphaSliderFromLineColor();
    }

    public void OnColorChanged(Color color)
    {
        _lineManager.SetLineRendererColor(_lineManager.GetSelectedLine(), color);
    }

    private void UpdateColorPickerFromLineColor()
    {
        CircuitLineController line = _lineManager.getLineFromSelectedNodeTransform();
        float h;
        float s;
        float v;
        // RGBToHSV ignores alpha; the alpha channel reaches the UI through the slider instead.
        Color.RGBToHSV(_lineManager.GetLineColor(line), out h, out s, out v);
        colorPicker.ApplyColor(h, s, v);
    }

    private void UpdateAlphaSliderFromLineColor()
    {
        CircuitLineController line = _lineManager.getLineFromSelectedNodeTransform();
        float alpha = _lineManager.GetLineAlpha(line);
        alphaSlider.value = Mathf.Clamp(alpha, 0f, 1f);
    }

    private void OnDestroy()
    {
        if (colorPicker != null)
        {
            colorPicker.onColorChanged -= OnColorChanged;
        }
    }
}
