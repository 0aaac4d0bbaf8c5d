using TellaDor.Services.TrainingManager;
using TrainingManager;
using UnityEngine;

// Keeps a placed editor item and its record in the exercise XML in step. It may sit on the item or on its options panel;
// Item is the placed object the manager holds.
public class ItemController : MonoBehaviour
{
    public TMItem Record { get; protected set; }
    public GameObject Item { get; private set; }
    ITMItemsManager manager;

    public void Bind(ITMItemsManager itemsManager, GameObject item, TMItem record)
    {
        manager = itemsManager;
        Item = item;
        if (record != null) Record = record;
    }

    Transform Root => (Item != null ? Item : gameObject).transform;

    public void InitItem()
    {
        if (Record == null) Debug.LogError("No exercise record for " + name);
        else Record.Name = Root.name;
    }

    public void AddItemToXML() => manager?.AddRecord(Record);
    public void DeleteItemFromXML() => manager?.RemoveRecord(Record);
    public void MoveItem() { if (Record != null) Record.Position = Root.position; }
    public void RotateItem() { if (Record != null) Record.Angle = Root.eulerAngles; }
    public void ScaleItem() { if (Record != null) Record.Scale = Root.localScale; }
    public void UpdateValues() { MoveItem(); RotateItem(); ScaleItem(); }

    public void DeleteAndDestroyItem()
    {
        DeleteItemFromXML();
        manager?.RemoveObject(Root.gameObject);
        Destroy(Root.gameObject);
    }
}
