using UnityEngine;

public static partial class TransformUtils
{
    // Puts child under parent at the parent's origin, unrotated.
    public static void AddChildAndResetItsLocalPositionAndRotation(Transform parent, Transform child)
    {
        child.SetParent(parent, false);
        child.localPosition = Vector3.zero;
        child.localRotation = Quaternion.identity;
    }
}
