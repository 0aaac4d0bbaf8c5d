using UnityEngine;
using TMPro;
using Zenject;
using TellaDor.Services;
using AwesomeTechnologies.VegetationStudio;
using AwesomeTechnologies.VegetationSystem;

namespace FENVENIA.PerformanceDebugger.Windows
{
    /// <summary>
    /// Performance debugger window which will set the vegetation values of the debugger.
    /// </summary>
    public class VegetationWindow : BaseWindow
    {
        /// <summary>
        /// Instance of the Vegetation service which will manage the Awusome Technologies vegetation system.
        /// </summary>
        [Inject]
        private IVegetationService vegetationService;

        #region Unity SDK monobehaviour methods

        /// <summary>
        /// Offset of the current window position.
        /// </summary>
        private Vector2 scroll = new Vector2(250f, 362f);

        /// <summary>
        /// Desired size of the window.
        /// </summary>
        private Vector2 size = new Vector2(250f, 200f);

        /// <summary>
        /// The vegetation distance.
        /// </summary>
        private float fVegetationDistance = 75;

        /// <summary>
        /// The tree distance.
        /// </summary>
        private float fTreeDistance = 300;

        /// <summary>
        /// The billboard distance.
        /// </summary>
        private float fBillboardDistance = 20000;

        /// <summary>
        /// The plant density;
        /// </summary>
        private float fPlantDensity = 1;

        /// <summary>
        /// The tree density;
        /// </summary>
        private float fTreeDensity = 1;

        /// <summary>
        /// The grass desnity;
        /// </summary>
        private float fGrassDensity = 1;

        #endregion

        #region Protected methods

        /// <summary>
        /// Gets the size of the window.
        /// </summary>
        /// <returns> Returns the size of the window.</returns>
        protected override Vector2 WindowSize()
        {

            return size;
        }

        /// <summary>
        /// Inits the window when it's created.
        /// </summary>
        protected override void DoStart()
        {
            // Load initial values
            LoadValues();
        }

        /// <summary>
        /// Loads the initial values of the system vegetation main values.
        /// </summary>
        private void LoadValues()
        {
            // Get the values from the current vegetation main settings
            this.fBillboardDistance = VegetationStudioManager.Instance.VegetationSystemList[0].VegetationSettings.AdditionalBillboardDistance;
            // Only the first vegetation system is read, so with several systems the sliders start
            // from the first one's settings; an empty list throws here before any value is loaded.
            this.fTreeDistance = VegetationStudioManager.Instance.VegetationSystemList[0].VegetationSettings.AdditionalTreeMeshDistance;
            this.fVegetationDistance = VegetationStudioManager.Instance.VegetationSystemList[0].VegetationSettings.PlantDistance;
            this.fPlantDensity = VegetationStudioManager.Instance.VegetationSystemList[0].VegetationSettings.PlantDensity;
            this.fTreeDensity = VegetationStudioManager.Instance.VegetationSystemList[0].VegetationSettings.TreeDensity;
            this.fGrassDensity = VegetationStudioManager.Instance.VegetationSystemList[0].VegetationSettings.GrassDensity;
        }

        /// <summary>
        /// Set the values into the vegetation system.
        /// </summary>
        private void SetValues()
        {
            // Distances go in as vegetation, tree, billboard, while densities below go in as tree,
            // plant, grass; keep each order matched to the service signature.
            this.vegetationService.UpdateVegetationDistances(this.fVegetationDistance, this.fTreeDistance, this.fBillboardDistance);
            this.vegetationService.UpdateVegetationDensity(this.fTreeDensity, this.fPlantDensity, this.fGrassDensity);
        }

        /// <summary>
        /// Prints the window.
        /// </summary>
        protected override void PrintWindow()
        {
            // The returned offset must be stored back into the field or the view snaps to its
            // stored start every frame.
            scroll = GUILayout.BeginScrollView(scroll);

            if (GUILayout.Button("Disable Vegetation"))
            {
                // Every system is toggled separately, so a system already switched off elsewhere
                // flips the opposite way from the rest.
                foreach (VegetationSystemPro cur in VegetationStudioManager.Instance.VegetationSystemList)
                {
                    // The MonoBehaviour enabled flag stops the system's Unity callbacks without
                    // destroying it.
                    cur.enabled = !cur.enabled;
                }
            }

            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            GUILayout.Label(string.Format("VegetationDistance: {0}", this.fVegetationDistance));
            // Slider ranges also clamp loaded values: a loaded distance above 1000 drops to 1000
            // on the first draw and is sent on the next reload.
            this.fVegetationDistance = GUILayout.HorizontalSlider(this.fVegetationDistance, 0, 1000);
            GUILayout.Label(string.Format("TreeDistance: {0}", this.fTreeDistance));
            this.fTreeDistance = GUILayout.HorizontalSlider(this.fTreeDistance, 0, 1000);
            GUILayout.Label(string.Format("BillboardDistance: {0}", this.fBillboardDistance));
            // Billboard range tops out at 20000, the same as the field's starting value.
            this.fBillboardDistance = GUILayout.HorizontalSlider(this.fBillboardDistance, 0, 20000);
            GUILayout.Label(string.Format("PlantDensity: {0}", this.fPlantDensity));
            // Densities are fractions from 0 to 1; at 0 that vegetation type is asked for no
            // instances.
            this.fPlantDensity = GUILayout.HorizontalSlider(this.fPlantDensity, 0, 1);
            GUILayout.Label(string.Format("TreeDensity: {0}", this.fTreeDensity));
            this.fTreeDensity = GUILayout.HorizontalSlider(this.fTreeDensity, 0, 1);
            GUILayout.Label(string.Format("GrassDensity: {0}", this.fGrassDensity));
            this.fGrassDensity = GUILayout.HorizontalSlider(this.fGrassDensity, 0, 1);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            if (GUILayout.Button("Reload vegetation"))
            {
                // Slider moves only change the fields; nothing reaches the vegetation system until
                // this button is pressed.
                SetValues();
            }

            GUILayout.EndScrollView();
        }
        #endregion
    }
}
