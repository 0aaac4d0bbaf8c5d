// Stand-in for Ixberel's common tools (IxberelCommonTools): the named colour palette.
using UnityEngine;

namespace IxberelCommonTools
{
    public static class GColor
    {
        public static readonly Color accentGreen = new Color(0.46f, 1f, 0.01f);
        public static readonly Color accentBlue = new Color(0.27f, 0.54f, 1f);
        public static readonly Color accentRed = new Color(1f, 0.09f, 0.27f);
        public static readonly Color green = new Color(0.3f, 0.69f, 0.31f);
        public static readonly Color white = Color.white;
    }
}
