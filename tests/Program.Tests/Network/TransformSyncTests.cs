/*
 * Tests the networked transform sync with a host copy and a client copy of each object in one
 * process. The constructor starts the backbone scene with the sync installer, listens on port 7777
 * and connects a loopback client. Spawn creates both copies through the creation service under the
 * same net id. The test moves the host copy, which has server flags and authority, and reads the
 * client copy after engine steps. Dispose resets both the server and the scene, so each test gets
 * a fresh listener.
 */
using System;
using System.Linq;
using TellaDor.Services;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Zenject;

namespace Program.Tests
{
    // The simulator (host, with authority) and the instructor station (client) as two copies of each networked object in one
    // process, created by the program's creation service and linked by the UNet loopback.
    public class TransformSyncTests : IDisposable
    {
        /// <summary>
        /// Taken from the scene so that every copy goes through the program's creation rules.
        /// </summary>
        readonly IGameObjectCreationService creation;
        /// <summary>
        /// Shared net id for the next spawned pair; it starts at 1 after the first increment.
        /// </summary>
        uint lastId;

        public TransformSyncTests()
        {
            BackboneScene.Reset();
            creation = BackboneScene.Start(null, new GameObject("Net").AddComponent<NetworkSyncInstaller>()).Resolve<IGameObjectCreationService>();
            NetworkServer.Listen(7777);
            new NetworkClient().Connect("127.0.0.1", 7777);
        }

        public void Dispose()
        {
            NetworkServer.Reset();
            BackboneScene.Reset();
        }

        (GameObject sim, GameObject pi) Spawn(GameObject prefab)
        {
            lastId++;
            // Copies are made host first, so copies[0] is the simulator and copies[1] the
            // instructor. The identity flags are set while the copy is still inactive, before
            // SetActive(true).
            var copies = new[] { true, false }.Select(host =>
            {
                var go = creation.Create(prefab);
                var id = go.GetComponent<NetworkIdentity>();
                id.netId = lastId; id.isServer = host; id.isClient = true; id.hasAuthority = host;
                go.SetActive(true);
                return go;
            }).ToArray();
            return (copies[0], copies[1]);
        }

        /// <summary>
        /// Prefabs are kept inactive. Passing withSync false lets a test see what the creation
        /// service adds on its own.
        /// </summary>
        static GameObject Prefab<T>(string name, bool withSync = true) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<T>();
            if (withSync) go.AddComponent<TransformSync>();
            return go;
        }

        [Fact]
        public void InstructorCopyFollowsTheSimulatorsVehicleBehindItWithRespawnAndParking()
        {
            var (sim, pi) = Spawn(Prefab<VehicleMeshDescriptor>("Truck"));
            // The simulator moves at 10 m/s in 0.02 s steps for two seconds, about a hundred
            // frames.
            float simAt(float t) => 10f * t;
            float x = 0; int moved = 0;
            for (float t = 0; t < 2f; t += 0.02f)
            {
                sim.transform.position = new Vector3(simAt(t), 0, 0);
                EngineLoop.Step(0.02f);
                if (pi.transform.position.x != x) moved++;
                x = pi.transform.position.x;
            }
            // The copy changes position on more than 60 frames even though snapshots arrive at 10
            // Hz.
            Assert.True(moved > 60, "moves every frame between the 10 Hz snapshots: " + moved);
            // It ends 2 to 6 m behind the final 20 m, which is 0.2 to 0.6 s of delay at 10 m/s.
            Assert.InRange(x, simAt(2f) - 10f * 0.6f, simAt(2f) - 10f * 0.2f);

            // For 65 frames (1.3 s) after a jump to 500 m, the copy is either still at or below 20
            // m or exactly at 500, never in between.
            sim.transform.position = new Vector3(500, 0, 0);
            for (int i = 0; i < 65; i++)
            {
                EngineLoop.Step(0.02f);
                Assert.True(pi.transform.position.x == 500f || pi.transform.position.x <= 20f, "a jump over 40 m snaps");
            }
            Assert.Equal(500f, pi.transform.position.x);

            sim.transform.SetPositionAndRotation(new Vector3(3, 0, 4), Quaternion.Euler(0, 90, 0));
            // Respawn puts position and rotation on the copy after one step, and half a second
            // later it has not drifted.
            sim.GetComponent<TransformSync>().Respawn(sim.transform.position, sim.transform.rotation);
            EngineLoop.Step(0.02f);
            Assert.Equal(new Vector3(3, 0, 4), pi.transform.position);
            Assert.Equal(90f, pi.transform.rotation.eulerAngles.y, 2);
            EngineLoop.Run(0.5f);
            Assert.Equal(new Vector3(3, 0, 4), pi.transform.position);

            // Deactivating the host copy parks the client copy at 50000 on each axis within half a
            // second.
            sim.SetActive(false);
            EngineLoop.Run(0.5f);
            Assert.Equal(new Vector3(50000, 50000, 50000), pi.transform.position);
        }

        [Fact]
        public void NothingIsSentWhileNoStationIsLinked()
        {
            // The server restarts without a client connecting, so after a second of steps the
            // client copy is still at the origin.
            NetworkServer.Reset();
            NetworkServer.Listen(7777);
            var (sim, pi) = Spawn(Prefab<VehicleMeshDescriptor>("Truck"));
            sim.transform.position = new Vector3(5, 0, 0);
            EngineLoop.Run(1f);
            Assert.Equal(Vector3.zero, pi.transform.position);
        }

        [Fact]
        public void OnlyTheObjectsOfItsKindKeepTheSync()
        {
            // Both prefabs are built the same way and differ only in name. The Crate loses the
            // TransformSync its prefab had, while Pedestrian_01 keeps it.
            var (sim, _) = Spawn(Prefab<BoxCollider>("Crate"));
            Assert.Null(sim.GetComponent<TransformSync>());
            var (pedestrian, _) = Spawn(Prefab<BoxCollider>("Pedestrian_01"));
            Assert.NotNull(pedestrian.GetComponent<TransformSync>());
        }

        [Fact]
        public void BellowsAndTriangleJointPartsAreSyncedWithTheirObject()
        {
            // A tram whose prefab has no TransformSync: the bellows add one.
            var prefab = Prefab<BellowsDescriptor>("Tram", withSync: false);
            // Builds a root with three segments under the bellows object and a Tow child whose
            // triangle joint points at its own Triangle child. Both sync helpers sit on the
            // prefab.
            var root = new GameObject("root").transform;
            root.SetParent(prefab.transform, false);
            for (int i = 0; i < 3; i++) new GameObject("segment" + i).transform.SetParent(root, false);
            prefab.AddComponent<VehicleBellowSync>();
            var tow = new GameObject("Tow");
            tow.transform.SetParent(prefab.transform, false);
            tow.AddComponent<TriangleJointDescriptor>().triangle = new GameObject("Triangle").transform;
            tow.GetComponent<TriangleJointDescriptor>().triangle.SetParent(tow.transform, false);
            tow.AddComponent<TriangleJointSync>();

            var (sim, pi) = Spawn(prefab);
            // On the created copy both helpers are gone. The sync list holds the object, the three
            // segments in child order and the triangle.
            Assert.Null(sim.GetComponent<VehicleBellowSync>());
            Assert.Null(sim.GetComponentInChildren<TriangleJointSync>());
            var synced = sim.GetComponent<TransformSync>().transformsToSync.Select(s => s.transform.name).ToArray();
            Assert.Equal(new[] { "Tram(Clone)", "segment0", "segment1", "segment2", "Triangle" }, synced);

            var segment = sim.transform.Find("root").GetChild(1);
            var triangle = sim.transform.Find("Tow").Find("Triangle");
            // A segment's local rotation, the triangle's local position and the object's position
            // all reach the client within 1.5 s.
            segment.localRotation = Quaternion.Euler(0, 30, 0);
            triangle.localPosition = new Vector3(0, 0, -2);
            sim.transform.position = new Vector3(20, 0, 5);
            EngineLoop.Run(1.5f);
            Assert.Equal(new Vector3(20, 0, 5), pi.transform.position);
            Assert.Equal(30f, pi.transform.Find("root").GetChild(1).localRotation.eulerAngles.y, 2);
            Assert.Equal(-2f, pi.transform.Find("Tow").Find("Triangle").localPosition.z, 3);

            // A respawn moves the object; its parts keep their pose on it.
            sim.transform.SetPositionAndRotation(new Vector3(3, 0, 4), Quaternion.Euler(0, 90, 0));
            sim.GetComponent<TransformSync>().Respawn(sim.transform.position, sim.transform.rotation);
            // After one step the client object is at the new place, while the segment keeps its 30
            // degrees and the triangle its -2 m.
            EngineLoop.Step(0.02f);
            Assert.Equal(new Vector3(3, 0, 4), pi.transform.position);
            Assert.Equal(30f, pi.transform.Find("root").GetChild(1).localRotation.eulerAngles.y, 2);
            Assert.Equal(new Vector3(0, 0, -2), pi.transform.Find("Tow").Find("Triangle").localPosition);
        }
    }
}
