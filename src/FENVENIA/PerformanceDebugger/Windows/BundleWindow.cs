/*
 * Spawns a prefab by name for inspection, loaded in one of three ways: through the injected bundle
 * service, from an asset bundle file at a typed path, or from Resources. All three paths end in
 * OnLoad, which starts a coroutine. The coroutine destroys the last spawned object, waits one
 * frame, then instantiates the new one ten units in front of a named camera. Only the most recent
 * instance is tracked, so Delete Last removes just that one.
 */
using System;
using System.Collections;
using TellaDor.Services;
using UnityEngine;
using Zenject;

namespace FENVENIA.PerformanceDebugger.Windows
{
    public class BundleWindow : BaseWindow
    {
        private Vector2 windowSize = new Vector2(300, 250);

        private string goToInstantiate = "Name of Go To Instantiate (No Extension)";
        private string bundlePath = "Path to the Bundle";


        /// <summary>
        /// Zenject fills this field by injection, and the Bundle Service button relies on it having
        /// been set.
        /// </summary>
        [Inject] private IBundleService bundleService;
        private GameObject instancedObject;

        protected override Vector2 WindowSize() => windowSize;

        protected override void PrintWindow()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Name: ");
            goToInstantiate = GUILayout.TextArea(goToInstantiate);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Bundle: ");
            bundlePath = GUILayout.TextArea(bundlePath);
            GUILayout.EndHorizontal();

            if (GUILayout.Button("Bundle Service"))
                LoadFromBundleService();

            if (GUILayout.Button("Embedded Bundle"))
                LoadFromEmbeddedBundle();

            if (GUILayout.Button("From Resources"))
                LoadFromResources();

            if (GUILayout.Button("Delete Last"))
                DeleteLast();
        }

        private void LoadFromBundleService()
        {
            // The service calls OnLoad back with the loaded asset, so placement follows the same
            // path as the other two sources.
            bundleService.LoadAsset(goToInstantiate.AddExtension("prefab"), OnLoad);
        }

        private void LoadFromEmbeddedBundle()
        {
            var bundle = AssetBundle.LoadFromFile(bundlePath);
            if (bundle != null)
            {
                var obj = bundle.LoadAsset(goToInstantiate.AddExtension("prefab"));
                // Passing false unloads the bundle's own data but keeps the prefab just loaded
                // usable for instantiation.
                bundle.Unload(false);

                OnLoad(obj);
            }
            else
                Debug.LogWarning("Error Loading Embedded Bundle " + bundlePath);
        }

        private void OnLoad(UnityEngine.Object obj)
        {
            // A model that was not found leaves the previous instance in place.
            if (obj != null)
                StartCoroutine(InstantiateGO(obj));
            else
                Debug.LogWarning("Model not found " + goToInstantiate);
        }

        private IEnumerator InstantiateGO(UnityEngine.Object obj)
        {
            //Deleting other models for comparison with another. Remove to stack objects
            DeleteLast();
            yield return null;

            // Camera_1 is preferred and Camera_0 is the fallback; if neither is found, the object
            // spawns at the world origin.
            var camera = GameObject.Find("Camera_1");
            if (camera.IsNull())
                camera = GameObject.Find("Camera_0");

            if (camera != null)
                instancedObject = UnityEngine.Object.Instantiate(obj, camera.transform.position + camera.transform.forward * 10, Quaternion.identity) as GameObject;
            else
                instancedObject = UnityEngine.Object.Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
        }

        private void LoadFromResources()
        {
            // Resources paths take no file extension, unlike the two bundle loaders, which append
            // "prefab".
            OnLoad(Resources.Load<GameObject>(goToInstantiate));
        }

        private void DeleteLast()
        {
            if (instancedObject.IsNotNull())
                UnityEngine.Object.DestroyImmediate(instancedObject);
        }
    }
}
