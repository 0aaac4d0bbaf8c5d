public static class MathUtils
{
    /// <summary>
    /// Maps value linearly from [fromMin, fromMax] to [toMin, toMax].
    /// </summary>
    public static float Scale(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
    }

    // -1, 0 or 1 as a is below, within resolution of, or above b.
    public static int ComparerWithResolution(float a, float b, float resolution) =>
        System.Math.Abs(a - b) <= resolution ? 0 : (a < b ? -1 : 1);

    public static bool IsMultipleOf(int value, int divisor) => divisor != 0 && value % divisor == 0;
}
