using System.Collections.Generic;
using UnityEngine;

namespace TellaDor.Services.DeformableTerrains
{
    // The scene's deformable-terrain manager: the terrains it deforms and the modifiers that act on them.
    public partial class Manager : MonoBehaviour
    {
        // A soil particle touching a collider, as the manager reports it to the particle counters.
        public struct ContactData { }

        readonly List<DeformableTerrain> terrains = new List<DeformableTerrain>();
        readonly List<TerrainModifier> modifiers = new List<TerrainModifier>();

        public IReadOnlyList<DeformableTerrain> Terrains => terrains;
        public IReadOnlyList<TerrainModifier> Modifiers => modifiers;

        public void RegisterTerrain(DeformableTerrain terrain) { if (!terrains.Contains(terrain)) terrains.Add(terrain); terrain._obiEmitter = emitter; }
        public void RegisterTerrainModifier(TerrainModifier modifier) { if (!modifiers.Contains(modifier)) modifiers.Add(modifier); }
    }

    // A piece of ground that the vehicles' tools dig and fill.
    public partial class DeformableTerrain : MonoBehaviour { }

    // Something that changes the terrains it touches (a blade, a bucket, a wheel).
    public class TerrainModifier : MonoBehaviour { }
}
