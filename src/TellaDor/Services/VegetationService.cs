/*
 * Writes new view distances or densities into every vegetation system listed by Vegetation
 * Studio's manager singleton, clearing each system's cache after all three of its values are set.
 * With no systems listed, nothing changes.
 */
using AwesomeTechnologies.VegetationStudio;

namespace TellaDor.Services
{
    public interface IVegetationService
    {
        void UpdateVegetationDistances(float vegetationDistance, float treeDistance, float billboardDistance);
        void UpdateVegetationDensity(float treeDensity, float plantDensity, float grassDensity);
    }

    // Sets the scene's vegetation systems' distances and densities and respawns their vegetation.
    public class VegetationService : IVegetationService
    {
        public void UpdateVegetationDistances(float vegetationDistance, float treeDistance, float billboardDistance)
        {
            foreach (var system in VegetationStudioManager.Instance.VegetationSystemList)
            {
                // The vegetationDistance argument goes to PlantDistance; the tree and billboard
                // values set the additional distances.
                system.VegetationSettings.PlantDistance = vegetationDistance;
                system.VegetationSettings.AdditionalTreeMeshDistance = treeDistance;
                system.VegetationSettings.AdditionalBillboardDistance = billboardDistance;
                system.ClearCache();
            }
        }

        public void UpdateVegetationDensity(float treeDensity, float plantDensity, float grassDensity)
        {
            foreach (var system in VegetationStudioManager.Instance.VegetationSystemList)
            {
                // The parameter order differs from UpdateVegetationDistances: trees come first
                // here.
                system.VegetationSettings.TreeDensity = treeDensity;
                system.VegetationSettings.PlantDensity = plantDensity;
                system.VegetationSettings.GrassDensity = grassDensity;
                system.ClearCache();
            }
        }
    }
}
