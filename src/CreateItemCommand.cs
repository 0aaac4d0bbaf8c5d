/*
 * Undoable command that places an item. The first Execute creates it through the scene service at
 * the prefab's own rotation. Undo hides it and removes it from the XML, and a later Execute shows
 * it again and adds it back. Clear disposes of the item for good.
 */
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using TMCommand;
using UnityEngine;
using Zenject;

public partial class CreateItemCommand : ITMCommand
{
    private GameObject item;
    private readonly GameObject basePrefab;
    private readonly TMItemType type;
    private ITrainingManagerEditorSceneService tmSceneService;
    private ItemController itemController;
    public CreateItemCommand(GameObject prefab, TMItemType type, Vector3 position, ITrainingManagerEditorSceneService tmSceneService)
    {
        basePrefab = prefab;
        this.type = type;
        this.position = position;
        this.tmSceneService = tmSceneService;
    }

    public void Execute()
    {
        if (item == null)
        {
            // Only the first run creates an object; later runs reuse the same one, so undo and
            // redo keep a single instance.
            item = tmSceneService.CreateItem(basePrefab, type, position, basePrefab.transform.rotation);
            itemController = item.GetComponentInChildren<ItemController>();
            if (itemController == null)
            {
                Debug.LogError("Could not find ItemController for the created item");
                return;
            }
        }
        else
        {
            // An item that is already active is left alone, so repeated Execute calls don't add it
            // to the XML twice.
            if (!item.activeSelf)
            {
                item.SetActive(true);
                if (itemController != null)
                {
                    itemController.AddItemToXML();
                }
            }
        }
    }

    public void Undo()
    {
        item.SetActive(false);
        if (itemController != null)
        {
            itemController.DeleteItemFromXML();
        }
    }

    public void Clear()
    {
        // Without a controller the GameObject is destroyed directly; otherwise the controller
        // refreshes its values before deleting and destroying the item.
        if (itemController == null)
        {
            Object.Destroy(item);
            return;
        }
        itemController.UpdateValues();
        itemController.DeleteAndDestroyItem();
    }
}
