// Stand-in for the Unity engine (UnityEngine): Camera (nothing is rendered).
namespace UnityEngine
{
    public class Camera : Behaviour { }
}
