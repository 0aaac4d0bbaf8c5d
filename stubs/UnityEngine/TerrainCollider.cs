// Stand-in for the Unity engine (UnityEngine): TerrainCollider, the collider of a terrain (switched on and off by its owner).
namespace UnityEngine
{
    public class TerrainCollider : Collider { }
}
