/*
 * Read-only contracts for a vehicle's interior parts, and the enums they return; the
 * VehicleComponent classes implement them, mostly from the vehicle's data bus.
 */
using System;
using UnityEngine;

namespace VehicleDynamics
{
    /// <summary>
    /// IgnitionController casts the key value 0, 1 or 2 to this enum, so the order Off, On, Ignite
    /// must stay.
    /// </summary>
    public enum IgnitionState { Off, On, Ignite }
    /// <summary>
    /// VehicleGearbox casts the bus's gearbox mode to this enum, so M is 0 through L at 5, and
    /// reordering changes what each number means.
    /// </summary>
    public enum GearboxAutomaticGear { M, P, R, N, D, L }

    public interface IEngine { bool IsWorking(); }
    public interface IGearbox { int Gear(); bool IsAutomatic(); GearboxAutomaticGear GetAutomaticMode(); }
    /// <summary>
    /// Lifter implements both IFork and ILifter, with Lift equal to LiftValue.
    /// </summary>
    public interface IFork { float Lift { get; } }
    public interface ILifter { float LiftValue { get; } float NormalizedLiftValue { get; } float MassLoaded { get; } }
    public interface IDumper { float DumpPosition { get; } }
    public interface IExcavator { float ArmPosition { get; } Quaternion SwingLocalRotation { get; } }
    public interface ITracks { bool AreTracksMoving(); }
    public interface ISteer { float NormalizedSteer { get; } }
    public interface IVehicleBrakes { bool HandBrakeEngaged { get; } float NormalizedHandBrakeTorque { get; } float NormalizedBrake { get; } }
    public interface IThrotle { float NormalizedThrotle { get; } }
    public interface IVehicleInput { float Throttle(); float Brake(); float Steer(); bool IsHandbrake(); }
    public interface IFuelTank { event Action OnReserve; float Level { get; } float Capacity { get; } bool InReserve { get; } }

    public interface ICargo
    {
        event Action OnLoadChanged;
        float LoadWeight { get; }
        float FillLevel();
        Cargo.LoadPosition LongitudinalPosition { get; }
        Cargo.LoadPosition LateralPosition { get; }
        Cargo.LoadPosition VerticalPosition { get; }
        void SetLoadPercentage(float percentage);
    }

    public interface IIgnitionController { event Action<IgnitionState> OnStatusChanged; IgnitionState State { get; } }
}
