using System;
using UnityEngine;

namespace VehicleDynamics
{
    // The vehicle's load: weight up to the capacity, and where its centre sits in the load box (local offset,
    // compared to a third of the vehicle size on each axis).
    public class Cargo : VehicleComponent, ICargo
    {
        public enum LoadPosition { Middle, Inferior, Superior }

        public event Action OnLoadChanged;
        public Vector3 loadCenter;
        float weight;

        public float Capacity => Info?.SerializedSettings.cargoCapacity ?? 1000f;
        public float LoadWeight => weight;
        public float FillLevel() => Capacity > 0 ? weight / Capacity : 0f;

        public void SetLoad(float kilograms, Vector3 center)
        {
            weight = Mathf.Clamp(kilograms, 0f, Capacity);
            loadCenter = center;
            OnLoadChanged?.Invoke();
        }

        public void SetLoadPercentage(float percentage) => SetLoad(Capacity * percentage, loadCenter);

        Vector3 Size => Model?.size ?? Vector3.one;
        static LoadPosition Of(float offset, float extent) =>
            offset < -extent / 6f ? LoadPosition.Inferior : offset > extent / 6f ? LoadPosition.Superior : LoadPosition.Middle;

        public LoadPosition LongitudinalPosition => Of(loadCenter.z, Size.z);
        public LoadPosition LateralPosition => Of(loadCenter.x, Size.x);
        public LoadPosition VerticalPosition => Of(loadCenter.y, Size.y);
    }
}
