// Stand-in for Edy's vehicle physics (VehiclePhysics): the vehicle controller, its settings blocks and the input components.
using UnityEngine;

namespace VehiclePhysics
{
    public static class Gearbox
    {
        public enum Type { Manual, Automatic }
        public enum AutomaticGear { M, P, R, N, D, L }

        [System.Serializable]
        public class Settings
        {
            public Type type = Type.Manual;
            public bool autoShift;
            public bool parkRequiresStopAndBrakes = true;
        }
    }

    public static class Engine
    {
        public enum ClutchType { TorqueConverter, FrictionDisc }

        [System.Serializable]
        public class ClutchSettings { public ClutchType type = ClutchType.FrictionDisc; }
    }

    public static class Driveline
    {
        [System.Serializable]
        public class Settings { public int drivenAxles = 1; }
    }

    public static class SteeringAids
    {
        public enum LimitMode { Disabled, Custom }
        public enum HelpMode { Disabled, Enabled }

        [System.Serializable]
        public class Settings
        {
            public LimitMode limitMode;
            public HelpMode helpMode;
            public float limitProportionality = 1f;
            public float limitCustomSlip = 1f;
        }
    }

    public static class SpeedControl
    {
        [System.Serializable]
        public class Settings
        {
            public bool speedLimiter;
            public float speedLimit = 30f;
            public bool cruiseControl;
            public float cruiseSpeed;
            public float minSpeedForCC = 3f;
        }
    }

    public static class ElectricMotor
    {
        // Torque map: throttle (0..1) scales the drive torque; brake pedal pressure (0..100) scales the regenerative
        // torque; both fall off above the rated rpm. The efficiency factor is a constant.
        [System.Serializable]
        public class Settings
        {
            public float maxDriveTorque = 200f;
            public float maxRegenTorque = 100f;
            public float ratedRpm = 3000f;
            public float efficiency = 0.9f;

            public float GetElectricalTorque(float rpm, float throttlePosition, float brakePedalPressure)
            {
                float falloff = rpm > ratedRpm && rpm > 0 ? ratedRpm / rpm : 1f;
                return (throttlePosition * maxDriveTorque - brakePedalPressure * 0.01f * maxRegenTorque) * falloff;
            }

            public float GetEfficiencyFactor(float rpm) => efficiency;
        }
    }

    public class VPVehicleController : VehicleBase
    {
        public Gearbox.Settings gearbox = new Gearbox.Settings();
        public Engine.ClutchSettings clutch = new Engine.ClutchSettings();
        public Driveline.Settings driveline = new Driveline.Settings();
        public SteeringAids.Settings steeringAids = new SteeringAids.Settings();
        public SpeedControl.Settings speedControl = new SpeedControl.Settings();
    }

    public class VPStandardInput : VehicleBehaviour
    {
        public bool disableSteerInput, disableThrottleInput, disableBrakeInput, disableHandbrakeInput, disableClutchInput, disableGearShiftInputs;
    }

    public class VPDeviceInput : VehicleBehaviour { }

    public class VPVehicleToolkit : VehicleBehaviour
    {
        public bool setAutomaticGear = true;
        public Gearbox.AutomaticGear automaticGearMode = Gearbox.AutomaticGear.P;
    }
}
