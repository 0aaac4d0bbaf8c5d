/*
 * Lets the user's vehicle pass through terrain at a hole. While any collider on the P_UserVehicle
 * layer is inside this trigger, every listed TerrainCollider is disabled, and they are enabled
 * again once the last one leaves. A set tracks which vehicle colliders are inside. A completed
 * vehicle spawn re-enables the terrain and empties the set, discarding any stale entries.
 */
using System.Collections.Generic;
using UnityEngine;
using VehicleDynamics;
using Zenject;

public class MicrosplatEnterHole : MonoBehaviour
{
    public List<TerrainCollider> tColliders;

    private HashSet<Collider> vehicleCollidersInside;
    private int vehicleLayer;

    private IVehicleService _vehicleService;

    void Start()
    {
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("P_Traffic"), LayerMask.NameToLayer("P_GroundTerrain"));
        vehicleCollidersInside = new HashSet<Collider>();
        vehicleLayer = LayerMask.NameToLayer("P_UserVehicle");
    }

    [Inject]
    void OnInject(IVehicleService vehicleService)
    {
        _vehicleService = vehicleService;
        _vehicleService.OnCompletedSpawn += OnCompletedSpawn;
    }

    void OnCompletedSpawn()
    {
        SetColliders(true);
        vehicleCollidersInside.Clear();
    }

    void OnTriggerEnter(Collider c)
    {
        if (c.gameObject.layer == vehicleLayer)
        {
            SetColliders(false);
            vehicleCollidersInside.Add(c);
        }
    }

    void OnTriggerExit(Collider c)
    {
        if (c.gameObject.layer == vehicleLayer)
        {
            // Re-enables the terrain only if the leaving collider was tracked and was the last
            // one. For example, if two wheels enter and one leaves, the terrain stays off; when
            // the second leaves, it comes back on.
            if (vehicleCollidersInside.Remove(c) && vehicleCollidersInside.Count == 0)
            {
                SetColliders(true);
            }
        }
    }

    void SetColliders(bool set)
    {
        foreach (TerrainCollider t in tColliders)
        {
            t.enabled = set;
        }
    }

    void OnDestroy()
    {
        vehicleCollidersInside.Clear();
        vehicleCollidersInside = null;
        _vehicleService.OnCompletedSpawn -= OnCompletedSpawn;
    }
}
