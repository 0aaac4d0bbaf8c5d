/*
 * Maps traffic vehicle ids to lane categories and box sizes, and builds bare traffic vehicle
 * objects from them through a deferred queue. Create only records the request. The next Tick, run
 * by Zenject each frame, snapshots and empties the queue, then builds each vehicle and hands it to
 * its callback, so a request made inside a callback waits for the following tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace VehicleFactory
{
    // The traffic's vehicle models: their ids, lane vehicle type and size (width, height, length).
    public static class TrafficVehicleInfo
    {
        public enum Id { Car, Van, Truck, Bus, Ambulance, Police, FireTruck, Train, CRV, Mixta3CX, Bus_BRT }

        public static bool IsEmergency(Id id) => id == Id.Ambulance || id == Id.Police || id == Id.FireTruck;

        /// <summary>
        /// The checks run in order: Train and Bus get their own categories, Truck, FireTruck and
        /// Mixta3CX are Heavy, Van and Ambulance are Medium, and every other id, Car, Police, CRV
        /// and Bus_BRT, is Light.
        /// </summary>
        public static TSLaneInfo.VehicleType LaneType(Id id) =>
            id == Id.Train ? TSLaneInfo.VehicleType.Train : id == Id.Bus ? TSLaneInfo.VehicleType.Bus :
            id == Id.Truck || id == Id.FireTruck || id == Id.Mixta3CX ? TSLaneInfo.VehicleType.Heavy :
            id == Id.Van || id == Id.Ambulance ? TSLaneInfo.VehicleType.Medium : TSLaneInfo.VehicleType.Light;

        /// <summary>
        /// Train and Bus have their own sizes; every other id takes its lane category's size, so
        /// Police, being Light, gets 1.8×1.5×4.5.
        /// </summary>
        public static Vector3 Size(Id id) =>
            id == Id.Train ? new Vector3(3f, 4f, 60f) : id == Id.Bus ? new Vector3(2.5f, 3.2f, 12f) :
            LaneType(id) == TSLaneInfo.VehicleType.Heavy ? new Vector3(2.5f, 3.5f, 9f) : LaneType(id) == TSLaneInfo.VehicleType.Medium ? new Vector3(2f, 2.5f, 6f) : new Vector3(1.8f, 1.5f, 4.5f);
    }

    public interface ITrafficVehicleFactoryService
    {
        void Create(TrafficVehicleInfo.Id id, Action<GameObject> onCreated);
    }

    // Builds traffic vehicles (AI car, navigation, simple car, type, exhaust, body collider) as the assets load: each request
    // is answered in the next frame.
    public class TrafficVehicleFactoryService : ITrafficVehicleFactoryService, ITickable
    {
        readonly List<(TrafficVehicleInfo.Id, Action<GameObject>)> pending = new List<(TrafficVehicleInfo.Id, Action<GameObject>)>();
        int made;

        public void Create(TrafficVehicleInfo.Id id, Action<GameObject> onCreated) => pending.Add((id, onCreated));

        public void Tick()
        {
            // Copying first means a callback that calls Create adds to the cleared list, not to
            // the one being enumerated.
            var now = pending.ToArray();
            pending.Clear();
            foreach (var (id, onCreated) in now) onCreated?.Invoke(Build(id));
        }

        GameObject Build(TrafficVehicleInfo.Id id)
        {
            // The per-service counter keeps names unique, e.g. Car_1 then Van_2.
            var go = new GameObject($"{id}_{++made}");
            Vector3 size = TrafficVehicleInfo.Size(id);
            go.AddComponent<TSNavigation>().CarOcupationLenght = size.z;
            go.AddComponent<JALTALORTrafficSimpleCar>();
            var ai = go.AddComponent<JALTALORTrafficAI>();
            ai.myVehicleType = TrafficVehicleInfo.LaneType(id);
            ai.carDepth = size.z;
            ai.carHeight = size.y;
            go.AddComponent<TrafficVehicleType>().VehicleInfo = id;
            go.AddComponent<TrafficParticleEmmiter>();
            var body = go.AddComponent<BoxCollider>();
            body.size = size;
            // Raises the box by half its height so its bottom sits at the object's origin.
            body.center = new Vector3(0f, size.y * 0.5f, 0f);
            if (id == TrafficVehicleInfo.Id.Train) new GameObject("Wagons").AddComponent<TellaDor.Graphics.MaterialDescriptor>().transform.SetParent(go.transform, false);
            return go;
        }
    }
}
