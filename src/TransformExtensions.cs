using UnityEngine;

public static class TransformExtensions
{
    // Puts the transform at its parent's origin: no local offset, rotation or scale.
    public static void ResetLocalTransform(this Transform t)
    {
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }
}
