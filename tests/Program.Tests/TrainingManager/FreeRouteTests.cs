/*
 * Exercises training-manager free routes: an entity walks a route drawn over a 400 m square of
 * ground, optionally trailed by extra entities, and the route is saved to a temporary catalogue
 * and replayed by the driving scene. Each case builds routes through the editor's free-route
 * manager held in fr. WalkingRoute closes a route and forces 5 m/s on its first node. Drive
 * reopens the catalogue in the driving scene after SaveExercise. fr refers to the last editor
 * opened and scene to the last scene started. Start and Make come from CircuitLineTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using MojoSharp.Parseator.Report;
using RouteCreator;
using TellaDor.Configuration;
using TellaDor.Services.TrainingManager;
using UnityEngine;
using VehicleDynamics;
using Xunit;
using Zenject;
using static Program.Tests.CircuitLineTests;

namespace Program.Tests
{
    // The TM editor with free routes (and the driver's camera) over a ground on the "P_Ground" layer.
    public class FreeRouteTests : IDisposable
    {
        SceneContext scene;
        TrainingManagerEditorFreeRouteManager fr;
        /// <summary>
        /// Unique per instance; xUnit creates a new instance for each case, so no two cases share a
        /// catalogue.
        /// </summary>
        readonly string catalogue = Path.Combine(Path.GetTempPath(), "fr-" + Guid.NewGuid().ToString("N") + ".xml");

        public FreeRouteTests()
        {
            OpenEditor();
            var ground = new GameObject("Ground");
            ground.layer = 8;
            var box = ground.AddComponent<BoxCollider>();
            box.center = new Vector3(0, -0.5f, 0);
            // The ground is 400 by 400 with its top at y=0, spanning -200 to 200 on x and z.
            box.size = new Vector3(400, 1, 400);
        }

        void OpenEditor()
        {
            scene = Start("TrainingManager", false, catalogue, "FR1", Make<VehicleInstaller>(), Make<EnvironmentInstaller>(), Make<CamerasInstaller>(),
                Make<TrainingManagerEditorInstaller>(), Make<FreeRoutesInstaller>());
            fr = scene.Resolve<TrainingManagerEditorFreeRouteManager>();
        }

        public void Dispose() { BackboneScene.Reset(); SimMode.Current = TellaDor.SimulatorModes.SimulatorMode.Simulation; }

        FreeRouteController Route(params Vector3[] nodes)
        {
            fr.CreateFreeRoute(nodes[0]);
            // CreateFreeRoute places the first node; the new route is the last in the list, and
            // the remaining nodes are added to it in order.
            var route = fr._freeRoutes.Last();
            foreach (var n in nodes.Skip(1)) fr.CreateFreeRouteNode(route, n);
            return route;
        }

        // A closed route that its entity walks at 5 m/s.
        FreeRouteController WalkingRoute(Vector3 from, Vector3 to)
        {
            var route = Route(from, to);
            // With two or more nodes, turning node creation off closes the route.
            fr.CreateFreeRouteNodeOnClick = false;
            // The forced speed goes on the selected node, here the first.
            fr._selectedNode = route.routeData.nodes[0];
            fr.SetForceSpeedBool(route, true);
            fr.SetForcedSpeed(route, 5f);
            return route;
        }

        // The driving scene that plays the saved exercise.
        void Drive() => scene = Start("Simulation", true, catalogue, "FR1", Make<VehicleInstaller>(), Make<TrainingManagerInstaller>(), Make<FreeRoutesInstaller>());

        [Fact]
        public void RouteIsCreatedClosedPlayedToItsEndAndDeletedOnConfirm()
        {
            // A route with a single node.
            var route = Route(new Vector3(0, 3, 0));
            var dialog = scene.Resolve<TMRuntimeDialog>();
            fr.CreateFreeRouteNodeOnClick = false;
            // Turning creation off is refused at this point: the flag stays on and a dialog opens.
            Assert.True(fr.CreateFreeRouteNodeOnClick && dialog.IsOpen);
            dialog.Close();
            // The second node is 20 m along x from the first.
            fr.CreateFreeRouteNode(route, new Vector3(20, 3, 0));
            var body = route.character.transform;
            // The entity stands 2.5 m behind the first node on x, at ground height, facing along
            // +x (yaw 90°).
            Assert.Equal(new Vector3(-2.5f, 0, 0), body.position);
            Assert.Equal(90f, body.eulerAngles.y, 1);
            fr.CreateFreeRouteNodeOnClick = false;
            // With two nodes, turning creation off now closes the route.
            Assert.True(route.isClosed);
            Assert.All(route.floorPath, p => Assert.Equal(0f, p.y, 3));
            fr.SetRouteLineRendererEnabled(route, false);
            // Hiding the route's line leaves its material at alpha 0.2 rather than removing it.
            Assert.Equal(0.2f, fr._lineRenderers[route.routeData.id]._unityEngineLineRender.material.color.a, 3);

            fr._selectedNode = route.routeData.nodes[0];
            fr.SetForceSpeedBool(route, true);
            fr.SetForcedSpeed(route, 5f);
            route.Play();
            EngineLoop.Run(1f, 0.05f);
            Assert.True(route.IsPlaying);
            // One second at 5 m/s leaves the entity between 3 and 7 on x.
            Assert.InRange(body.position.x, 3f, 7f);
            EngineLoop.Run(4f, 0.05f);
            Assert.False(route.IsPlaying);
            // Five seconds in all, and the walk has ended on the last node at x=20, to the nearest
            // metre.
            Assert.Equal(20f, body.position.x, 0);
            fr.SetLoop(route, true);
            route.Play();
            EngineLoop.Run(5f, 0.05f);
            // With looping on, the entity is still walking after five seconds; Stop then holds it
            // where it is.
            route.Stop();
            float x = body.position.x;
            EngineLoop.Run(1f, 0.05f);
            // A second of frames after Stop leaves x unchanged and the route not playing.
            Assert.Equal((x, false), (body.position.x, route.IsPlaying));
            route.Resume();
            EngineLoop.Run(1f, 0.05f);
            Assert.True(route.IsPlaying && body.position.x != x);
            fr.SetExtraEntitySeconds(route, 1f);
            fr.SetExtraEntity(route, true);
            // One follower per extra-entity second of the walk: 20 m at 5 m/s is 4 s, so there are
            // 4 followers.
            Assert.Equal(4, route.extraChars.Length);
            route.Play();
            EngineLoop.Run(2.5f, 0.05f);
            // After 2.5 s of play, two followers are active.
            Assert.Equal(2, route.extraChars.Count(c => c.gameObject.activeSelf));
            Assert.True(fr.isRouteExtraChar(route.extraChars[0].gameObject));

            // The followers' GameObjects are kept before deletion so their destruction can be
            // checked afterwards.
            var followers = route.extraChars.Select(c => c.gameObject).ToArray();
            fr.DeleteFreeRoute(route);
            // Deletion waits on the dialog: the route leaves the list only once the dialog is
            // confirmed.
            Assert.True(dialog.IsOpen);
            dialog.Confirm();
            Assert.Empty(fr._freeRoutes);
            EngineLoop.Step();
            // A frame later the entity and every follower are destroyed; Unity's overloaded ==
            // reports destroyed objects as null.
            Assert.True(body == null && followers.All(f => f == null));
        }

        [Fact]
        public void SavedRoutesAreRebuiltInTheEditorAndEachEntityKindPlaysInTheDrivingScene()
        {
            var route = WalkingRoute(Vector3.zero, new Vector3(20, 0, 0));
            // Only the first route is chased; in the driving scene its entity carries a
            // ChasedFreeRouteArrow.
            fr.SetChased(route, true);
            // The other two routes get a dog and a car instead of the default pedestrian.
            fr.SetEntity(WalkingRoute(new Vector3(0, 0, 30), new Vector3(20, 0, 30)), "Dog_PF");
            fr.SetEntity(WalkingRoute(new Vector3(0, 0, 60), new Vector3(20, 0, 60)), "Car_TM");
            var start = route.character.transform.position;
            ProjectContext.Instance.Resolve<ITrainingManagerEditorGlobalService>().SaveExercise();

            // Reopening the editor on the saved catalogue rebuilds all three routes.
            OpenEditor();
            var reopened = fr._freeRoutes[0];
            Assert.Equal((3, 2, true), (fr._freeRoutes.Count, reopened.routeData.nodes.NodeCount, reopened.isClosed));
            // The entity is put back exactly where it stood before the save.
            Assert.Equal(start, reopened.character.transform.position);

            Drive();
            var runtime = scene.Resolve<FreeRouteRuntimeManager>();
            // The runtime manager is ready and holds the three routes in the order they were
            // saved.
            Assert.Equal((true, 3), (runtime.IsServiceReady, runtime.Routes.Count));
            var driven = runtime.Routes[0];
            EngineLoop.Run(1f, 0.05f);
            // Spawned entities are clones, so the (Clone) suffix is removed before comparing
            // prefab names.
            Assert.Equal(new[] { "NPC_Pedestrian_PF", "Dog_PF", "Car_TM" }, runtime.Routes.Select(r => r.character.gameObject.name.Replace("(Clone)", "")));
            Assert.All(runtime.Routes, r => Assert.True(r.IsPlaying && r.character.transform.gameObject.activeInHierarchy));
            Assert.All(runtime.Routes, r => Assert.InRange(r.character.transform.position.x, 3f, 7f));
            var body = driven.character.transform;
            var arrow = body.GetComponentInChildren<ChasedFreeRouteArrow>();
            // netIdsSync maps the arrow's network id to the id of the entity that carries it.
            Assert.Equal(driven.character.netId, runtime.netIdsSync[arrow.netId]);
            EngineLoop.Run(4f, 0.05f);
            // Five seconds in, the walk is over and the chased entity stands on the last node at
            // x=20.
            Assert.Equal((false, 20f), (driven.IsPlaying, body.position.x));
        }

        [Fact]
        public void OnHitScriptRunsAsTheEntityWalksIntoTheTraineesVehicle()
        {
            var route = WalkingRoute(new Vector3(0, 0, -10), new Vector3(0, 0, 10));
            // The on-hit script changes the trainee vehicle's load level; this route crosses the
            // origin, from z=-10 to z=10.
            fr.UpdateMojoScriptsInManager(route, "UserVehicle.ChangeLoadLevel(0.25)");
            ProjectContext.Instance.Resolve<ITrainingManagerEditorGlobalService>().SaveExercise();

            Drive();
            var cargo = scene.Resolve<IVehicleService>().MainVehicle.Dynamics.GetInteriorComponent<ICargo>();
            // Nothing is loaded before the hit.
            Assert.Equal(0f, cargo.LoadWeight);
            // Polls up to 200 frames, sleeping 5 ms between them, and stops as soon as the load
            // changes, so the check does not depend on the exact frame of the hit.
            for (int i = 0; i < 200 && cargo.LoadWeight == 0f; i++) { Thread.Sleep(5); EngineLoop.Step(); }
            // A load level of 0.25 ends as a load weight of 625.
            Assert.Equal(625f, cargo.LoadWeight);
        }

        [Fact]
        public void RouteWithAPointOffTheGroundStaysOpenAndSwitchesTheTerrainsOffAgain()
        {
            // A disabled terrain collider on layer 9, far from the route.
            var terrain = new GameObject("Terrain") { layer = 9 };
            terrain.transform.position = new Vector3(1000, 0, 1000);
            var collider = terrain.AddComponent<TerrainCollider>();
            collider.enabled = false;
            // The second node at x=300 is outside the ground's ±200, so the route cannot be
            // closed.
            var route = Route(Vector3.zero, new Vector3(300, 0, 0));
            fr.CreateFreeRouteNodeOnClick = false;
            // The route stays open and the terrain collider is left disabled.
            Assert.Equal((false, false), (route.isClosed, collider.enabled));
        }

        [Fact]
        public void FollowersFitTheForcedSpeedsAndTheLastNodeIsDeleted()
        {
            var route = Route(Vector3.zero, new Vector3(20, 0, 0), new Vector3(40, 0, 0));
            fr.CreateFreeRouteNodeOnClick = false;
            // Nodes 0 and 1 are selected in turn: 5 m/s is forced on the first 20 m segment and 10
            // m/s on the second.
            for (int i = 0; i < 2; i++)
            {
                fr._selectedNode = route.routeData.nodes[i];
                fr.SetForceSpeedBool(route, true);
                fr.SetForcedSpeed(route, 5f * (i + 1));
            }
            fr.SetExtraEntitySeconds(route, 1f);
            fr.SetExtraEntity(route, true);
            // 4 s at 5 m/s and 2 s at 10 m/s.
            Assert.Equal(6, route.extraChars.Length);
            // Deleting the last node leaves the other two.
            route.DeleteNode(route.routeData.nodes[2]);
            Assert.Equal(2, route.routeData.nodes.NodeCount);
        }

        [Fact]
        public void AFollowerThatBrakesToAStopLeavesTheEntityPlaying()
        {
            var route = Route(Vector3.zero, new Vector3(20, 0, 0), new Vector3(40, 0, 0));
            fr.CreateFreeRouteNodeOnClick = false;
            // An initial speed of 10 m/s, with no forced speeds.
            fr.SetInitialSpeed(route, 10f);
            fr.SetExtraEntitySeconds(route, 1f);
            fr.SetExtraEntity(route, true);
            route.Play();
            EngineLoop.Run(1.9f, 0.05f);
            var body = route.character.transform;
            // x beyond 20 puts the entity on the second segment.
            Assert.True(body.position.x > 20f);
            // The entity has left the first node behind; the followers on its segment now brake to a stop there.
            fr._selectedNode = route.routeData.nodes[0];
            // Brake intensity goes on the selected first node.
            fr.SetBrakeIntensity(route, 20f);
            EngineLoop.Run(0.8f, 0.05f);
            // Eight tenths of a second later the first follower has been deactivated, while the
            // entity itself is still active and playing.
            Assert.Equal((true, true, false), (route.IsPlaying, body.gameObject.activeSelf, route.extraChars[0].gameObject.activeSelf));
        }

        [Fact]
        public void ValidationRefusesDuplicateNamesAndOnHitScriptsThatDoNotParseAndRoutesSaveAsXml()
        {
            var a = Route(Vector3.zero, new Vector3(10, 0, 0));
            var b = Route(new Vector3(0, 0, 20), new Vector3(10, 0, 20));
            // Routes are created with distinct default names.
            Assert.NotEqual(a.routeData.name, b.routeData.name);
            Assert.Equal(0, fr.Validate());
            fr.SetRouteName(b, a.routeData.name);
            // A duplicate name makes Validate return code 14; 0 means nothing is wrong.
            Assert.Equal(14, fr.Validate());
            fr.SetRouteName(b, "B");
            fr.UpdateMojoScriptsInManager(b, "if speed < 5 then Horn.Play() end");
            // A script that parses is accepted.
            Assert.Equal(0, fr.Validate());
            fr.UpdateMojoScriptsInManager(b, "if speed < then Horn.Play( end");
            // The unparsable script gives code 23, and FirstWrongItem names route B.
            Assert.Equal((23, "B"), (fr.Validate(), fr.FirstWrongItem()));
            // ParseReporter finds no errors in a script using assignment, arithmetic, while, not,
            // comparison and a call with a string argument.
            Assert.Empty(ParseReporter.Report("x = 1 + y; while not (x == 3) do Car.Stop(x, \"a\") end").GetAllErrors());

            var sb = new System.Text.StringBuilder();
            // WriteXml writes the route's contents inside an element that the caller opens and
            // closes.
            using (var w = XmlWriter.Create(sb)) { w.WriteStartElement("Route"); b.WriteXml(w); w.WriteEndElement(); }
            var loaded = new FreeRouteController();
            // MoveToContent puts the reader on the Route element before ReadXml reads it.
            using (var r = XmlReader.Create(new StringReader(sb.ToString()))) { r.MoveToContent(); loaded.ReadXml(r); }
            Assert.Equal(("B", 2), (loaded.routeData.name, loaded.routeData.nodeSettingsSerializable.Count));
            // The second node's position survives the round trip.
            Assert.Equal(new Vector3(10, 0, 20), loaded.routeData.nodeSettingsSerializable[1].NodePos);
        }
    }
}
