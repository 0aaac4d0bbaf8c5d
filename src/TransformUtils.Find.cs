using UnityEngine;

public static partial class TransformUtils
{
    // The first transform of that name below root (depth first), or null.
    public static Transform FindChildByName(Transform root, string name)
    {
        foreach (Transform child in root)
        {
            if (child.name == name) return child;
            var found = FindChildByName(child, name);
            if (found != null) return found;
        }
        return null;
    }
}
