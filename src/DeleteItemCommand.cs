/*
 * Undoable deletion that only hides the item and drops it from the XML, so Undo can show it again
 * and add it back; Clear does nothing.
 */
using TellaDor.Services.TrainingManager;
using TMCommand;
using UnityEngine;

public class DeleteItemCommand : ITMCommand
{
    private GameObject item;
    private ItemController itemController;

    public DeleteItemCommand(GameObject item)
    {
        this.item = item;
        // The search covers the item and its children. When no controller is found, the object is
        // still hidden and shown, but the XML is never touched.
        itemController = item.GetComponentInChildren<ItemController>();
        if (itemController == null)
        {
            Debug.LogError("Could not find ItemController for the target object");
        }
    }

    public void Execute()
    {
        item.SetActive(false);
        if(itemController != null)
        {
            itemController.DeleteItemFromXML();
        }
    }

    public void Undo()
    {
        item.SetActive(true);
        if(itemController != null)
        {
            itemController.AddItemToXML();   
        }
    }

    public void Clear()
    {
    }
}
