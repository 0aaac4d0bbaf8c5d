/*
 * Spawns training-manager items into the scene, either when a user places one through CreateItem
 * or when a saved exercise is rebuilt through Restore. Spawn points and triggers are created from
 * serialized prefabs. Assets, indications and log-sim assets are fetched by prefab name through
 * the creation service, and so are pallets in CreateItem, while Restore creates pallets from the
 * serialized pallet prefab. For each new item CreateItem adds a record to the matching manager on
 * the global service, uses the returned id in the object name, and then hands the object to that
 * manager with AddObject. Asset-like items also get an options panel child, a click handler,
 * descriptor templates and any special components. Start must run before CreateItem is used for
 * asset-like types, because it fills the manager lookup.
 */
using System;
using System.Collections.Generic;
using Prefabs.Creation;
using TellaDor.Graphics;
using TellaDor.Services.Registry;
using TellaDor.SimulatorModes;
using TrainingManager;
using UnityEngine;
using Zenject;

namespace TellaDor.Services.TrainingManager
{
    public partial class ItemCreatorManager : MonoBehaviour
    {
        [SerializeField] 
        private SpawnPointController spawnPointPrefab;
        
        [SerializeField] 
        private TriggerController triggerPrefab;

        [SerializeField] 
        private GameObject palletPrefab;

        [SerializeField]
        private AssetController assetsPanelPrefab;

        [SerializeField]
        private IndicationController indicationsPanelPrefab;

        [SerializeField]
        private LogSimAssetController logSimAssetsPanelPrefab;

        [Inject] 
        private IGameObjectCreationService gameObjectCreationService;
        
        [Inject]
        private ITrainingManagerEditorGlobalService tmGlobalService;
        
        [Inject]
        private DiContainer container;
        
        /// <summary>
        /// Maps asset-like item types to their record manager so CreateAsset can treat them alike;
        /// Asset and Indication share TMAssetsManager, and a type with no entry (spawn point,
        /// trigger, pallet) makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<TMItemType, IAssetManagerContainer> assetManager;

        // Start is called before the first frame update
        void Start()
        {
            assetManager = new Dictionary<TMItemType, IAssetManagerContainer>()
            {
                { TMItemType.Asset, tmGlobalService.TMAssetsManager },
                { TMItemType.Indication, tmGlobalService.TMAssetsManager },
                { TMItemType.LogSimAsset, tmGlobalService.TMLogSimAssetsManager },
            };
        }
        
        /// <summary>
        /// The type must be one of the six handled cases; for None or any other value newObject
        /// stays null and the naming step below throws a NullReferenceException.
        /// </summary>
        public GameObject CreateItem(GameObject prefab, TMItemType type, Vector3 ground, Quaternion q)
        {
            GameObject newObject = null;
            int newId = 0;
            
            switch (type)
            {
                case TMItemType.SpawnPoint:
                    newObject = InstantiateTMObject(prefab, ground, q);
                    // The stored record gets the ground position, zero Euler angles and unit
                    // scale, whatever q was; the returned id is used to name the object below.
                    newId = tmGlobalService.TMSpawnPointsManager.AddOrModify(prefab.name, ground,
                        Quaternion.identity.eulerAngles, Vector3.one);
                    tmGlobalService.TMSpawnPointsManager.AddObject(newObject);
                    break;
                case TMItemType.Trigger:
                    newObject = InstantiateTMObject(prefab, ground, q);
                    // Triggers are recorded with a fixed scale of 15 on each axis instead of unit
                    // scale.
                    newId = tmGlobalService.TMTriggersManager.AddOrModify(prefab.name, ground,
                        Quaternion.identity.eulerAngles, new Vector3(15, 15, 15));
                    tmGlobalService.TMTriggersManager.AddObject(newObject);
                    break;
                case TMItemType.Asset:
                    // Asset-like types use only the prefab's name, loading the object through the
                    // creation service, while CreateAsset still reads the GUID, rotation and scale
                    // from the passed prefab object.
                    newObject = InstantiateTMObject(prefab.name, ground, q);
                    newId = CreateAsset(TMItemType.Asset, prefab, assetsPanelPrefab.gameObject, newObject, ground);
                    break;
                case TMItemType.LogSimAsset:
                    newObject = InstantiateTMObject(prefab.name, ground, q);
                    newId = CreateAsset(TMItemType.LogSimAsset, prefab, logSimAssetsPanelPrefab.gameObject, newObject, ground);
                    break;
                case TMItemType.Indication: 
                    newObject = InstantiateTMObject(prefab.name, ground, q);
                    newId = CreateAsset(TMItemType.Indication, prefab, indicationsPanelPrefab.gameObject, newObject, ground);
                    break;
                case TMItemType.Pallet:
                    newObject = InstantiateTMObject(prefab.name, ground, q);
                    newId = tmGlobalService.TMPalletsManager.AddOrModify(prefab.name, ground,
                        Quaternion.identity.eulerAngles ,true);
                    tmGlobalService.TMPalletsManager.AddObject(newObject);
                    break;
            }

            // The final name is the prefab name plus the new record id, so a prefab named "Crate"
            // that receives id 7 becomes "Crate_7".
            newObject.name = $"{prefab.name}_{newId}";
            // Needs an ItemController somewhere in the hierarchy; without one
            // GetComponentInChildren returns null and InitItem throws.
            newObject.GetComponentInChildren<ItemController>().InitItem();
            return newObject;
        }

        /// <summary>
        /// Records the asset with the source prefab's name, its RegistrableIdentity GUID (null when
        /// the prefab has none), the ground position and the prefab's own local rotation and scale,
        /// not those of the spawned object. AddObject comes last, after the panel, click handler,
        /// descriptors and special components are attached.
        /// </summary>
        private int CreateAsset(TMItemType itemType, GameObject prefabBase, GameObject panelPrefab, GameObject newObject, Vector3 ground)
        {
            var registrableIdentity = prefabBase.GetComponentInChildren<RegistrableIdentity>();
            int id = assetManager[itemType].AddOrModify(prefabBase.name, registrableIdentity?.GUID, ground, prefabBase.transform.localRotation.eulerAngles,
                prefabBase.transform.localScale);
            AddOptionsPanel(panelPrefab, id, newObject.transform);
            newObject.AddComponent<ShowOptionsPanelOnClick>();
            InstantiateDescriptors(newObject);
            var specialComponents = newObject.GetComponentInChildren<TMSpecialComponents>();
            specialComponents?.AddComponents();
            assetManager[itemType].AddObject(newObject);
            return id;
        }
        
        /// <summary>
        /// Runs the Simulation-mode creator template once for each distinct GameObject that
        /// matters: the root plus every object holding a MaterialDescriptor or
        /// OffsetTextureDescriptor.
        /// </summary>
        private void InstantiateDescriptors(GameObject go)
        {
            var goLevels = new List<GameObject>();
         
            // Always the root
            goLevels.Add(go);
            
            // GetComponentsInChildren includes the object's own components and skips inactive
            // children. The Contains checks keep an object from being processed twice, so a root
            // with child A holding a MaterialDescriptor and child B holding both descriptors
            // yields [root, A, B] and three calls.
            foreach (var componentsInChild in go.GetComponentsInChildren<MaterialDescriptor>())
            {
                if (!goLevels.Contains(componentsInChild.gameObject))
                {
                    goLevels.Add(componentsInChild.gameObject);
                }
            }

            foreach (var componentsInChild in go.GetComponentsInChildren<OffsetTextureDescriptor>())
            {
                if (!goLevels.Contains(componentsInChild.gameObject))
                {
                    goLevels.Add(componentsInChild.gameObject);
                }
            }
            
            foreach (var g in goLevels)
            {
                CreatorTemplates.Instantiate(g, Mode.Simulation);
            }
        }

        /// <summary>
        /// The panel is instantiated through the Zenject container so its injections are resolved,
        /// then parented under the item and named after the template plus the item id, so a
        /// template "Panel" with id 3 becomes "Panel_3". SetParent keeps world position, so the
        /// localPosition assignment that follows is what places the panel at OptionsPanelOffset
        /// relative to the item.
        /// </summary>
        private void AddOptionsPanel(GameObject panelTemplate, int id, Transform parent)
        {
            var uiObject = container.InstantiatePrefab(panelTemplate);
            uiObject.transform.SetParent(parent);
            uiObject.transform.localPosition = OptionsPanelOffset;
            uiObject.name = $"{panelTemplate.name}_{id}";
        }

        /// <summary>
        /// Creates from a prefab object that is already loaded and places it in world space.
        /// </summary>
        private GameObject InstantiateTMObject(GameObject prefab, Vector3 pos, Quaternion q)
        {
            var newObject = gameObjectCreationService.Create(prefab);
            newObject.transform.SetPositionAndRotation(pos, q);
            return newObject;
        }
        
        /// <summary>
        /// Loads by name through GetEntity. The callback assigns go through
        /// OnPrefabLoadedFromBundle, and the positioning below relies on that assignment having
        /// happened by the time GetEntity returns.
        /// </summary>
        private GameObject InstantiateTMObject(string prefabName, Vector3 pos, Quaternion q)
        {
            GameObject go = null;
            
            gameObjectCreationService.GetEntity(prefabName, loadedPrefab =>
            {
               OnPrefabLoadedFromBundle(loadedPrefab, out go);
            });

            go.transform.SetPositionAndRotation(pos, q);
            return go;
        }
        
        public void OnPrefabLoadedFromBundle(GameObject loadedPrefab, out GameObject go)
        {
            go = gameObjectCreationService.Create(loadedPrefab);
        }

        /// <summary>
        /// Rebuilds every item of the current exercise in this order. Unlike CreateItem it adds no
        /// new records: each object is named with its saved Id and the saved entry is passed to the
        /// controller's Restore.
        /// </summary>
        public void Restore()
        {
            RestoreSpawnPoints();
            RestoreTriggers();
            RestoreAssets();
            RestorePallets();
            RestoreLogSimAssets();
        }

        private void RestoreSpawnPoints()
        {
            List<TMSpawnPoint> spawnPoints = tmGlobalService.Exercise.TrainingManagerExercise.SpawnPoints;
            GameObject spawnPrefab = spawnPointPrefab.gameObject;
            for (int i = 0; i < spawnPoints.Count; i++)
            {
                var newObject = InstantiateTMObject(spawnPrefab, spawnPoints[i].Position, Quaternion.Euler(
                    spawnPoints[i].Angle));
                newObject.name = $"{spawnPrefab.name}_{spawnPoints[i].Id}";
                var spawnController = newObject.GetComponent<SpawnPointController>();
                // When the controller is missing, the object is still left in the scene but is
                // only logged and never handed to the manager.
                if (ObjectUtil.IsNotNull(spawnController))
                {
                    spawnController.Restore(spawnPoints[i]);
                    tmGlobalService.TMSpawnPointsManager.AddObject(newObject);
                }
                else
                {
                    Debug.LogError("Could not find ItemController for " + spawnPoints[i].Name);
                }
            }
        }

        private void RestoreTriggers()
        {
            List<TMTrigger> triggers = tmGlobalService.Exercise.TrainingManagerExercise.Triggers;
            GameObject triggerPrefabGo = triggerPrefab.gameObject;
            for (int i = 0; i < triggers.Count; i++)
            {
                var newObject = InstantiateTMObject(triggerPrefabGo, triggers[i].Position, Quaternion.Euler(
                    triggers[i].Angle));
                newObject.name = $"{triggerPrefabGo.name}_{triggers[i].Id}";
                var triggerController = newObject.GetComponent<TriggerController>();
                if (ObjectUtil.IsNotNull(triggerController))
                {
                    triggerController.Restore(triggers[i]);
                    tmGlobalService.TMTriggersManager.AddObject(newObject);
                }
                else
                {
                    Debug.LogError("Could not find ItemController for " + triggers[i].Name);
                }
            }
        }
        
        private void RestorePallets()
        {
            List<TMPallet> pallets = tmGlobalService.Exercise.TrainingManagerExercise.Pallets;
            var palletPrefabGo = palletPrefab.gameObject;

            foreach (var tmPallet in pallets)
            {
                var newObject = InstantiateTMObject(palletPrefabGo, tmPallet.Position, Quaternion.Euler(
                    tmPallet.Angle));
                newObject.name = $"{palletPrefabGo.name}_{tmPallet.Id}";
                TMPalletController palletController = newObject.GetComponent<TMPalletController>();
                if (palletController != null)
                {
                    palletController.Restore(tmPallet);
                    tmGlobalService.TMPalletsManager.AddObject(newObject);
                }
                else
                {
                    Debug.LogError("Could not find ItemController for " + tmPallet.Name);
                }
            }
        }
        
        private void RestoreAssets()
        {
            List<TMAsset> assets = tmGlobalService.Exercise.TrainingManagerExercise.Assets;
            for (int i = 0; i < assets.Count; i++)
            {
                var newObject = InstantiateTMObject(assets[i].Prefab, assets[i].Position, Quaternion.Euler(
                    assets[i].Angle));
                newObject.name = $"{assets[i].Prefab}_{assets[i].Id}";
                // Indications are stored among the assets and told apart only by the
                // "TM_Indication" tag on the spawned root, which picks the indication panel
                // instead of the asset panel.
                GameObject assetPanel = newObject.CompareTag("TM_Indication") ? indicationsPanelPrefab.gameObject : assetsPanelPrefab.gameObject;
                // The panel is attached before the controller check, so it stays on the object
                // even when the controller is missing.
                AddOptionsPanel(assetPanel, assets[i].Id, newObject.transform);
                var assetController = newObject.GetComponentInChildren<AssetController>();
                if (ObjectUtil.IsNotNull(assetController))
                {
                    // This is the same decoration that CreateAsset applies, but here AddObject
                    // runs before the click handler, descriptors and special components are added.
                    assetController.Restore(assets[i]);
                    tmGlobalService.TMAssetsManager.AddObject(newObject);
                    newObject.AddComponent<ShowOptionsPanelOnClick>();
                    InstantiateDescriptors(newObject);
                    var specialComponents = newObject.GetComponentInChildren<TMSpecialComponents>();
                    specialComponents?.AddComponents();
                }
                else
                {
                    Debug.LogError("Could not find ItemController for " + assets[i].Name);
                }
            }
        }

        private void RestoreLogSimAssets()
        {
            List<TMLogSimAsset> assets = tmGlobalService.Exercise.TrainingManagerExercise.LogSimAssets;
            for (int i = 0; i < assets.Count; i++)
            {
                // Mirrors RestoreAssets with the log-sim panel and controller, with no tag check.
                var newObject = InstantiateTMObject(assets[i].Prefab, assets[i].Position, Quaternion.Euler( assets[i].Angle));
                newObject.name = $"{assets[i].Prefab}_{assets[i].Id}";
                GameObject assetPanel = logSimAssetsPanelPrefab.gameObject;
                AddOptionsPanel(assetPanel, assets[i].Id, newObject.transform);
                var assetController = newObject.GetComponentInChildren<LogSimAssetController>();
                if (ObjectUtil.IsNotNull(assetController))
                {
                    assetController.Restore(assets[i]);
                    tmGlobalService.TMLogSimAssetsManager.AddObject(newObject);
                    newObject.AddComponent<ShowOptionsPanelOnClick>();
                    InstantiateDescriptors(newObject);
                    var specialComponents = newObject.GetComponentInChildren<TMSpecialComponents>();
                    specialComponents?.AddComponents();
                }
                else
                {
                    Debug.LogError("Could not find ItemController for " + assets[i].Name);
                }
            }
        }

        /// <summary>
        /// Returns the serialized object for a type; Indication has no case and falls to the
        /// default, throwing ArgumentOutOfRangeException, while None yields null.
        /// </summary>
        public GameObject GetPrefab(TMItemType type)
        {
            switch (type)
            {
                case TMItemType.SpawnPoint: 
                    return spawnPointPrefab.gameObject;
                case TMItemType.Asset:
                    return assetsPanelPrefab.gameObject;
                case TMItemType.LogSimAsset:
                    return logSimAssetsPanelPrefab.gameObject;
                case TMItemType.Trigger: 
                    return triggerPrefab.gameObject;
                case TMItemType.Pallet: 
                    return palletPrefab.gameObject;
                case TMItemType.None:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
