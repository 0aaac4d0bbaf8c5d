using System;
using System.Collections.Generic;
using TrainingManager;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TellaDor.Services.TrainingManager
{
    public class SpawnPointController : ItemController { public void Restore(TMSpawnPoint record) => Record = record; }
    public class TriggerController : ItemController { public void Restore(TMTrigger record) => Record = record; }
    public class TMPalletController : ItemController { public void Restore(TMPallet record) => Record = record; }

    // The options panel of a placed asset; it controls the asset it hangs under.
    public class AssetController : ItemController { public void Restore(TMAsset record) => Record = record; }
    public class IndicationController : AssetController { }
    public class LogSimAssetController : ItemController { public void Restore(TMLogSimAsset record) => Record = record; }

    // A click on the placed item shows or hides its options panel.
    public class ShowOptionsPanelOnClick : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            foreach (var panel in GetComponentsInChildren<ItemController>(true))
                if (panel.gameObject != gameObject) panel.gameObject.SetActive(!panel.gameObject.activeSelf);
        }
    }

    // Components (by type name) an asset needs only while it is edited in the training manager.
    public class TMSpecialComponents : MonoBehaviour
    {
        public List<string> components = new List<string>();

        public void AddComponents()
        {
            foreach (var n in components)
            {
                var type = Type.GetType(n);
                if (type == null) Debug.LogError("Unknown special component " + n);
                else if (gameObject.GetComponent(type) == null) gameObject.AddComponent(type);
            }
        }
    }
}
