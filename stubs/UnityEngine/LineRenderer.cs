// Stand-in for the Unity engine (UnityEngine): renderers with their material (instanced on first read, as the engine does), line
// renderers keeping positions and widths, meshes, and mesh colliders holding the mesh baked from a line.
using System.Linq;

namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1 }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Bounds bounds { get { if (vertices.Length == 0) return new Bounds(); var b = new Bounds(vertices[0], Vector3.zero); foreach (var v in vertices) b.Encapsulate(v); return b; } }
    }

    public class Renderer : Component
    {
        Material m_Material;
        bool m_Instanced;
        public Material sharedMaterial { get => m_Material; set { m_Material = value; m_Instanced = false; } }
        public Material material
        {
            get { if (m_Material != null && !m_Instanced) { m_Material = new Material(m_Material); m_Instanced = true; } return m_Material; }
            set => sharedMaterial = value;
        }
        // The mesh's bounds (of its MeshFilter), placed at the object.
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

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public LineAlignment alignment { get; set; }
        public int positionCount { get => m_Positions.Length; set => System.Array.Resize(ref m_Positions, value); }
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < m_Positions.Length && i < positions.Length; i++) m_Positions[i] = positions[i]; }
        public Vector3 GetPosition(int index) => m_Positions[index];

        // The line as a flat strip: each point widened sideways (on the ground plane) by half the start width.
        public void BakeMesh(Mesh mesh, Camera camera, bool useTransform) => BakeMesh(mesh, camera);
        public void BakeMesh(Mesh mesh, Camera camera)
        {
            var p = m_Positions;
            mesh.vertices = p.SelectMany((v, i) =>
            {
                var dir = p.Length < 2 ? Vector3.forward : (p[Mathf.Min(i + 1, p.Length - 1)] - p[Mathf.Max(i - 1, 0)]);
                var side = new Vector3(dir.z, 0f, -dir.x).normalized * (startWidth * 0.5f);
                return new[] { v - side, v + side };
            }).ToArray();
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }
}
