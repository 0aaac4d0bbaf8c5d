/*
 * At Start, registers every active DeformableTerrain in the scene with the scene's Manager, then
 * every active TerrainModifier. Objects created after this Start are not registered by it.
 */
using UnityEngine;
using Zenject;

namespace TellaDor.Services.DeformableTerrains
{
    public class FakeService : MonoBehaviour
    {
        private void Start()
        {
            Manager manager = FindObjectOfType<Manager>();
            DeformableTerrain[] terrains = FindObjectsOfType<DeformableTerrain>();
            foreach (DeformableTerrain terrain in terrains)
            {
                manager.RegisterTerrain(terrain);
            }
            TerrainModifier[] modifiers = FindObjectsOfType<TerrainModifier>();
            foreach (TerrainModifier modifier in modifiers)
            {
                manager.RegisterTerrainModifier(modifier);
            }
        }
    }
}
