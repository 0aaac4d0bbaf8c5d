using System;
using UnityEngine;
using VehiclePhysics;

namespace VehicleDynamics
{
    // Base of the interior parts: each reads its value from the vehicle's data bus, transforms or rigidbody.
    public abstract class VehicleComponent : MonoBehaviour
    {
        VehicleBase vehicleBase;
        VehicleModel model;
        protected VehicleBase Vehicle => vehicleBase != null ? vehicleBase : (vehicleBase = GetComponentInParent<VehicleBase>());
        protected VehicleModel Model => model != null ? model : (model = GetComponentInParent<VehicleModel>());
        protected VehiclePartsInfo Info => Model?.Parts;
        protected int Read(Channel channel, int id) => Vehicle != null ? Vehicle.data.Get(channel, id) : 0;
        protected float Pedal(int id) => Mathf.Clamp01(Read(Channel.Input, id) / 10000f);

        // The moving part of a machine: a child transform (of the vehicle or of another part), created if missing.
        protected Transform Part(string name, Transform parent = null) => TransformUtils.AddTransformTo(parent != null ? parent : transform, name);
    }

    public class VehicleEngine : VehicleComponent, IEngine
    {
        public bool IsWorking() => Read(Channel.Vehicle, VehicleData.EngineState) > 0;
    }

    public class VehicleGearbox : VehicleComponent, IGearbox
    {
        public int Gear() => Read(Channel.Vehicle, VehicleData.GearboxGear);
        public bool IsAutomatic() => Vehicle is VPVehicleController vp ? vp.gearbox.type == Gearbox.Type.Automatic : Info?.SerializedSettings.automatic ?? false;
        public GearboxAutomaticGear GetAutomaticMode() => (GearboxAutomaticGear)Read(Channel.Vehicle, VehicleData.GearboxMode);
    }

    public class VehicleSteer : VehicleComponent, ISteer
    {
        public float NormalizedSteer => Mathf.Clamp(Read(Channel.Input, InputData.Steer) / 10000f, -1f, 1f);
    }

    public class VehicleBrakes : VehicleComponent, IVehicleBrakes
    {
        public bool HandBrakeEngaged => Read(Channel.Input, InputData.Handbrake) > 0;
        public float NormalizedHandBrakeTorque => Pedal(InputData.Handbrake);
        public float NormalizedBrake => Pedal(InputData.Brake);
    }

    public class VehicleThrottle : VehicleComponent, IThrotle
    {
        public float NormalizedThrotle => Pedal(InputData.Throttle);
    }

    public class VehicleInputReader : VehicleComponent, IVehicleInput
    {
        public float Throttle() => Pedal(InputData.Throttle);
        public float Brake() => Pedal(InputData.Brake);
        public float Steer() => Mathf.Clamp(Read(Channel.Input, InputData.Steer) / 10000f, -1f, 1f);
        public bool IsHandbrake() => Read(Channel.Input, InputData.Handbrake) > 0;
    }

    // The key position on the input channel: 0 off, 1 on, 2 ignite (starter). A change raises OnStatusChanged.
    public class IgnitionController : VehicleComponent, IIgnitionController
    {
        public event Action<IgnitionState> OnStatusChanged;
        public IgnitionState State { get; private set; }

        void Update()
        {
            var state = (IgnitionState)Mathf.Clamp(Read(Channel.Input, InputData.Key), 0, 2);
            if (state == State) return;
            State = state;
            OnStatusChanged?.Invoke(state);
        }
    }

    // Fuel on the data bus (litres x 1000); OnReserve fires once each time the level drops under the reserve.
    public class FuelTank : VehicleComponent, IFuelTank
    {
        public float reserveFraction = 0.1f;
        public event Action OnReserve;
        public float Capacity => Info?.SerializedSettings.fuelCapacity ?? 60f;
        public float Level => Read(Channel.Vehicle, VehicleData.Fuel) / 1000f;
        public bool InReserve { get; private set; }

        void Start() { if (Vehicle != null && Level == 0f) Vehicle.data.Set(Channel.Vehicle, VehicleData.Fuel, Mathf.RoundToInt(Capacity * 1000f)); }

        void Update()
        {
            bool reserve = Level < Capacity * reserveFraction;
            if (reserve && !InReserve) OnReserve?.Invoke();
            InReserve = reserve;
        }
    }

    // Fork carriage: lift height is the "Forks" child's local height above its rest position.
    public class Lifter : VehicleComponent, ILifter, IFork
    {
        void Awake() => Part("Forks");
        public float LiftValue => Part("Forks").localPosition.y;
        public float Lift => LiftValue;
        public float NormalizedLiftValue => Mathf.Clamp01(LiftValue / (Info?.SerializedSettings.maxLift ?? 3f));
        public float MassLoaded => Model?.GetInteriorComponent<ICargo>()?.LoadWeight ?? 0f;
    }

    // Dump body: position 0..1 from the "DumpBody" child's tilt (local x rotation) over maxAngle degrees.
    public class Dumper : VehicleComponent, IDumper
    {
        public float maxAngle = 50f;
        void Awake() => Part("DumpBody");
        public float DumpPosition => Mathf.Clamp01(Mathf.Abs(Mathf.DeltaAngle(0f, Part("DumpBody").localEulerAngles.x)) / maxAngle);
    }

    // Excavator: the "Swing" child turns the cabin; the "Arm" child under it lifts the arm (0..1 over maxArmAngle).
    public class Excavator : VehicleComponent, IExcavator
    {
        public float maxArmAngle = 60f;
        Transform Swing => Part("Swing");
        void Awake() => Part("Arm", Swing);
        public Quaternion SwingLocalRotation => Swing.localRotation;
        public float ArmPosition => Mathf.Clamp01(Mathf.Abs(Mathf.DeltaAngle(0f, Part("Arm", Swing).localEulerAngles.x)) / maxArmAngle);
    }

    // Tracks move when any VP wheel (track roller) turns.
    public class Tracks : VehicleComponent, ITracks
    {
        public float threshold = 0.1f;
        public bool AreTracksMoving()
        {
            if (Vehicle == null) return false;
            foreach (var w in Vehicle.wheelState) if (Mathf.Abs(w.angularVelocity) > threshold) return true;
            return false;
        }
    }
}
