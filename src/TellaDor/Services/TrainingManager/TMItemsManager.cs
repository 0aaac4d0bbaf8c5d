/*
 * Keeps the editor's items of each kind. A generic manager reads the record list through a
 * delegate, gives each new record the next free id and binds the controllers of placed objects to
 * records. Pallet and asset subclasses set their extra fields when a record is created.
 * AddOrModify must run before AddObject, because AddObject hands the last created record to any
 * controller without one and then forgets it.
 */
using System;
using System.Collections.Generic;
using TrainingManager;
using UnityEngine;

namespace TellaDor.Services.TrainingManager
{
    public enum TMItemType { None, SpawnPoint, Trigger, Asset, LogSimAsset, Indication, Pallet }

    public interface ITMItemsManager
    {
        void AddRecord(TMItem record);
        void RemoveRecord(TMItem record);
        void RemoveObject(GameObject item);
    }

    public interface IAssetManagerContainer
    {
        int AddOrModify(string prefabName, string guid, Vector3 pos, Vector3 angle, Vector3 scale);
        void AddObject(GameObject item);
    }

    // The editor's items of one kind: their records in the exercise list and their placed objects. Ids grow and are never
    // given twice, so an undone item keeps its own.
    public class TMItemsManager<T> : ITMItemsManager where T : TMItem, new()
    {
        /// <summary>
        /// This is a delegate rather than a list, so every access works on whatever list it returns
        /// at that moment.
        /// </summary>
        readonly Func<List<T>> records;
        int nextId = 1;
        T last;
        public readonly List<GameObject> Objects = new List<GameObject>();

        public TMItemsManager(Func<List<T>> records) { this.records = records; }

        public List<T> Records => records();

        protected T New(string name, Vector3 pos, Vector3 angle, Vector3 scale)
        {
            // Scanning the records first keeps ids above any loaded or re-added one. For example,
            // with nextId 3 and a record of id 7, the new record gets 8 and nextId becomes 9.
            // Removing a record never lowers nextId.
            foreach (var r in Records) nextId = Math.Max(nextId, r.Id + 1);
            last = new T { Id = nextId++, Name = name, Position = pos, Angle = angle, Scale = scale };
            Records.Add(last);
            return last;
        }

        public int AddOrModify(string name, Vector3 pos, Vector3 angle, Vector3 scale) => New(name, pos, angle, scale).Id;

        // Binds the object's controllers to the record just added (a restored controller already holds its own).
        public void AddObject(GameObject item)
        {
            Objects.Add(item);
            // A controller that already holds a record keeps it, and the others get last. That is
            // null if no record was created since the previous AddObject.
            foreach (var c in item.GetComponentsInChildren<ItemController>(true)) c.Bind(this, item, c.Record ?? last);
            last = null;
        }

        /// <summary>
        /// Records that are not of type T are ignored, and a record already in the list is not
        /// added twice.
        /// </summary>
        public void AddRecord(TMItem record) { if (record is T r && !Records.Contains(r)) Records.Add(r); }
        public void RemoveRecord(TMItem record) { if (record is T r) Records.Remove(r); }
        public void RemoveObject(GameObject item) => Objects.Remove(item);
    }

    public class TMPalletsManager : TMItemsManager<TMPallet>
    {
        public TMPalletsManager(Func<List<TMPallet>> records) : base(records) { }

        public int AddOrModify(string name, Vector3 pos, Vector3 angle, bool enabled)
        {
            // Pallets are always created with a scale of one.
            var p = New(name, pos, angle, Vector3.one);
            p.Enabled = enabled;
            return p.Id;
        }
    }

    public class TMAssetsManager<T> : TMItemsManager<T>, IAssetManagerContainer where T : TMAsset, new()
    {
        public TMAssetsManager(Func<List<T>> records) : base(records) { }

        public int AddOrModify(string prefabName, string guid, Vector3 pos, Vector3 angle, Vector3 scale)
        {
            var a = New(prefabName, pos, angle, scale);
            // Name and Prefab both get prefabName.
            a.Prefab = prefabName;
            a.Guid = guid;
            return a.Id;
        }
    }
}
