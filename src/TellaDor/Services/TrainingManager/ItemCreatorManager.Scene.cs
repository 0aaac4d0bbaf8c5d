/*
 * Sets the item creator's six prefab fields in one call, covering the spawn point, trigger and
 * pallet prefabs and the asset, indication and LogSim asset panels. Each argument overwrites its
 * field, null included.
 */
using UnityEngine;

namespace TellaDor.Services.TrainingManager
{
    public partial class ItemCreatorManager
    {
        public Vector3 OptionsPanelOffset = new Vector3(0f, 2.5f, 0f);

        // The scene file's part: the prefabs it gives the serialized fields.
        public void Assign(SpawnPointController spawnPoint, TriggerController trigger, GameObject pallet, AssetController assetsPanel,
            IndicationController indicationsPanel, LogSimAssetController logSimAssetsPanel)
        {
            spawnPointPrefab = spawnPoint;
            triggerPrefab = trigger;
            palletPrefab = pallet;
            assetsPanelPrefab = assetsPanel;
            indicationsPanelPrefab = indicationsPanel;
            logSimAssetsPanelPrefab = logSimAssetsPanel;
        }
    }
}
