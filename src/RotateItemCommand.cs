/*
 * Undoable rotation of an item. Execute and Undo set the target's world rotation to the new or the
 * original value, then call the controller's RotateItem.
 */
using TMCommand;
using UnityEngine;
using Zenject;

public partial class RotateItemCommand : ITMCommand
{
    private GameObject targetObject;
    private ItemController itemController;
    public RotateItemCommand(GameObject gameObject, Quaternion originalRotation, Quaternion newRotation)
    {
        targetObject = gameObject;
        this.originalRotation = originalRotation;
        this.newRotation = newRotation;
        itemController = targetObject.GetComponentInChildren<ItemController>();
        // A missing controller is only logged at info level, not as an error; the rotation still
        // applies to the transform.
        if(itemController == null)
        {
            Debug.Log("Could not find target object's ItemController");
        }
    }

    public void Execute()
    {
        targetObject.transform.rotation = newRotation;
        if(itemController != null)
        {
            itemController.RotateItem();
        }
    }

    public void Undo()
    {
        targetObject.transform.rotation = originalRotation;
        if(itemController != null)
        {
            itemController.RotateItem();
        }
    }

    public void Clear()
    {
    }
}
