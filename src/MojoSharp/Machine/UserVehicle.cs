/*
 * Exposes the user's vehicle to scripts run by the virtual machine: each ClassMethod pops its
 * arguments from the shared Stack and pushes any result back onto it. Zenject supplies the
 * services after construction. Once the vehicle service reports the vehicle ready, the input
 * components and cargos are gathered for later calls. Reads go to the data bus or the telemetry
 * service. Work that touches scene objects is posted to the main thread, and queries that need an
 * answer block the VM thread until the posted action sets a flag. The Print methods dump bus or
 * telemetry contents to a file.
 */
using MojoSharp.Context;
using MojoSharp.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TrainingManager;
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.Input;
using Zenject;
using MojoSharp.Common;
using TellaDor.Creators.TrainingManager;
using TellaDor.Services;
using TellaDor.Services.Telemetry;
using Debug = UnityEngine.Debug;
using TellaDor.Services.Tutorials;

namespace MojoSharp.Machine
{
    /// <summary>
    /// As a subtype of Class, it is picked up by ClassMethodsSet, built with the four-argument
    /// constructor, and later passed to the DI container.
    /// </summary>
    public class UserVehicle : Class
    {
        #region fields
        /// <summary>
        /// These four are set by Initialize during injection and stay null before that, so machine
        /// methods called before injection throw.
        /// </summary>
        IVehicleService vehicleService;

        IVehicleSpawnerService vehicleSpawner;

        ISpawnPointService spawnPoints;

        IDataBusService dataBus;

        /// <summary>
        /// Optional services stay null when not bound; the mirror check and the trigger test then
        /// answer false, and the other methods that use them fail in scenes without the binding.
        /// </summary>
        [InjectOptional]
        ITelemetryService telemetryService;

        [InjectOptional]
        IRearviewService rearviewService;

        [InjectOptional]
        private IIsInsideTriggerHelper _insideTriggerHelper;

        /// <summary>
        /// Stays null until InitializeVehicle runs; Enable throws on the main thread, and
        /// ChangeLoadLevel throws on the VM thread, if called earlier.
        /// </summary>
        IEnumerable<BaseInput> inputs = null;
        List<ICargo> cargos = null;

        /// <summary>
        /// GetValue accepts these names as a fallback when the id is not readable as a bus key
        /// string; each member maps to a DataBusKey through keys.
        /// </summary>
        enum ToKey
        {
            RPM, Gear, Velocity, FuelConsumption, AverageFuelConsumption, AccumulatedConsumption,
            Emissions, MeanEmissions, AccumulateEmissions, MotorOilTem, MotorOilPressure, DistanceTraveled,
            HandBrake, Retarder, ClutchPedal, GasPedal, BrakePedal, Belt, PositionLights, BeamLights, FullBeamLights,
            FrontFogLights, RearFogLights, LeftBlinkerLights, RightBlinkerLights, WarningLights, Wipers, FrontBrake,
            RearBrake, UserPosition
        }

        /// <summary>
        /// Static and filled once by the static constructor, so all instances share it. A ToKey
        /// member missing from InitDictionary parses in GetValue but then makes keys[value] throw
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<ToKey, DataBusKey> keys = new Dictionary<ToKey, DataBusKey>();
        #endregion
        /// <summary>
        /// This signature must match the argument array that ExecutableMethodHolder passes to
        /// Activator.CreateInstance.
        /// </summary>
        public UserVehicle(VirtualMachine vm, Stack stack, Context.Context context, MainThreadHelper mainThread) : base(vm, stack, context, mainThread) { }

        static UserVehicle()
        {
            InitDictionary();
        }

        /// <summary>
        /// Zenject calls this after it injects the object. The subscription defers the input and
        /// cargo lookups until the vehicle service signals that its vehicles are ready.
        /// </summary>
        [Inject]
        void Initialize(IVehicleService vehicleService, IVehicleSpawnerService vehicleSpawner, ISpawnPointService spawnPoints, IDataBusService dataBus)
        {
            this.vehicleService = vehicleService;
            this.vehicleSpawner = vehicleSpawner;
            this.spawnPoints = spawnPoints;
            this.dataBus = dataBus;

            vehicleService.SubscribeVehicleReady(InitializeVehicle);
        }

        void InitializeVehicle()
        {
            // SelectMany is deferred, so this stores a query rather than a list. The components
            // are looked up again each time EnableVehicle enumerates it.
            inputs = vehicleService.SelectMany(vehicle => vehicle.GetComponentsInVehicle<BaseInput>());
            // ToList runs now, so unlike inputs this is a snapshot of the cargos at readiness
            // time. It is only refreshed when InitializeVehicle runs again.
            cargos = vehicleService.Select(vehicle => vehicle.Dynamics.GetInteriorComponent<ICargo>()).ToList();
            cargos.RemoveAllNulls();
        }

        #region Machine Methods

        [ClassMethod("HideMethod", "string id", "Returns the desired value from Vehicle. Possible values: Position Lights, Beam Lights, Full Beam Lights, " +
                                            "Front Fog Lights, Rear Fog Lights, Warning Lights, Left Blinker Lights, Right Blinker Lights, ASR, HandBrake, " +
                                            "ABS, Retarder, Belt, Traction, BlockedBrake, BrakeFailure, ESP, AsrEngaged, DifferentialLock, StabilitySensor, " +
                                            "StopRequestedByCommon, TirePressureFailure, IsManual, IsAutomatic, IsGearboxShifting, Gear, GearInSecuencial, AutomaticGear, " +
                                            "IsPreselectedGear, BatteryFailure, OilFailure, Heat, BrakePressure, BrokenRearview, FuelFailure, BrokenWheel, " +
                                            "Breakdown, EngineTorque, RPM, RpmNormalized, DistanceTraveled, Autonomy, " +
                                            "FuelConsumption, AverageFuelConsumption, odometer, UserVehicleVelocity, SteerPosition, " +
                                            "GasPedal, BrakePedal, ClutchPedal, MotorStatus, WindshieldWipers, TimeTravelInSeconds, " +
                                            "TimeTravelInMinutes, OilLevel, BatteryLevel, LowCooling, MotorPreheating, MotorOilPressure, " +
                                            "MotorWTem, MotorOilTem, BusFrontDoor, BusBackDoors, FifthWheel, Range, Emissions, " +
                                            "IsTrailerBrake, IsTrailerDoorOpen, EngineTemperature, FillRate, EngineRunning, WiperStatus, AverageVelocity, MeanEmissions, AccumulateEmissions, SufficientMeanSpeed, SufficientSpeed, " +
                                            "BreakDoor, FuelRate, AccumulatedConsumption, TargetSpeedInKmH, IsTriyingMoveFasterThanSpeedLimit, " +
                                            "VelocityNormalized, IgnitionKey, FrontBrake, RearBrake, KickStand, " +
                                            "SnowVolume, RightShovelAngle, LeftShovelAngle, ShovelHeight, AmountOfSalt, " +
                                            "RotaryLight, FloatingMode, SaltSpread, SnowplowEmergencyLights, SnowplowRotaryLights, " +
                                            "RocksUnloadedOnDumper, SandUnloadedOnGround, RocksUnloadedOnGround, MaterialUnloadedOnCrusher, CargoFillRate, " +
                                            "WrongGearShift, DumpPosition, SnowVolumeAccumulated, Rolling, Pitching, " +
                                            "Transfer, TwoH, FourH, FourL, MaxRolling, MaxPitching, " +
                                            "EspEngaged, CargoInVehicle, SandUnloadedOnDumper, FrontWorkLights, BackWorkLights, " +
                                            "RabbitMode, TurtleMode, LockedBucket, IdleControl, Decelerator, " +
                                            "LeftStabilizerRatio, RightStabilizerRatio , Sideshift, RipperLift, RipperTilt, " +
                                            "Swing, Stick, WLBoom, WLBucket, ExcBomm, " +
                                            "ExcBucket, BladeBoom, BladeBucket, IsContraRotating, BackhoeMode, " +
                                            "HandAccelerator, AverageFuelConsumptionInKmPerLiter, FuelConsumptionInKmPerLiter, WindIntensity, Inclination, " +
                                            "Adherence, TrafficIntensity, EnginePower, StopRequestedByHandicapped, ExtendedRamp, " +
                                            "BlockedDoor, StopBrake, StatusRamp, SideShift, ForwardShift, " +
                                            "Lift, Tilt, MassLoaded, InchingPedal, CargosMoved, " +
                                            "FuelConsumptionLiterHour, HandBrakeRaw, DeadmanPedal, LiftDisplacement, WheelDeltaAngle, " +
                                            "MotionWheelCurrentAngle, FLWheelMode, DiffLockLong, DiffLockForward, DiffLockRear, " +
                                            "GearTortu, TimeSession, LoadCycles, WastedCargo, UnloadedCargo")]
        public void GetValue()
        {
            // The id is first tried as a raw data bus key string. Only if that read fails is it
            // parsed as a ToKey name and read through the mapped DataBusKey. For example, "RPM"
            // that is not found as a string key is parsed to ToKey.RPM and then read via
            // DataBusKey.RPM.
            string id = Stack.PopString();

            if (dataBus.TryRead(id, out DataBusObject dataBusObject) == false)
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings. "0"
                // becomes ToKey.RPM, while a number outside the enum still parses but has no entry
                // in keys, so the indexer throws.
                if (Enum.TryParse(id, out ToKey value))
                {
                    dataBusObject = dataBus.Read(keys[value]);
                }
            }

            // On failure an empty string is pushed instead of nothing. The script therefore always
            // finds exactly one result on the stack and continues, with only the log recording the
            // miss.
            if (dataBusObject == null)
            {
                Stack.Push("");
                Debug.LogError($"UserVehicle.GetValue could not return a value for '{id}'");
            }
            else
            {
                Stack.Push(dataBusObject.Value);
            }
        }

        [ClassMethod("object", "string id", "Returns telemetry value for the given id. Possible values: UserPosition, Velocity, VelocityNormalized, " +
                                            "SteerPosition, SteerSpeed, GasPedal, BrakePedal, ClutchPedal, GearShift, " +
                                            "GearInSecuencial, ManualGear, Indicators, Belt, WarningLights, PositionLights, DipLights, HighBeam, " +
                                            "FrontFogLights, RearFogLights, HandBrake, WindshieldWipers, MotorStatus, MotorRotation, RpmNormalized, MotorWTemperature, MotorOilTemperature, " +
                                            "EngineTorque, Retarder, FuelConsumption, AverageFuelConsumption, BrakeTrailer, BusFrontDoor, " +
                                            "BusBackDoors, TrailerDoor, FifthWheel, Range, Emissions, FuelRate, " +
                                            "Abs, Asr, Esp, DifferentialLock, FrontBrake, RearBrake, Kickstand, " +
                                            "SnowVolume, AmountOfSalt, ShovelHeight, RotaryLight, FloatingMode, SaltSpread, RightShovelAngle, LeftShovelAngle, " +
                                            "Rolling, Pitching, TwoH, FourH, FourL, " +
                                            "BucketLocked, RabbitTurtle, FrontWorkLights, RearWorkLights, HandTrottle, Decelerator, WLBoomPosition, WLBucketPosition, " +
                                            "SideShift, LStabilizerRatio, RStabilizerRatio, " +
                                            "BDZBoomPosition, BDZBucketPosition, AutomaticMode, RipperLift, RipperTilt, BLBoomPosition, BLBucketPosition, BLStickPosition, BLSwingPosition, " +
                                            "CurrentLoadingPercent, SandUnloaded, BackhoeMode, FuelConsumptionInKmPerLiter, AverageFuelConsumptionInKmPerLiter, WindIntensity, InclinometerGrade, Adherence, TrafficIntensity, LoadLevel, " +
                                            "RPM, EnginePower, AutomaticGear, ExtendedRamp, Forklift, Forktilt, ForkSide, Inching, CargosMoved, FuelConsumptionLiterHour, TurtleMode, MassLoaded, HandBrakeRaw, ForwardShift, MotionWheelCurrentAngle, " +
                                            "WheelMode, Deadman, LocalAcceleration, DistanceTraveled, " +
                                            "Horn, RetarderTorque, Offroad, BrakeAssistantStatus, BrakeAssistantMode, " +
                                            "EngineRunning, " +
                                            "Odometer, Autonomy, AverageVelocity, TimeTravelInSeconds, " +
                                            "SufficientSpeed, SufficientMeanSpeed, BrakePressure, LightsFailure, IsAutomatic, " +
                                            "TargetSpeedInKmH, SpeedControlDeviceMode, SpeedControlDeviceStatus, " +
                                            "IsTriyingMoveFasterThanSpeedLimit, StatusRamp, StopBrake, " +
                                            "StopRequestedByCommon, StopRequestedByHandicapped, TirePressureFailure, " +
                                            "StabilitySensor, WiperStatus, BreakdownId, IsBrokenDown, DoorCloseFailed, IsRetractingFailed, EngineTemperature, FillRate, " +
                                            "BatteryFailure, OilFailure, FuelFailure, LowCooling, MotorPreheating, BrokenWheel, BrokenRearview, " +
                                            "MotorOilPressure, OilLevel, BatteryLevel, IsManual, IsPreselectedGear, " +
                                            "IsGearboxShifting, IsTemporalMode, EngineFailure, Overheating, NoFuel, " +
                                            "BrakeFailure, SteeringBroken, ClutchBroken, Puncture, SuspensionFailure, " +
                                            "WheelMisalignment, Transfer, DiffLockLong, DiffLockForward, DiffLockRear, GearTortu, " +
                                            "TimeSession, LoadCycles, WastedCargo, CargoUnloaded")]
        public void GetTelemetryValue()
        {
            // Pops the id once, before the try block, so the stack stays consistent whether the
            // lookup succeeds or fails.
            string id = Stack.PopString();
            bool success = true;
            // Any exception is caught and treated as a missing value, whether it comes from the
            // name conversion or from a null telemetryService when the optional binding is absent.
            try
            {
                //Conversion
                var telemetryId = TelemetryId.GetTelemetryByName(id);
                if (telemetryService.TryGetValue(telemetryId, out float value))
                {
                    // On success a float is pushed, but on failure an empty string is pushed
                    // below, so the type of the result depends on the outcome.
                    Stack.Push(value);
                }
                else
                {
                    success = false;
                }
            }
            catch (Exception)
            {
                success = false;
            }

            if (success == false)
            {
                Stack.Push("");
                Debug.LogError($"UserVehicle.GetTelemetryValue could not return a value for '{id}'");
            }
        }

        [ClassMethod("void", "string spawnPointName", "Respawns the vehicle on the selected SpawnPoint")]
        public void Respawn()
        {
            // An unknown spawn point name does nothing and pushes nothing, which matches the void
            // signature.
            string name = Stack.PopString();
            TMSpawnPoint spawnPoint = spawnPoints.GetTmSpawnPointByName(name);

            if (spawnPoint != null)
            {
                // The spawn request is posted to the main thread and not waited for here, so the
                // script continues before the vehicle moves. Angle is read as Euler angles in
                // degrees.
                MainThread.Execute(() => vehicleSpawner.RequestSpawnAt(spawnPoint.Position, Quaternion.Euler(spawnPoint.Angle)));
            }
        }

        [ClassMethod("bool", "", "Returns true if the mirrors are correctly adjusted")]
        public void CheckMirrorsRegulation()
        {
            bool mirrorsOK = false;
            bool resume = false;

            // The answer has to be computed on the main thread. resume is set last, so once the
            // wait below sees it true, mirrorsOK already holds the result.
            MainThread.Execute(() =>
            {
                mirrorsOK = rearviewService != null && rearviewService.CheckMirrorsRegulation();
                resume = true;
            });

            // Blocks this VM thread until the posted action has run. Without the wait, the initial
            // false would be pushed every time.
            ThreadUtils.WaitUntilTrue(ref resume, DeltaTime);
            Stack.Push(mirrorsOK);
        }

        [ClassMethod("void", "", "Randomly disarrange mirrors")]
        public void RandomizeMirrorsRegulation()
        {
            // Posted without waiting, so the script's next step may run before the mirrors change.
            MainThread.Execute(() =>
            {
                rearviewService.RandomizeMirrorsRegulation();
            });
        }

        [ClassMethod("void", "float loadLevel", "Sets the load level. Values: 0 - 0.25 - 0.50 - 0.75 - 1")]
        public void ChangeLoadLevel()
        {
            // The value is passed to every cargo as given; it is not checked against the listed
            // steps.
            var loadLevel = Stack.PopNumber();

            // Each iteration posts its own main-thread action. Because the foreach variable is
            // fresh per iteration, each lambda keeps its own cargo. An empty list makes the call a
            // no-op.
            foreach (var cargo in cargos)
            {
                MainThread.Execute(() => cargo.SetLoadPercentage(loadLevel));
            }
        }

        [ClassMethod("bool", "string triggerName", "True if user vehicle is completely contained inside trigger. False otherwise")]
        public void IsInsideTrigger()
        {
            string triggerName = Stack.PopString();
            bool isInside = false;
            bool isInsideRetrieved = false;

            // Uses the same flag handshake as CheckMirrorsRegulation. isInsideRetrieved is set
            // after isInside so the pushed value is final.
            MainThread.Execute(() =>
            {
                isInside = _insideTriggerHelper != null && _insideTriggerHelper.IsInsideTrigger(triggerName, "");
                isInsideRetrieved = true;
            });

            ThreadUtils.WaitUntilTrue(ref isInsideRetrieved, DeltaTime);
            Stack.Push(isInside);
        }

        [ClassMethod("void", "bool isEnabled", "Enable or disable vehicle controls")]
        public void Enable()
        {
            bool enable = Stack.PopBoolean();

            // Not waited for; the controls change when the main thread runs the action.
            MainThread.Execute(() => EnableVehicle(enable));
        }

        /// <summary>
        /// Runs on the main thread. Enumerating inputs re-runs the deferred query, so this toggles
        /// the BaseInput components present on the vehicles at that moment.
        /// </summary>
        void EnableVehicle(bool enable)
        {
            foreach (var input in inputs)
            {
                input.enabled = enable;
            }
        }

        #endregion

        #region Print

        /// <summary>
        /// Uses Add, so a second call would throw on the duplicate keys; the static constructor
        /// runs it once.
        /// </summary>
        private static void InitDictionary()
        {
            keys.Add(ToKey.RPM, DataBusKey.RPM);
            keys.Add(ToKey.Gear, DataBusKey.Gear);
            keys.Add(ToKey.Velocity, DataBusKey.Velocity);
            keys.Add(ToKey.FuelConsumption, DataBusKey.FuelConsumption);
            keys.Add(ToKey.AverageFuelConsumption, DataBusKey.AverageFuelConsumption);
            keys.Add(ToKey.AccumulatedConsumption, DataBusKey.AccumulatedConsumption);
            keys.Add(ToKey.Emissions, DataBusKey.Emissions);
            keys.Add(ToKey.MeanEmissions, DataBusKey.MeanEmissions);
            keys.Add(ToKey.AccumulateEmissions, DataBusKey.AccumulateEmissions);
            keys.Add(ToKey.MotorOilTem, DataBusKey.MotorOilTem);
            keys.Add(ToKey.MotorOilPressure, DataBusKey.MotorOilPressure);
            keys.Add(ToKey.DistanceTraveled, DataBusKey.DistanceTraveled);
            keys.Add(ToKey.HandBrake, DataBusKey.HandBrake);
            keys.Add(ToKey.Retarder, DataBusKey.Retarder);
            keys.Add(ToKey.ClutchPedal, DataBusKey.ClutchPedal);
            keys.Add(ToKey.GasPedal, DataBusKey.GasPedal);
            keys.Add(ToKey.BrakePedal, DataBusKey.BrakePedal);
            keys.Add(ToKey.Belt, DataBusKey.Belt);
            keys.Add(ToKey.PositionLights, DataBusKey.PositionLights);
            keys.Add(ToKey.BeamLights, DataBusKey.BeamLights);
            keys.Add(ToKey.FullBeamLights, DataBusKey.FullBeamLights);
            keys.Add(ToKey.FrontFogLights, DataBusKey.FrontFogLights);
            keys.Add(ToKey.RearFogLights, DataBusKey.RearFogLights);
            keys.Add(ToKey.LeftBlinkerLights, DataBusKey.LeftBlinkerLights);
            keys.Add(ToKey.RightBlinkerLights, DataBusKey.RightBlinkerLights);
            keys.Add(ToKey.WarningLights, DataBusKey.WarningLights);
            keys.Add(ToKey.Wipers, DataBusKey.Wipers);
            keys.Add(ToKey.FrontBrake, DataBusKey.FrontBrake);
            keys.Add(ToKey.RearBrake, DataBusKey.RearBrake);

            keys.Add(ToKey.UserPosition, DataBusKey.UserPosition);

        }

        [ClassMethod("HideMethod", "string path", "Writes all data bus values to the file specified at 'path'.")]
        public void PrintDataBusValues()
        {
            // StreamWriter(string) creates the file at the popped path, or overwrites it if it
            // exists.
            StreamWriter writer = new StreamWriter(Stack.PopString());

            int keysRead = 0;
            List<string> keysNotRead = new List<string>();

            // Each bus key lands in exactly one branch. Readable keys print their name, value and
            // runtime type, and the rest are listed after the summary.
            foreach (DataBusKey dataBusKey in dataBus.BusInfo.Keys)
            {
                if (dataBus.TryRead(dataBusKey.key, out DataBusObject dataBusObject))
                {
                    keysRead++;
                    writer.WriteLine($"{dataBusKey.key}");
                    writer.WriteLine($"\tValue:\t" + dataBusObject.Value);
                    writer.WriteLine($"\tType:\t" + dataBusObject.Value.GetType());
                }
                else
                {
                    keysNotRead.Add(dataBusKey.key);
                }
            }

            writer.WriteLine($"--------------------------------");
            // The total equals keys read plus keys not read, because the loop above puts every key
            // in one branch or the other.
            writer.WriteLine($"Total keys: " + dataBus.BusInfo.Keys.Count);
            writer.WriteLine($"Keys read: " + keysRead);
            writer.WriteLine($"Keys not read: " + keysNotRead.Count);
            foreach (string keyNotRead in keysNotRead)
            {
                writer.WriteLine($"\t" + keyNotRead);
            }
            writer.Close();
        }

        [ClassMethod("HideMethod", "string path", "Writes all data bus keys separated by commas to the file specified at 'path'.")]
        public void PrintDataBusKeys()
        {
            // Output is two lines: readable keys, each followed by ", ", then unreadable keys each
            // followed by ",". For example, with A readable and B not: "Keys read: A, " then "Keys
            // not read: B,".
            StreamWriter writer = new StreamWriter(Stack.PopString());
            List<string> keysNotRead = new List<string>();

            writer.Write("Keys read: ");
            foreach (DataBusKey dataBusKey in dataBus.BusInfo.Keys)
            {
                if (dataBus.TryRead(dataBusKey.key, out DataBusObject dataBusObject))
                {
                    writer.Write(dataBusKey.key + ", ");
                }
                else
                {
                    keysNotRead.Add(dataBusKey.key);
                }
            }
            writer.Write("\nKeys not read: ");
            foreach (string keyNotRead in keysNotRead)
            {
                writer.Write(keyNotRead + ",");
            }

            writer.Close();
        }

        [ClassMethod("HideMethod", "string path", "Writes all telemetry values to the file specified at 'path'.")]
        public void PrintTelemetryValues()
        {
            // Iterates every name known to TelemetryId. A name whose conversion or read throws is
            // counted as not read, as in GetTelemetryValue.
            StreamWriter writer = new StreamWriter(Stack.PopString());

            int keysRead = 0;
            List<string> keysNotRead = new List<string>();

            foreach (string key in TelemetryId.NameToTelemetryId.Keys)
            {
                try
                {
                    if (telemetryService.TryGetValue(TelemetryId.GetTelemetryByName(key), out float value))
                    {
                        keysRead++;
                        writer.WriteLine($"{key}");
                        writer.WriteLine($"\tValue:\t" + value);
                        // The out value is a float, so the type line always reads System.Single.
                        writer.WriteLine($"\tType:\t" + value.GetType());
                    }
                    else
                    {
                        keysNotRead.Add(key);
                    }
                }
                catch (Exception)
                {
                    keysNotRead.Add(key);
                }
            }

            writer.WriteLine($"--------------------------------");
            // Counts the names in TelemetryId's table rather than the values read, so it equals
            // keys read plus keys not read.
            writer.WriteLine($"Total keys: " + TelemetryId.NameToTelemetryId.Count);
            writer.WriteLine($"Keys read: " + keysRead);
            writer.WriteLine($"Keys not read: " + keysNotRead.Count);
            foreach (string keyNotRead in keysNotRead)
            {
                writer.WriteLine($"\t" + keyNotRead);
            }
            writer.Close();
        }

        [ClassMethod("HideMethod", "string path", "Writes all telemetry keys separated by commas to the file specified at 'path'.")]
        public void PrintTelemetryKeys()
        {
            // Same two-line layout as PrintDataBusKeys but over telemetry names; here both lists
            // use ", " as separator.
            StreamWriter writer = new StreamWriter(Stack.PopString());

            List<string> keysNotRead = new List<string>();
            writer.Write("Keys read: ");

            foreach (string key in TelemetryId.NameToTelemetryId.Keys)
            {
                try
                {
                    if (telemetryService.TryGetValue(TelemetryId.GetTelemetryByName(key), out float value))
                    {
                        writer.Write(key + ", ");
                    }
                    else
                    {
                        keysNotRead.Add(key);
                    }
                }
                catch (Exception)
                {
                    keysNotRead.Add(key);
                }
            }

            writer.Write("\nKeys not read: ");
            foreach (string notRead in keysNotRead)
            {
                writer.Write(notRead + ", ");
            }

            writer.Close();
        }

        #endregion
    }
}
