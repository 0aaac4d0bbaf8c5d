// Null checks that also treat destroyed engine objects as null.
public static class ObjectUtil
{
    public static bool IsNull(this object o) => o == null || (o is UnityEngine.Object u && u == null);
    public static bool IsNotNull(this object o) => !IsNull(o);
}
