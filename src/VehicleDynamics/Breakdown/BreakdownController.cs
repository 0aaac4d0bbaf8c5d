/*
 * Tracks a vehicle's faults: a Breakdown names one, and the controller keeps the active ones in a
 * list and raises events as that list changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VehicleDynamics.Breakdown
{
    public class Breakdown
    {
        public int Id;
        public string Name;
        public string LocutionKey;

        public Breakdown(int id, string name, string locutionKey = null)
        {
            Id = id;
            Name = name;
            // A null key falls back to the name, so new Breakdown(3, "Flat") gets the key "Flat".
            LocutionKey = locutionKey ?? name;
        }

        public override string ToString() => Name;
    }

    // The vehicle's active breakdowns: Break adds one (OnBrokendown), Repair removes one, and OnRepairedAll fires
    // when the last one is repaired.
    public class BreakdownController : MonoBehaviour, IBreakdownController
    {
        readonly List<Breakdown> active = new List<Breakdown>();
        public event Action<Breakdown> OnBrokendown;
        public event Action OnRepairedAll;

        public IReadOnlyList<Breakdown> Active => active;
        public bool IsBrokenDown => active.Count > 0;

        public void Break(Breakdown breakdown)
        {
            // Breakdown does not override Equals, so this matches the same object: breaking it
            // twice adds and signals once, yet two objects with equal Id both stay.
            if (active.Contains(breakdown)) return;
            active.Add(breakdown);
            OnBrokendown?.Invoke(breakdown);
        }

        public void Repair(Breakdown breakdown)
        {
            // Repairing a breakdown that is not active does nothing.
            if (active.Remove(breakdown) && active.Count == 0) OnRepairedAll?.Invoke();
        }
    }
}
