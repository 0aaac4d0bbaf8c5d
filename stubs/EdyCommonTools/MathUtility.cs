// Stand-in for Edy's common tools (EdyCommonTools): the maths helpers that the program calls.
using UnityEngine;

namespace EdyCommonTools
{
    public static class MathUtility
    {
        public enum Axis { Right, Up, Forward, Left, Down, Back }

        public static Vector3 Vector(Axis axis)
        {
            switch (axis)
            {
                case Axis.Right: return Vector3.right;
                case Axis.Up: return Vector3.up;
                case Axis.Forward: return Vector3.forward;
                case Axis.Left: return Vector3.left;
                case Axis.Down: return Vector3.down;
                default: return Vector3.back;
            }
        }

        public static float FastAbs(float value)
        {
            return value < 0f ? -value : value;
        }
    }
}
