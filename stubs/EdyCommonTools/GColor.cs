// Stand-in for Edy's common tools (EdyCommonTools): the named colour palette.
using UnityEngine;

namespace EdyCommonTools
{
    public static class GColor
    {
        public static readonly Color deepOrange = new Color(1f, 0.34f, 0.13f);
        public static readonly Color purple = new Color(0.61f, 0.15f, 0.69f);
        public static readonly Color green = new Color(0.3f, 0.69f, 0.31f);
        public static readonly Color accentGreen = new Color(0.46f, 1f, 0.01f);
        public static readonly Color accentBlue = new Color(0.27f, 0.54f, 1f);
        public static readonly Color accentRed = new Color(1f, 0.09f, 0.27f);
        public static readonly Color white = Color.white;
    }
}
