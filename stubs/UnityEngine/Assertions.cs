// Stand-in for the Unity engine (UnityEngine.Assertions): the namespace that files import (no assertion is called).
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
