/*
 * Undoable scaling of an item. Execute and Undo set the target's local scale to the new or the
 * original value, then call the controller's ScaleItem.
 */
using TellaDor.Services.TrainingManager;
using TMCommand;
using UnityEngine;

public partial class ScaleItemCommand : ITMCommand
{
    private GameObject targetObject;
    private ItemController itemController;
    public ScaleItemCommand(GameObject targetObject, Vector3 originalScale, Vector3 newScale)
    {
        this.targetObject = targetObject;
        this.originalScale = originalScale;
        this.newScale = newScale;
        // The parent chain, starting at the object itself, is searched first, so a scaled child
        // part still finds its item's controller. Children are tried only if that search finds
        // nothing.
        itemController = targetObject.GetComponentInParent<ItemController>();
        if(itemController == null)
        {
            itemController = targetObject.GetComponentInChildren<ItemController>();
            if (itemController == null)
            {
                Debug.LogError("Could not find target object's ItemController");
            }
        }
    }

    public void Execute()
    {
        targetObject.transform.localScale = newScale;
        if (itemController != null)
        {
            itemController.ScaleItem();
        }
    }

    public void Undo()
    {
        targetObject.transform.localScale = originalScale;
        if (itemController != null)
        {
            itemController.ScaleItem();
        }
    }

    public void Clear()
    {
    }
}
