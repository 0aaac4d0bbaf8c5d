// Stand-in for the Unity engine (UnityEngine): a mesh holder and the renderer drawing it; its bounds are the mesh's, placed at the object.
namespace UnityEngine
{
    public class MeshFilter : Component { public Mesh mesh { get; set; } = new Mesh(); }

    public class MeshRenderer : Renderer { }

    public partial class Renderer
    {
        public Bounds bounds
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                var b = f != null ? f.mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                return new Bounds(transform.position + b.center, b.size);
            }
        }
    }
}
