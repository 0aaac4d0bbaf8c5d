// Stand-in for Vegetation Studio Pro (AwesomeTechnologies): the manager and its vegetation systems with their distance and density settings.
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeTechnologies.VegetationSystem
{
    public class VegetationSettings
    {
        public float PlantDistance = 75f;
        public float AdditionalTreeMeshDistance = 300f;
        public float AdditionalBillboardDistance = 20000f;
        public float PlantDensity = 1f, TreeDensity = 1f, GrassDensity = 1f;
    }

    public class VegetationSystemPro : MonoBehaviour
    {
        public VegetationSettings VegetationSettings = new VegetationSettings();
        // How many times the cells were cleared and vegetation respawned from the settings.
        public int RefreshCount { get; private set; }
        public void ClearCache() => RefreshCount++;
        void Awake() => VegetationStudio.VegetationStudioManager.Instance.VegetationSystemList.Add(this);
        void OnDestroy() { if (VegetationStudio.VegetationStudioManager.s_Instance != null) VegetationStudio.VegetationStudioManager.Instance.VegetationSystemList.Remove(this); }
    }
}

namespace AwesomeTechnologies.VegetationStudio
{
    public class VegetationStudioManager : MonoBehaviour
    {
        internal static VegetationStudioManager s_Instance;
        public List<AwesomeTechnologies.VegetationSystem.VegetationSystemPro> VegetationSystemList = new List<AwesomeTechnologies.VegetationSystem.VegetationSystemPro>();

        // Found in the scene or created with the first vegetation system.
        public static VegetationStudioManager Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = FindObjectOfType<VegetationStudioManager>();
                if (s_Instance == null) s_Instance = new GameObject("VegetationStudioPro").AddComponent<VegetationStudioManager>();
                return s_Instance;
            }
        }
    }
}
