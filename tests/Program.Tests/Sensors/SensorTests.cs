/*
 * Builds one vehicle scene per test and checks each perception sensor by placing tagged boxes
 * around the vehicle, moving its root transform and stepping the engine in 0.02 s frames. Box is
 * the only world builder: it names, parents, layers and tags a BoxCollider, and Observed adds the
 * observable component some sensors watch. Drive and Frames move the root before each step, and
 * FinalizeThenEnter confirms a sensor throws nothing and stays off once the scene is finalized.
 * Dispose resets the scene so each test starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Perception;
using Perception.Stimulus;
using TellaDor;
using TellaDor.Services;
using UnityEngine;
using VehicleDynamics;
using VehiclePhysics;
using Xunit;
using Zenject;
using Status = Perception.Stimulus.PrioritySignalStimulus.IntersectionStatus;

namespace Program.Tests
{
    // The program's scene with the forklift (at the origin, facing +z, 3.2 long, 1.2 wide) on a ground of layer P_Ground,
    // its perception put on by the perception service; the world is built from tagged colliders.
    public class SensorTests : IDisposable
    {
        /// <summary>
        /// Resolved after the load; each test reads its own sensor from this object.
        /// </summary>
        readonly VehiclePerception perception;
        readonly Transform root;
        readonly VehicleBase vp;
        readonly SceneContext scene;

        public SensorTests()
        {
            BackboneScene.Reset();
            scene = BackboneScene.Start(null, new MonoInstaller[] { Make<VehicleGlobalInstaller>() }, Make<VehicleInstaller>(), Make<PerceptionInstaller>());
            // Steps at most ten frames waiting for the load to complete; the tests carry on even
            // if it has not.
            for (int i = 0; i < 10 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step();
            perception = scene.Resolve<IPerceptionService>().Perception;
            // Moving this transform is how every test drives the vehicle.
            root = scene.Resolve<IVehicleService>().MainVehicle.Model3D.transform;
            vp = root.GetComponent<VehicleBase>();
            // A 100 × 1 × 400 box centred at y -0.5 puts the ground surface at y 0 and spans z
            // from -200 to 200, covering the drives to z 200 and -38.5.
            Box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(100, 1, 400)).sharedMaterial = new PhysicMaterial("Asphalt");
        }

        public void Dispose()
        {
            BackboneScene.Reset();
        }

        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        static BoxCollider Box(string name, Transform parent, Vector3 position, Vector3 size, bool trigger = false, params Tags[] tags)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            // Only boxes named Ground or Plate get layer 8; the first joint test moves its plate
            // back to layer 0.
            if (name == "Ground" || name == "Plate") go.layer = 8;
            // Tags go on a MultiTag component, and only when some are given.
            if (tags.Length > 0) go.AddComponent<MultiTag>().Tags.AddRange(tags);
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        static GameObject Observed(string name, Vector3 position, Vector3 size, Tags tag)
        {
            var go = Box(name, null, position, size, true, tag).gameObject;
            // Observed boxes are always triggers carrying one tag plus the RigidBodyObservable
            // component.
            go.AddComponent<RigidBodyObservable>();
            return go;
        }

        /// <summary>
        /// Each action runs before its 0.02 s step, so 25 frames add up to 0.5 s of sensor time.
        /// </summary>
        void Frames(int n, Action each = null) { for (int i = 0; i < n; i++) { each?.Invoke(); EngineLoop.Step(0.02f); } }

        // The exceptions logged as the scene is finalized and a loose snow plow then comes into the observed trigger at the given point.
        List<string> FinalizeThenEnter(Vector3 at)
        {
            var exceptions = new List<string>();
            // Only exception entries are kept; ordinary log lines are ignored.
            Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
            Application.logMessageReceived += onLog;
            scene.Resolve<IOrchestrator>().FinalizeScene();
            // A 1 m cube with a Rigidbody and the SnowPlow tag, not a trigger, dropped in after
            // finalization.
            Box("Plow", null, at, Vector3.one, false, Tags.SnowPlow).gameObject.AddComponent<Rigidbody>();
            Frames(2);
            Application.logMessageReceived -= onLog;
            return exceptions;
        }

        /// <summary>
        /// Moves 0.1 m per frame until z reaches toZ, calling after once per frame: 160 frames from
        /// 0 to 16.
        /// </summary>
        void Drive(float toZ, Action after) { while (root.position.z < toZ) { Frames(1, () => root.position += new Vector3(0, 0, 0.1f)); after(); } }

        [Fact]
        public void ExpansionJointSensorSeesThePlowInTheJointAndEachWheelCrossingIt()
        {
            // The joint trigger spans z 9.75 to 10.25; its plate sits 0.5 m below the trigger
            // centre, at ground height.
            var joint = Observed("Joint", new Vector3(0, 0.5f, 10), new Vector3(6, 1, 0.5f), Tags.ExpansionJoint);
            var plate = Box("Plate", joint.transform, new Vector3(0, -0.5f, 0), new Vector3(6, 0.1f, 0.3f));
            // Unlike the sweep test, this plate is off layer 8, the P_Ground layer the path sweep
            // uses.
            plate.gameObject.layer = 0;
            plate.sharedMaterial = new PhysicMaterial("ExpansionJoint");
            // Child of the vehicle, 0.3 m deep at local z 2.2, so it covers z from root + 2.05 to
            // root + 2.35.
            Box("SnowPlow", root, new Vector3(0, 0.2f, 2.2f), new Vector3(2, 0.4f, 0.3f), false, Tags.SnowPlow);
            var events = new List<bool>();
            var plowIn = new List<float>();
            perception.expansionJoint.OnActivation += events.Add;

            Drive(16f, () => { if (perception.expansionJoint.ExpasionJointDetected) plowIn.Add(root.position.z); });

            // Two on/off pairs as the wheels cross the plate.
            Assert.Equal(new[] { true, false, true, false }, events);
            // The plow overlaps the trigger while root + 2.35 > 9.75 and root + 2.05 < 10.25, so
            // from about z 7.4 to 8.2, sampled in 0.1 m steps.
            Assert.InRange(plowIn.Min(), 7.3f, 7.6f);
            Assert.InRange(plowIn.Max(), 8.1f, 8.3f);
            Assert.False(perception.expansionJoint.ExpasionJointDetected);
            Frames(1, () => root.position = new Vector3(0, 0.5f, 14)); // back within reach of the joint
            // After finalization a loose plow entering the joint must neither throw nor set
            // detection.
            Assert.Empty(FinalizeThenEnter(joint.transform.position));
            Assert.False(perception.expansionJoint.ExpasionJointDetected);
        }

        // Wheels that jump over the joint between two frames (far from the world origin) are found by the sphere cast along
        // their path (P_Ground); a wheel left on the joint when the joint leaves sight gets a forced false.
        [Fact]
        public void ExpansionJointSensorSweepsTheWheelPathAndForcesTheExitWhenTheJointLeavesSight()
        {
            root.position = new Vector3(0, 0.5f, 45);
            var joint = Observed("Joint", new Vector3(0, 0.5f, 50), new Vector3(6, 1, 0.5f), Tags.ExpansionJoint);
            Box("Plate", joint.transform, new Vector3(0, -0.5f, 0), new Vector3(6, 0.1f, 0.3f)).sharedMaterial = new PhysicMaterial("ExpansionJoint");
            var events = new List<bool>();
            perception.expansionJoint.OnActivation += events.Add;
            Frames(2);
            // One 3.5 m jump carries the wheels across the joint between frames; the entry is
            // still reported, and the exit comes one frame later.
            Frames(1, () => root.position = new Vector3(0, 0.5f, 53.5f));
            Assert.Equal(new[] { true }, events);
            Frames(1);
            Assert.Equal(new[] { true, false }, events);

            Frames(1, () => root.position = new Vector3(0, 0.5f, 70));
            // Jumping away to z 70 and back to 48.88 leaves a wheel on the joint, reported as true
            // again.
            Frames(3, () => root.position = new Vector3(0, 0.5f, 48.88f));
            Assert.Equal(new[] { true, false, true }, events);
            // Removing the MultiTag takes the joint out of sight; the wheel still on it gets the
            // forced false within two frames.
            UnityEngine.Object.Destroy(joint.GetComponent<MultiTag>());
            Frames(2);
            Assert.Equal(new[] { true, false, true, false }, events);
        }

        [Fact]
        public void LaneDepartureWarningSensorFlagsTheFrontWheelOutOfLaneAndTimesIt()
        {
            var lane = perception.laneDeparture;
            // Held 3 m to the right for 25 frames, so rightOutTime is 25 × 0.02 = 0.5 s.
            Frames(25, () => root.position = new Vector3(3, 0.5f, 0));
            Assert.True(lane.rightOut && lane.wheelOut);
            Assert.False(lane.leftOut);
            Assert.Equal(0.5f, lane.rightOutTime, 2);
            Assert.Equal(0f, lane.leftOutTime);

            // One frame at x -1.5 swaps sides: the left time starts at one frame, 0.02 s, and the
            // right time drops to 0.
            Frames(1, () => root.position = new Vector3(-1.5f, 0.5f, 0));
            Assert.True(lane.leftOut);
            Assert.False(lane.rightOut);
            Assert.Equal(0.02f, lane.leftOutTime, 3);
            Assert.Equal(0f, lane.rightOutTime);
        }

        [Fact]
        public void ParkingSensorMeasuresTheNearestObstacleBehindInReverseWithTheEngineOn()
        {
            var parking = perception.parking;
            var events = new List<bool>();
            parking.onActivation += events.Add;
            var post = Box("Post", null, new Vector3(0.5f, 1, -3.5f), new Vector3(0.4f, 2, 0.2f));
            Box("Wall", null, new Vector3(-1, 1, -4.5f), new Vector3(1, 2, 0.2f));
            Action reverse = () => { vp.data.Set(Channel.Vehicle, VehicleData.GearboxGear, -1); vp.data.Set(Channel.Vehicle, VehicleData.EngineState, 1); };

            Frames(3, reverse);
            Assert.True(parking.isActivated && parking.isEntity);
            // The post's near face is at z -3.4 and the wall's at -4.4, 1 m farther, which is the
            // gap between 1.71 and 2.71.
            Assert.Equal(1.71f, parking.minDistanceRight, 3);
            Assert.Equal(2.71f, parking.minDistanceLeft, 3);
            // Relative distance is the nearest distance over 3: 1.71 / 3 ≈ 0.57.
            Assert.Equal(1.71f / 3f, parking.relativeDistance, 3);
            // 1 while the right side is nearer; with the post gone only the left wall remains and
            // it turns -1.
            Assert.Equal(1, parking.leftRightComparer);
            // The flag is up within three frames, but the activation event fires only by frame
            // seven.
            Assert.Empty(events);
            Frames(4, reverse);
            Assert.Equal(new[] { true }, events);

            UnityEngine.Object.Destroy(post.gameObject);
            Frames(2, reverse);
            // With nothing on the right its minimum is positive infinity and the overall minimum
            // falls back to the left 2.71.
            Assert.Equal(float.PositiveInfinity, parking.minDistanceRight);
            Assert.Equal(2.71f, parking.minDistance, 3);
            Assert.Equal(-1, parking.leftRightComparer);

            // Engine off clears the flag within three frames; the false event follows within four
            // more.
            Frames(3, () => vp.data.Set(Channel.Vehicle, VehicleData.EngineState, 0));
            Assert.False(parking.isActivated);
            Frames(4);
            Assert.Equal(new[] { true, false }, events);
        }

        [Fact]
        public void PowerLineSensorFlagsContactWhileTheBoomTouchesTheLine()
        {
            // The line occupies y 5.85 to 6.15 and runs 30 m along x at z 5.
            Observed("Line", new Vector3(0, 6, 5), new Vector3(30, 0.3f, 0.3f), Tags.PowerLine);
            var boom = Box("Boom", root, new Vector3(0, 2, 2), new Vector3(0.3f, 0.3f, 0.3f));
            var hook = Box("Hook", boom.transform, new Vector3(0, -0.2f, 0), new Vector3(0.3f, 0.3f, 0.3f));
            Frames(3);
            Assert.False(perception.powerLine.PowerLineDetected);

            boom.transform.localPosition = new Vector3(0, 5.5f, 5);
            Frames(2);
            Assert.True(perception.powerLine.PowerLineDetected);
            boom.transform.localPosition = new Vector3(0, 2, 5);
            Frames(2);
            Assert.False(perception.powerLine.PowerLineDetected);

            // Tagged Player, the same contact no longer counts.
            boom.gameObject.tag = hook.gameObject.tag = "Player";
            boom.transform.localPosition = new Vector3(0, 5.5f, 5);
            Frames(2);
            Assert.False(perception.powerLine.PowerLineDetected);
            Assert.Empty(FinalizeThenEnter(new Vector3(0, 6, 5)));
            Assert.False(perception.powerLine.PowerLineDetected);
        }

        [Fact]
        public void PrioritySensorSumsUpStopLightsRailwayReservedNodesAndEmergencyVehicles()
        {
            var priority = perception.priority;
            Box("Stop", null, new Vector3(2, 1, 15), new Vector3(0.2f, 2, 0.2f), false, Tags.StopSign);
            // Named RailwayCrossingLight and red, it counts as a railway stop; renamed
            // TrafficLight below, it no longer does.
            var light = Box("RailwayCrossingLight", null, new Vector3(-2, 2, 25), new Vector3(0.3f, 3, 0.3f), false, Tags.TrafficLight).gameObject.AddComponent<TSTrafficLight>();
            light.lightState = TSTrafficLight.LightType.Red;
            // A trigger tagged both ReservedNode and Pedestrian reports a pedestrian reserved node
            // but not a vehicle one.
            Box("Crossing", null, new Vector3(0, 0, 12), new Vector3(4, 0.1f, 3), true, Tags.ReservedNode, Tags.Pedestrian);
            Box("Ambulance", null, new Vector3(0, 1, -12), new Vector3(2, 2, 5), false, Tags.Vehicle, Tags.EmergencyVehicle);
            Box("Car", null, new Vector3(4, 1, 30), new Vector3(2, 2, 4), false, Tags.Vehicle);
            Frames(2);
            Assert.True(priority.detectedStop && priority.detectedTrafficLight && priority.detectedRailwayStop);
            Assert.Equal(Status.Approaching, priority.detectedStopStatus);
            Assert.Equal(TSTrafficLight.LightType.Red, priority.detectedTrafficLightColor);
            Assert.True(priority.detectedPedestrianReservedNode);
            Assert.False(priority.detectedVehicleReservedNode);
            Assert.True(priority.isEmergencyVehicleBehind);
            // The ambulance's front face is at z -12 + 2.5 = -9.5, so with the root at 0 the
            // distance is 9.5, and at root z 20 it becomes 29.5.
            Assert.Equal(9.5f, priority.emergencyVehicleDistance, 3);

            light.lightState = TSTrafficLight.LightType.Green;
            light.name = "TrafficLight";
            Frames(1, () => root.position = new Vector3(0, 0.5f, 20));
            // At root z 20 the stop at z 15 is behind (Crossed) and the light at z 25 still ahead
            // (Approaching).
            Assert.Equal(Status.Crossed, priority.detectedStopStatus);
            Assert.Equal(Status.Approaching, priority.detectedTrafficLightStatus);
            Assert.Equal(TSTrafficLight.LightType.Green, priority.detectedTrafficLightColor);
            Assert.False(priority.detectedRailwayStop);
            Assert.Equal(29.5f, priority.emergencyVehicleDistance, 3);

            // At z 200 everything is out of range; colour and status fall back to NoLights and
            // None.
            Frames(1, () => root.position = new Vector3(0, 0.5f, 200));
            Assert.False(priority.detectedStop || priority.detectedTrafficLight || priority.detectedPedestrianReservedNode);
            Assert.Equal(TSTrafficLight.LightType.NoLights, priority.detectedTrafficLightColor);
            Assert.Equal(Status.None, priority.detectedStopStatus);

            // At z -38.5 the ambulance, spanning z -14.5 to -9.5, is ahead rather than behind.
            Frames(1, () => root.position = new Vector3(0, 0.5f, -38.5f));
            Assert.False(priority.isEmergencyVehicleBehind);
        }

        [Fact]
        public void ProximityRadarSensorTellsWhichBandsAheadHoldEntities()
        {
            var radar = perception.radar;
            // The vehicle front is at z 1.6; Near's face at 5.6 is 4 m beyond it and Nearer's face
            // at 4.6 is 3 m beyond.
            Box("Near", null, new Vector3(0, 1, 1.6f + 4 + 0.1f), new Vector3(1, 2, 0.2f), false, Tags.Vehicle);
            Box("Nearer", null, new Vector3(0.8f, 1, 1.6f + 3 + 0.1f), new Vector3(1, 2, 0.2f), false, Tags.Vehicle);
            // Neither the box 6 m to the side nor the one behind changes the results below.
            Box("Aside", null, new Vector3(6, 1, 3), new Vector3(1, 2, 0.2f), false, Tags.Vehicle);
            Box("Behind", null, new Vector3(0, 1, -4), new Vector3(1, 2, 0.2f), false, Tags.Vehicle);
            Frames(1);
            // Bands end at 2, 5 and 10 m: entities at 3 and 4 m fall only in the second band, 2.5
            // m reaches neither and 3.5 m reaches Nearer.
            Assert.Equal(new[] { false, true, false }, radar.HasEntitiesInThisDistances(new[] { 2f, 5f, 10f }));
            Assert.False(radar.HasAnyEntityInFrontOf(2.5f));
            Assert.True(radar.HasAnyEntityInFrontOf(3.5f));

            // With the root at -5 the front is at -3.4, putting the two at 8 and 9 m, the third
            // band; Behind at z -4 lies within the vehicle's length.
            Frames(1, () => root.position = new Vector3(0, 0.5f, -5f));
            Assert.Equal(new[] { false, false, true }, radar.HasEntitiesInThisDistances(new[] { 2f, 5f, 10f }));

            // With the root at 3 the front is at 4.6: Nearer touches it and Near is 1 m off, both
            // in the first band.
            Frames(1, () => root.position = new Vector3(0, 0.5f, 3f));
            Assert.Equal(new[] { true, false, false }, radar.HasEntitiesInThisDistances(new[] { 2f, 5f, 10f }));
        }
    }
}
