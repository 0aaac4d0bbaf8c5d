/*
 * Drives the training-manager circuit lines end to end. A line is drawn in the editor over a box
 * of ground, edited and recoloured, then saved to a temporary exercise catalogue. It is then
 * reopened in the editor and finally loaded by the driving scene. Each step depends on the one
 * before: the catalogue written by SaveExercise is the file the later Start calls read, and each
 * Start resets the backbone scene before building its own. A second case checks that a line with a
 * point off the ground is refused.
 */
using System;
using System.IO;
using System.Linq;
using RouteCreator;
using TellaDor.Services.TrainingManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Program.Tests
{
    public class CircuitLineTests : IDisposable
    {
        public CircuitLineTests() => BackboneScene.Reset();
        /// <summary>
        /// Dispose also sets the global simulator mode back to Simulation, so a case run under
        /// another mode does not carry it into the next case.
        /// </summary>
        public void Dispose() { BackboneScene.Reset(); TellaDor.Configuration.SimMode.Current = TellaDor.SimulatorModes.SimulatorMode.Simulation; }

        [Fact]
        public void LineIsDrawnOnTheGroundClickedForANewNodeColouredSavedAndLoaded()
        {
            // A fresh catalogue path for each run, so no exercise saved by another run can be read
            // back.
            var catalogue = Path.Combine(Path.GetTempPath(), "cl-" + Guid.NewGuid().ToString("N") + ".xml");
            // The line starts over the trainee's vehicle, at the origin: its points lie on the ground under it.
            var scene = Start("TrainingManager", false, catalogue, "CL1", Make<VehicleInstaller>(), Make<CircuitLinesInstaller>());
            Ground();
            var lines = scene.Resolve<TrainingManagerEditorCircuitLinesManager>();
            // Points are given 5 m above the ground, and the floor points checked below lie at
            // y=0, so the line is projected down onto the collider that Ground builds.
            var line = lines.StartLine(new Vector3(0, 5, 0));
            lines.AddNode(new Vector3(10, 5, 0));
            lines.AddNode(new Vector3(20, 5, 10));
            lines.CloseLine();
            // One frame is run after closing the three-node line, before its drawn state is read.
            EngineLoop.Step();

            var data = line.lineData;
            Assert.True(line._isClosed);
            Assert.All(data.floorPoints, p => Assert.Equal(0f, p.y, 3));
            Assert.Equal("tmCircuitLineNode_1_fromLine_" + data.Id, data.nodes[1].name);
            // Node 0 to node 1 is (0,5,0) to (10,5,0), which is 10 m apart and is shown with one
            // decimal as "10.0 m".
            Assert.Equal("10.0 m", data.nodes[0].DistanceCanvas._distanceTextField.text);
            // Every distance canvas has a parent, so none is left at the scene root.
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<DistanceToNextNodeCanvas>(), c => c.transform.parent == null);
            var renderer = lines._lineRenderers[data.Id];
            var lr = renderer._unityEngineLineRender;
            // The Unity line renderer has one position per floor point, a width of 0.5 and a red
            // material.
            Assert.Equal((data.floorPoints.Count, 0.5f, Color.red), (lr.positionCount, lr.startWidth, lr.material.color));
            // The collider mesh has two vertices for each floor point.
            Assert.Equal(2 * data.floorPoints.Count, renderer._meshCollider.sharedMesh.vertices.Length);

            // A click on the drawn line at (5,0,0.2), between the first two nodes, adds a node
            // there.
            ExecuteEvents.ExecuteClick(renderer.gameObject, new PointerEventData { pointerPressRaycast = new RaycastResult { worldPosition = new Vector3(5, 0, 0.2f) } });
            Assert.Equal(4, data.nodes.nodeCount);
            // The node at index 1 is left off the line renderer path: the control path counts all
            // four nodes while the renderer path keeps three.
            Assert.False(data.nodes[1].IsPartOfLineRenderPath);
            Assert.Equal(4, data.controlPath.Length);
            Assert.Equal(3, data.lineRendererPath.Length);
            // Deleting that node brings the count back to three.
            lines.DeleteNode(data.nodes[1]);
            Assert.Equal(3, data.nodes.nodeCount);

            var preview = new GameObject("Preview");
            // The preview stays inactive while its components are added and injected, so Unity
            // runs their Awake and OnEnable only after activation, with the references already
            // set.
            preview.SetActive(false);
            var p = preview.AddComponent<ColorPreview>();
            p.colorPicker = preview.AddComponent<ColorPickerTM>();
            p.alphaSlider = preview.AddComponent<Slider>();
            scene.Container.InjectGameObject(preview);
            preview.SetActive(true);
            EngineLoop.Step();
            // The picker opens on the line's red, HSV (0,1,1), with alpha 1.
            Assert.Equal((new Vector3(0, 1, 1), 1f), (p.colorPicker.HSV, p.alphaSlider.value));
            p.colorPicker.Pick(new Color(0, 0, 1, 0.4f));
            // Picking a colour changes the line material at once, alpha 0.4 included.
            Assert.Equal(new Color(0, 0, 1, 0.4f), lr.material.color);

            // The exercise keeps the lines: reopened in the editor they are rebuilt as saved.
            ProjectContext.Instance.Resolve<ITrainingManagerEditorGlobalService>().SaveExercise();
            // The editor is started again on the same catalogue, this time without the vehicle
            // installer.
            lines = Start("TrainingManager", false, catalogue, "CL1", Make<CircuitLinesInstaller>()).Resolve<TrainingManagerEditorCircuitLinesManager>();
            var loaded = lines.Lines.Single();
            // The reloaded line has the three nodes left after the delete, the same number of
            // floor points, and is closed.
            Assert.Equal((3, data.floorPoints.Count, true), (loaded.lineData.nodes.nodeCount, loaded.lineData.floorPoints.Count, loaded._isClosed));
            Assert.Equal(new Color(0, 0, 1, 0.4f), loaded.lineData.LineColor);
            // Node 2 keeps the position it was given, (20,5,10), not the ground-projected one.
            Assert.Equal(new Vector3(20, 5, 10), loaded.lineData.nodes[2].transform.position);

            // The driving scene that plays the exercise loads its lines and spawns each renderer over the network, raised over the
            // ground; a free drive shows none.
            Start("Simulation", false, catalogue, "CL1", Make<VehicleInstaller>(), Make<TrainingManagerInstaller>(), Make<CircuitLinesInstaller>());
            // With TrainingManager_Exercise false, no circuit line renderer exists.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<CircuitLineRenderer>());
            scene = Start("Simulation", true, catalogue, "CL1", Make<VehicleInstaller>(), Make<TrainingManagerInstaller>(), Make<CircuitLinesInstaller>());
            lines = scene.Resolve<TrainingManagerEditorCircuitLinesManager>();
            var shown = Assert.Single(UnityEngine.Object.FindObjectsOfType<CircuitLineRenderer>());
            var sim = shown._unityEngineLineRender;
            // The simulation renderer's first point sits 0.05 above the ground top at y=0.
            Assert.Equal(0.05f, sim.GetPosition(0).y, 3);
            Assert.Equal(("CircuitLineSim", new Color(0, 0, 1, 0.4f)), (sim.material.name, sim.material.color));
            // The network id of the spawned renderer is stored on the manager's line.
            Assert.Equal(shown.GetComponent<UnityEngine.Networking.NetworkIdentity>().netId, lines.Lines.Single().networkId);
        }

        [Fact]
        public void LineWithAPointOffTheGroundIsNeitherClosedNorDrawn()
        {
            var scene = Start("TrainingManager", false, Path.Combine(Path.GetTempPath(), "cl-" + Guid.NewGuid().ToString("N") + ".xml"), "CL1", Make<CircuitLinesInstaller>());
            Ground();
            var lines = scene.Resolve<TrainingManagerEditorCircuitLinesManager>();
            var line = lines.StartLine(new Vector3(0, 5, 0));
            // (150,5,0) is outside the ground, which spans x from -100 to 100, so closing fails
            // and no renderer is created.
            lines.AddNode(new Vector3(150, 5, 0));
            lines.CloseLine();
            Assert.False(line._isClosed);
            Assert.Empty(lines._lineRenderers);
        }

        // A 200 m square of ground on layer 8 (P_Ground), its top at y=0.
        static void Ground()
        {
            var ground = new GameObject("Ground") { layer = 8 }.AddComponent<BoxCollider>();
            // A center y of -0.5 with a height of 1 puts the top face at y=0.
            ground.center = new Vector3(0, -0.5f, 0);
            ground.size = new Vector3(200, 1, 200);
        }

        /// <summary>
        /// Each installer gets its own GameObject, named after its type.
        /// </summary>
        internal static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        // The start's scene on the exercise of the catalogue file, loaded: the editor in training-manager mode, or the driving scene,
        // which plays the exercise when TrainingManager_Exercise is on; the project has the start's editor, vehicle and VR installers.
        internal static SceneContext Start(string mode, bool played, string catalogue, string exerciseId, params MonoInstaller[] installers)
        {
            // Resetting before the config is built lets a second Start in the same case replace
            // the earlier scene.
            BackboneScene.Reset();
            // The played flag becomes the TrainingManager_Exercise key, as the string true or
            // false.
            var config = BackboneScene.ConfigWith("SimMode", mode, "TrainingManager_Exercise", played ? "true" : "false",
                "TrainingManager_ExercisesFile", catalogue, "TrainingManager_ExerciseId", exerciseId);
            var project = new GameObject("G");
            var scene = BackboneScene.Start(config, new MonoInstaller[] { project.AddComponent<TrainingManagerEditorGlobalInstaller>(),
                project.AddComponent<VehicleGlobalInstaller>(), project.AddComponent<VRInstaller>() }, installers);
            // A tenth of a second of frames is run before the scene is returned.
            EngineLoop.Run(0.1f);
            return scene;
        }
    }
}
