// Stand-in for Edy's common tools (EdyCommonTools): a chart canvas that records each primitive drawn in its rect.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EdyCommonTools
{
    public class TextureCanvas
    {
        public struct Stroke
        {
            public string kind;
            public Color color;
            public float[] args;
            public override string ToString() => kind + "(" + string.Join(",", Array.ConvertAll(args, a => a.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture))) + ")";
        }

        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Color color { get; set; } = Color.white;
        public readonly List<Stroke> strokes = new List<Stroke>();

        /// <summary>
        /// Records each primitive with the current colour instead of drawing it into a texture as
        /// Edy's TextureCanvas does.
        /// </summary>
        void Add(string kind, params float[] args) => strokes.Add(new Stroke { kind = kind, color = color, args = args });

        public void Line(float x0, float y0, float x1, float y1) => Add("Line", x0, y0, x1, y1);
        public void HorizontalLine(float y) => Add("HorizontalLine", y);
        public void VerticalLine(float x) => Add("VerticalLine", x);
        public void Grid(float stepX, float stepY) => Add("Grid", stepX, stepY);

        // Samples the function at 100 points across [xMin, xMax] and records the polyline.
        public void Function(Func<float, float> fn, float xMin, float xMax)
        {
            var pts = new float[202];
            for (int i = 0; i <= 100; i++)
            {
                float x = xMin + (xMax - xMin) * i / 100f;
                pts[2 * i] = x;
                pts[2 * i + 1] = fn(x);
            }
            Add("Function", pts);
        }
    }
}
