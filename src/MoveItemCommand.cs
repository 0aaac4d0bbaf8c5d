/*
 * Undoable move of an item. Execute and Undo set the world position to the new or the original
 * value, then call the controller's MoveItem.
 */
using TellaDor.Services.TrainingManager;
using TMCommand;
using UnityEngine;

public partial class MoveItemCommand : ITMCommand
{
    private GameObject targetObject;
    private ItemController itemController ;
    public MoveItemCommand(GameObject targetObject, Vector3 originalPosition, Vector3 newPosition)
    {
        this.targetObject = targetObject;
        this.originalPosition = originalPosition;
        this.newPosition = newPosition;
        // The controller is looked up once, on the object or its children; if none is found, only
        // the transform moves.
        itemController = targetObject.GetComponentInChildren<ItemController>();
    }

    public void Execute()
    {
        targetObject.transform.position = newPosition;
        if(itemController != null)
        {
            itemController.MoveItem();
        }
    }

    public void Undo()
    {
        targetObject.transform.position = originalPosition;
        if (itemController != null)
        {
            targetObject.GetComponentInChildren<ItemController>().MoveItem();
        }
    }

    public void Clear()
    {
    }
}
