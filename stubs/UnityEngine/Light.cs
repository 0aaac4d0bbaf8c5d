// Stand-in for the Unity engine (UnityEngine): Light, a component that can be switched on and off.
namespace UnityEngine
{
    public class Light : Behaviour { }
}
