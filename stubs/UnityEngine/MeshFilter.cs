// Stand-in for the Unity engine (UnityEngine): a mesh holder and the renderer drawing it.
namespace UnityEngine
{
    public class MeshFilter : Component { public Mesh mesh { get; set; } = new Mesh(); }

    public class MeshRenderer : Renderer { }
}
