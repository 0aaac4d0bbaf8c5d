// Stand-in for the Unity engine (UnityEngine): the animation player component, only switched on and off.
namespace UnityEngine
{
    public class Animator : Behaviour { }
}
