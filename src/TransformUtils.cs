using UnityEngine;

// Transform helpers.
public static partial class TransformUtils
{
    // The child of that name under parent, created if missing.
    public static Transform AddTransformTo(Transform parent, string name)
    {
        var child = parent.Find(name);
        if (child != null) return child;
        child = new GameObject(name).transform;
        child.SetParent(parent, false);
        return child;
    }
}
