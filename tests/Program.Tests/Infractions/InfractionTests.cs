/*
 * Drives infraction detection frame by frame for several vehicle types and checks what reaches the
 * subscriber, the event history and the context. InfractionRig starts the scene with a given
 * VEHICLE_TYPE and subscribes to every infraction. Its helpers each return an Action that sets one
 * part of the vehicle: a data bus value, a child transform, the rigidbody velocity, wheel spin or
 * cargo. Hold reapplies these actions before each 0.02 s frame, so a value that the vehicle
 * changes during a frame is set again before the next one. Fired and Logged count the events and
 * history entries of one infraction id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TellaDor;
using TellaDor.EventLog;
using TellaDor.Services;
using TellaDor.Services.Infraction;
using UnityEngine;
using VehicleDynamics;
using VehiclePhysics;
using Xunit;
using Zenject;

namespace Program.Tests
{
    // The program's scene with the vehicle of the database, the infraction service and the exercise history, and a rig
    // that sets the vehicle's parts (data bus, transforms, rigidbody) every frame.
    class InfractionRig
    {
        public IVehicleService Vehicles;
        public InfractionService Infractions;
        public EventHistoryLogger Logger;
        public DeformableTerrainsOperationsService Terrains;
        /// <summary>
        /// Every infraction event, in the order SubscribeAnyInfraction delivers it.
        /// </summary>
        public readonly List<InfractionEventData> Seen = new List<InfractionEventData>();
        /// <summary>
        /// The vehicle's VehicleBase, whose data bus the Engine, Gear, Mode, Input and Key actions
        /// write.
        /// </summary>
        VehicleBase vp;
        /// <summary>
        /// The vehicle's model root; the Lift, Dump, Swing and Arm actions find child transforms by
        /// name under it.
        /// </summary>
        Transform root;

        public static InfractionRig Start(string vehicle)
        {
            BackboneScene.Reset();
            // No configuration is passed; only the vehicle installers and the infractions
            // installer are installed.
            var scene = BackboneScene.Start(null, new MonoInstaller[] { Make<VehicleGlobalInstaller>() }, Make<VehicleInstaller>(), Make<InfractionsInstaller>());
            // The vehicle type is set before any frame runs, so the load takes that vehicle.
            scene.Resolve<TellaDor.Configuration.IConfiguration>().DefaultExercise.Parameters["VEHICLE_TYPE"] = vehicle;
            // Steps at most 10 frames, stopping once the load is complete.
            for (int i = 0; i < 10 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) UnityEngine.EngineLoop.Step();
            var rig = new InfractionRig
            {
                Vehicles = scene.Resolve<IVehicleService>(),
                Infractions = scene.Resolve<InfractionService>(),
                Logger = scene.Resolve<EventHistoryLogger>(),
                Terrains = scene.Resolve<DeformableTerrainsOperationsService>()
            };
            // Every infraction event is appended to Seen.
            rig.Infractions.SubscribeAnyInfraction(rig.Seen.Add);
            rig.vp = rig.Vehicles.MainVehicle.GetComponentInVehicle<VehicleBase>();
            // The stand-in engine wakes a parent before its children are active, so VP's Awake finds no wheels yet.
            rig.root = rig.Vehicles.MainVehicle.Model3D.transform;
            return rig;
        }

        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        /// <summary>
        /// Each helper returns an Action instead of setting the value now, so Hold can reapply it
        /// every frame.
        /// </summary>
        public Action Engine(bool on) => () => vp.data.Set(Channel.Vehicle, VehicleData.EngineState, on ? 1 : 0);
        public Action Gear(int g) => () => vp.data.Set(Channel.Vehicle, VehicleData.GearboxGear, g);
        public Action Mode(GearboxAutomaticGear m) => () => vp.data.Set(Channel.Vehicle, VehicleData.GearboxMode, (int)m);
        /// <summary>
        /// Inputs are stored as integers scaled by 10000, so a throttle of 0.3 is written as 3000.
        /// </summary>
        public Action Input(int id, float v) => () => vp.data.Set(Channel.Input, id, Mathf.RoundToInt(v * 10000f));
        public Action Key(IgnitionState s) => () => vp.data.Set(Channel.Input, InputData.Key, (int)s);
        public Action Lift(float y) => () => root.Find("Forks").localPosition = new Vector3(0, y, 0);
        /// <summary>
        /// Converts km/h to m/s along the vehicle's forward axis; -12 gives about -3.33 m/s, which
        /// is backwards.
        /// </summary>
        public Action Speed(float kmh) => () => root.GetComponent<Rigidbody>().velocity = root.forward * (kmh / 3.6f);
        public Action Yaw(float deg) => () => root.rotation = Quaternion.Euler(0, deg, 0);
        public Action Dump(float deg) => () => root.Find("DumpBody").localRotation = Quaternion.Euler(deg, 0, 0);
        public Action Swing(float deg) => () => root.Find("Swing").localRotation = Quaternion.Euler(0, deg, 0);
        public Action Arm(float deg) => () => root.Find("Swing").Find("Arm").localRotation = Quaternion.Euler(deg, 0, 0);
        /// <summary>
        /// Sets each wheel state's angular velocity to 2 when moving and 0 when not.
        /// </summary>
        public Action Tracks(bool moving) => () => { foreach (var w in vp.wheelState) w.angularVelocity = moving ? 2f : 0f; };
        public Action Load(float fraction) => () => Vehicles.MainVehicle.Dynamics.GetInteriorComponent<ICargo>().SetLoadPercentage(fraction);

        // Sets the parts before every frame for the given time.
        public void Hold(float seconds, params Action[] set)
        {
            // Steps of 0.02 s run while t is below seconds minus 1e-4; the margin keeps float
            // error from adding a frame, so Hold(0.2f) runs 10 frames and Hold(15.2f) runs 760.
            for (float t = 0; t < seconds - 1e-4f; t += 0.02f)
            {
                // Actions run in the order given, before each frame.
                foreach (var s in set) s();
                UnityEngine.EngineLoop.Step(0.02f);
            }
        }

        public int Fired(int id) => Seen.Count(e => e.Id == id);
        /// <summary>
        /// The history keeps ids as three-digit strings, so 1 is matched as "001" and 10 as "010".
        /// </summary>
        public IEnumerable<HistoryLog> Logged(int id) => Logger.infractionHistoryLog.Where(l => l.InfractionErrorId == id.ToString("000"));
    }

    public class InfractionTests : IDisposable
    {
        public void Dispose() => BackboneScene.Reset();

        // Each infraction of the vehicle: past its threshold for its hold time, one event to the subscriber and one entry
        // in the history (security or efficiency); just under the threshold, none.
        [Theory]
        [InlineData("DirectionChangeWithElevatedForks", true)]
        [InlineData("DirectionChangeWithElevatedForks", false)]
        [InlineData("DrivingWithForkRaisedInfraction", true)]
        [InlineData("DrivingWithForkRaisedInfraction", false)]
        [InlineData("DrivingWithLifterRaisedInfraction", true)]
        [InlineData("DrivingWithLifterRaisedInfraction", false)]
        [InlineData("DrivingWithOverturnRiskInfraction", true)]
        [InlineData("DrivingWithOverturnRiskInfraction", false)]
        [InlineData("EngineStopedWithElevatedForkInfraction", true)]
        [InlineData("EngineStopedWithElevatedForkInfraction", false)]
        [InlineData("EngineStartWithActivatedTransmissionInfraction", true)]
        [InlineData("EngineStartWithActivatedTransmissionInfraction", false)]
        [InlineData("DrivingWithHandbrakeInfraction", true)]
        [InlineData("DrivingWithHandbrakeInfraction", false)]
        [InlineData("DrivingWithHandbrakeInfractionComponents", true)]
        [InlineData("DrivingWithHandbrakeInfractionComponents", false)]
        [InlineData("DrivingWithBucketRaisedInfraction", true)]
        [InlineData("DrivingWithBucketRaisedInfraction", false)]
        [InlineData("DrivingWithExcavatorArmExtendedInfraction", true)]
        [InlineData("DrivingWithExcavatorArmExtendedInfraction", false)]
        [InlineData("DrivingWithUnalignedCabinInfraction", true)]
        [InlineData("DrivingWithUnalignedCabinInfraction", false)]
        public void InfractionPastItsThresholdIsReportedOnceAndLogged(string infraction, bool past)
        {
            InfractionRig r;
            int id;
            switch (infraction)
            {
                case "DirectionChangeWithElevatedForks":
                    // The forks are raised first; then a yaw of 40° held with them up breaches,
                    // while 25° does not.
                    r = InfractionRig.Start("FORKLIFT"); id = 1;
                    r.Hold(0.2f, r.Lift(0.5f));
                    r.Hold(0.5f, r.Lift(0.5f), r.Yaw(past ? 40f : 25f));
                    break;
                case "DrivingWithForkRaisedInfraction":
                    r = InfractionRig.Start("FORKLIFT"); id = 4;
                    // A fork height of 0.1 breaches while driving at 1 km/h, but 0.04 does not.
                    r.Hold(1.2f, r.Engine(true), r.Speed(1f), r.Lift(past ? 0.1f : 0.04f));
                    break;
                case "DrivingWithLifterRaisedInfraction":
                    r = InfractionRig.Start("FORKLIFT"); id = 7;
                    // Reversing at 12 km/h with the lift up breaches; at 8 km/h it does not.
                    r.Hold(1.2f, r.Engine(true), r.Speed(past ? -12f : -8f), r.Lift(1f));
                    break;
                case "DrivingWithOverturnRiskInfraction":
                    r = InfractionRig.Start("FORKLIFT"); id = 8;
                    // With half load and the forks at 4, 5 km/h breaches and 3 km/h does not.
                    r.Hold(0.3f, r.Load(0.5f), r.Lift(4f), r.Speed(past ? 5f : 3f));
                    break;
                case "EngineStopedWithElevatedForkInfraction":
                    r = InfractionRig.Start("FORKLIFT"); id = 11;
                    r.Hold(0.1f, r.Key(IgnitionState.On), r.Lift(past ? 0.5f : 0.05f));
                    // With the key on, nothing fires yet; turning the key off with the fork up is
                    // what reports.
                    Assert.Equal(0, r.Fired(id));
                    r.Hold(0.1f, r.Key(IgnitionState.Off));
                    break;
                case "EngineStartWithActivatedTransmissionInfraction":
                    r = InfractionRig.Start("FORKLIFT"); id = 10;
                    // Igniting in gear 1 breaches; in gear 0 it does not.
                    r.Hold(0.1f, r.Gear(past ? 1 : 0), r.Key(IgnitionState.Ignite));
                    break;
                case "DrivingWithHandbrakeInfraction":
                    r = InfractionRig.Start("FORKLIFT"); id = 5;
                    // Throttle in D with the handbrake fully on breaches; with it released,
                    // nothing fires.
                    r.Hold(0.2f, r.Engine(true), r.Mode(GearboxAutomaticGear.D), r.Input(InputData.Throttle, 0.3f), r.Input(InputData.Handbrake, past ? 1f : 0f));
                    break;
                case "DrivingWithHandbrakeInfractionComponents":
                    r = InfractionRig.Start("TRUCK_TRAILER"); id = 6;
                    // On the truck with trailer, a half-applied handbrake stays under the
                    // threshold.
                    r.Hold(0.2f, r.Engine(true), r.Gear(1), r.Input(InputData.Throttle, 0.2f), r.Input(InputData.Handbrake, past ? 1f : 0.5f));
                    break;
                case "DrivingWithBucketRaisedInfraction":
                    r = InfractionRig.Start("DUMPER"); id = 2;
                    // A dump body tilted 25° breaches; 1° does not.
                    r.Hold(1.2f, r.Engine(true), r.Mode(GearboxAutomaticGear.D), r.Input(InputData.Throttle, 0.5f), r.Dump(past ? 25f : 1f));
                    break;
                case "DrivingWithExcavatorArmExtendedInfraction":
                    r = InfractionRig.Start("EXCAVATOR"); id = 3;
                    // Tracks turning with the arm at 30° breaches; 6° does not.
                    r.Hold(0.7f, r.Tracks(true), r.Arm(past ? 30f : 6f));
                    break;
                default:
                    // The default case is DrivingWithUnalignedCabinInfraction, where a swing of
                    // 60° held 15.2 s breaches and 10° does not.
                    r = InfractionRig.Start("EXCAVATOR"); id = 9;
                    r.Hold(15.2f, r.Tracks(true), r.Swing(past ? 60f : 10f));
                    break;
            }
            // Exactly one event and one history entry when past, and none otherwise.
            Assert.Equal(past ? 1 : 0, r.Fired(id));
            Assert.Equal(past ? 1 : 0, r.Logged(id).Count());
            if (!past) return;
            var e = r.Seen.First(x => x.Id == id);
            // The first report of an infraction carries Count 1.
            Assert.Equal(1, e.Count);
            // Time lies after the scene's start and no later than the current scene time.
            Assert.InRange(e.Time, 0.001f, Time.time);
            Assert.NotNull(e.LocutionKey);
            // The event is also kept in ExerciseInfractions of the project context, outside the
            // scene container.
            Assert.Contains(e, ProjectContext.Instance.Container.Resolve<IContextService>().ExerciseInfractions);
            var log = r.Logged(id).Single();
            // The category decides the history entry's type.
            Assert.IsType(e.Category == InfractionCategory.INFRACTION_SECURITY ? typeof(SecurityHistoryLog) : typeof(EfficiencyHistoryLog), log);
            // The log body is not the bare locution key.
            Assert.NotEqual(e.LocutionKey, log.InfractionBody);
        }

        // The arm threshold set on the component is the one used: half-raised is under 0.9.
        [Fact]
        public void ExcavatorArmThresholdSetOnTheComponentIsUsed()
        {
            var r = InfractionRig.Start("EXCAVATOR");
            // Set before any frame, so even the first check uses 0.9, and the 30° arm that fires
            // with the default value stays under it.
            r.Infractions.Components.OfType<DrivingWithExcavatorArmExtendedInfraction>().Single().armExtendedValue = 0.9f;
            r.Hold(0.7f, r.Tracks(true), r.Arm(30f));
            Assert.Equal(0, r.Fired(3));
        }

        // Lowering the lift ends a cooldown; raised again, a new breach has a whole cooldown that the old one does not cut.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ABreachAfterTheLiftWasLoweredKeepsItsWholeCooldown(bool turning)
        {
            var r = InfractionRig.Start("FORKLIFT");
            if (turning)
            {
                r.Hold(0.2f, r.Lift(0.5f));
                // First breach: a 40° turn with the forks up.
                r.Hold(0.5f, r.Lift(0.5f), r.Yaw(40f));
                // Holding the lift down for 1 s ends the first breach's cooldown.
                r.Hold(1f, r.Lift(0f));
                r.Hold(0.2f, r.Lift(0.5f));
                // A second breach on the turn from 40° to 80°.
                r.Hold(3.5f, r.Lift(0.5f), r.Yaw(80f));
                // The turn to 120°, 3.5 s later, falls inside the second breach's cooldown, so the
                // count stays 2.
                r.Hold(0.5f, r.Lift(0.5f), r.Yaw(120f));
            }
            else
            {
                r.Hold(0.3f, r.Load(0.5f), r.Lift(4f), r.Speed(5f));
                // Lift lowered and vehicle stopped for 1 s before the second breach.
                r.Hold(1f, r.Lift(0f), r.Speed(0f));
                // A breach held for 4.5 s adds one event, not more.
                r.Hold(4.5f, r.Load(0.5f), r.Lift(4f), r.Speed(5f));
            }
            // Id 1 is the turning case and id 8 the overturn case.
            Assert.Equal(2, r.Fired(turning ? 1 : 8));
        }

        // The history: security and efficiency infractions, the vehicle's breakdowns, the vehicle factory's and the scenery
        // cargo factory's events; a second breach counts 2.
        [Fact]
        public void EventHistoryLoggerCollectsInfractionsBreakdownsAndFactoryEvents()
        {
            var r = InfractionRig.Start("FORKLIFT");
            // Igniting in gear 1 fires id 10 for the first time.
            r.Hold(0.1f, r.Gear(1), r.Key(IgnitionState.Ignite));
            r.Hold(0.1f, r.Key(IgnitionState.Off));
            r.Hold(0.1f, r.Key(IgnitionState.On));
            r.Hold(0.2f, r.Engine(true), r.Mode(GearboxAutomaticGear.D), r.Input(InputData.Throttle, 0.3f), r.Input(InputData.Handbrake, 1f));
            // The two events of id 10 carry counts 1 and 2, and each has its own security entry.
            Assert.Equal(new[] { 1, 2 }, r.Seen.Where(e => e.Id == 10).Select(e => e.Count));
            Assert.Equal(2, r.Logger.infractionHistoryLog.OfType<SecurityHistoryLog>().Count(l => l.InfractionErrorId == "010"));
            // The handbrake drive logs a single efficiency entry, 005.
            Assert.Single(r.Logger.infractionHistoryLog.OfType<EfficiencyHistoryLog>(), l => l.InfractionErrorId == "005");

            var breakdowns = (VehicleDynamics.Breakdown.BreakdownController)r.Vehicles.MainVehicle.BreakdownController;
            // A breakdown with id 31 goes to the breakdown history.
            breakdowns.Break(new VehicleDynamics.Breakdown.Breakdown(31, "Flat tyre", "Locution_0044"));
            r.Hold(0.1f, r.Load(0.4f));
            // A shovel unload into a new dumper logs scenery cargo event 263.
            r.Terrains.CargoManager.UnloadShovel(r.Terrains.CargoManager.AddDumper(), 1.5f);
            Assert.Equal("31", Assert.Single(r.Logger.breakdownHistoryLog).Id);
            // The event history also holds "Initial Event" with id 999 and an entry with id 7.
            Assert.Contains(r.Logger.eventHistoryLog, l => l.Id == "999" && l.Body == "Initial Event");
            Assert.Contains(r.Logger.eventHistoryLog, l => l.Id == "7");
            Assert.Contains(r.Logger.eventHistoryLog, l => l is SceneryCargoHistoryLog && l.Id == "263");
            // The list is copied before ending, so the check covers the components that were
            // watching.
            var watched = r.Infractions.Components.ToList();
            r.Infractions.OnExerciseEndInScene();
            // Ending the exercise in the scene disables every one of them.
            Assert.All(watched, c => Assert.False(c.enabled));
        }

        // The deformable terrains' cargo manager: a shovel unload logs 263 with the dumper's cargo, clearing logs 272 with 0.
        [Fact]
        public void SceneryCargoManagerEventFactoryLogsShovelUnloadAndDumperClear()
        {
            var r = InfractionRig.Start("DUMPER");
            var cargo = r.Terrains.CargoManager;
            int dumper = cargo.AddDumper();
            // Each unload logs 263 with the dumper's running total: 1.5 here, then 1.5 + 2 = 3.5.
            cargo.UnloadShovel(dumper, 1.5f);
            cargo.UnloadShovel(dumper, 2f);
            // Clearing logs 272 with 0 and leaves the one dumper's load at 0.
            cargo.ClearDumpersLoad();
            var logs = r.Logger.eventHistoryLog.OfType<SceneryCargoHistoryLog>().ToList();
            Assert.Equal(new[] { "263", "263", "272" }, logs.Select(l => l.Id));
            Assert.Equal(new[] { 1.5f, 3.5f, 0f }, logs.Select(l => l.Cargo));
            Assert.Equal(new[] { 0f }, cargo.DumperLoads);
        }
    }
}
