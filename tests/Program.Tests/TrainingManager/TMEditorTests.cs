/*
 * Checks the training-manager editor scene against an exercise catalogue written to a temporary
 * XML file. Items saved in an exercise are rebuilt when the editor opens, and newly placed items
 * get records in the exercise. Command execute, undo and redo keep those records in step with the
 * scene objects. The catalogue loader keeps the first template for a duplicate id and throws on a
 * malformed file. The route creator stores user and traffic routes in the exercise. Catalogue
 * writes templates to a new file, and Editor opens exercise EX1 from it, reading and saving
 * through the project-level global editor service.
 */
using System;
using System.IO;
using System.Linq;
using TellaDor;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using TrainingManager;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Zenject;

namespace Program.Tests
{
    public class TMEditorTests : IDisposable
    {
        public TMEditorTests() => BackboneScene.Reset();
        public void Dispose() { BackboneScene.Reset(); SimMode.Current = TellaDor.SimulatorModes.SimulatorMode.Simulation; }

        /// <summary>
        /// One GameObject per installer, named after its type.
        /// </summary>
        static T Installer<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        static string Catalogue(params ExerciseTemplate[] exercises)
        {
            var db = new ExerciseTemplateDB();
            foreach (var e in exercises) db.AddTemplate(e);
            // A new file name each time, so the catalogues of different cases never mix.
            var file = Path.Combine(Path.GetTempPath(), "tm-exercises-" + Guid.NewGuid().ToString("N") + ".xml");
            ExerciseTemplateDB.SaveExerciseTemplateFile(db, file);
            return file;
        }

        // The editor scene in training-manager mode over the given catalogue file, with the scene's entities given.
        static SceneContext Editor(string catalogue, params GameObject[] entities)
        {
            // Every editor opens the exercise with id EX1.
            var config = BackboneScene.ConfigWith("SimMode", "TrainingManager", "TrainingManager_ExercisesFile", catalogue, "TrainingManager_ExerciseId", "EX1");
            var services = Installer<SceneServicesInstaller>();
            // The given entities are handed to the scene services installer before the scene is
            // started.
            services.entities.AddRange(entities);
            var scene = BackboneScene.Start(config, new MonoInstaller[] { Installer<TrainingManagerEditorGlobalInstaller>() }, services, Installer<TrainingManagerEditorInstaller>());
            // A tenth of a second of frames is run before the scene is returned.
            EngineLoop.Run(0.1f);
            return scene;
        }

        [Fact]
        public void EditorRestoresTheSavedExerciseAndPlacesAnAssetWithItsPanel()
        {
            var saved = new ExerciseTemplate { Id = "EX1" };
            // One spawn point, one trigger turned 90° about y and one log-sim asset, each with its
            // own id.
            saved.TrainingManagerExercise.SpawnPoints.Add(new TMSpawnPoint { Id = 3, Name = "Start", Position = new Vector3(1, 0, 1) });
            saved.TrainingManagerExercise.Triggers.Add(new TMTrigger { Id = 4, Name = "Gate", Position = new Vector3(5, 0, 5), Angle = new Vector3(0, 90, 0) });
            saved.TrainingManagerExercise.LogSimAssets.Add(new TMLogSimAsset { Id = 5, Name = "Crate", Prefab = "Crate", Position = new Vector3(8, 0, 8) });
            var crate = new GameObject("Crate");
            // The crate's registry GUID is what the asset record stores as Guid below.
            crate.AddComponent<TellaDor.Services.Registry.RegistrableIdentity>().GUID = "g-crate";
            var scene = Editor(Catalogue(saved), crate);
            var tm = scene.Resolve<ITrainingManagerEditorSceneService>();
            Assert.True(((IService)tm).IsServiceReady);
            // Rebuilt objects are named after their kind and record id: SpawnPoint_3, Trigger_4
            // and Crate_5.
            var spawn = GameObject.Find("SpawnPoint_3");
            Assert.Equal(new Vector3(1, 0, 1), spawn.transform.position);
            Assert.Equal(90f, GameObject.Find("Trigger_4").transform.eulerAngles.y, 3);
            var global = ProjectContext.Instance.Resolve<ITrainingManagerEditorGlobalService>();
            // The log-sim asset is the only object held by the log-sim assets manager.
            Assert.Equal(new[] { GameObject.Find("Crate_5") }, global.TMLogSimAssetsManager.Objects);

            // Placing an item adds its record to the exercise's Assets list and names the object
            // after the prefab and the record id.
            var item = tm.CreateItem(crate, TMItemType.Asset, new Vector3(2, 0, 3), Quaternion.identity);
            var record = global.Exercise.TrainingManagerExercise.Assets.Single();
            Assert.Equal("Crate_" + record.Id, item.name);
            // The record keeps the source object's name as Prefab, along with its GUID and the
            // placed position.
            Assert.Equal(("Crate", "g-crate", new Vector3(2, 0, 3)), (record.Prefab, record.Guid, record.Position));
            var panel = item.transform.Find("AssetOptions_" + record.Id);
            // The options panel is a child named after the record id, 2.5 above the item.
            Assert.Equal(new Vector3(0, 2.5f, 0), panel.localPosition);
            // The panel's controller holds the same record instance, not a copy.
            Assert.Same(record, panel.GetComponent<AssetController>().Record);
            ExecuteEvents.ExecuteClick(item, new PointerEventData());
            // A click on the item leaves the panel inactive.
            Assert.False(panel.gameObject.activeSelf);
            // A second crate is numbered 2 in the Assets list, unaffected by the log-sim asset's
            // id 5.
            Assert.Equal("Crate_2", tm.CreateItem(crate, TMItemType.Asset, Vector3.zero, Quaternion.identity).name);

            // The pallet prefab comes from the item creator manager, and pallets are numbered in
            // their own list, starting at Pallet_1.
            var pallet = tm.CreateItem(scene.Resolve<ItemCreatorManager>().GetPrefab(TMItemType.Pallet), TMItemType.Pallet, new Vector3(6, 0, 6), Quaternion.identity);
            Assert.Equal(("Pallet_1", new Vector3(6, 0, 6)), (pallet.name, global.Exercise.TrainingManagerExercise.Pallets.Single().Position));
        }

        [Fact]
        public void CommandsExecuteAndUndoKeepingTheExerciseXmlInStep()
        {
            // The catalogue starts with no exercise; after SaveExercise it holds EX1, as the
            // reload below shows.
            var file = Catalogue();
            var scene = Editor(file);
            var tm = scene.Resolve<ITrainingManagerEditorSceneService>();
            var global = ProjectContext.Instance.Resolve<ITrainingManagerEditorGlobalService>();
            var spawns = global.Exercise.TrainingManagerExercise.SpawnPoints;
            // Any object with a SpawnPointController serves as the prefab.
            var prefab = new GameObject("SpawnPoint").AddComponent<SpawnPointController>().gameObject;
            var create = new CreateItemCommand(prefab, TMItemType.SpawnPoint, new Vector3(4, 0, 4), tm);
            tm.Commands.Execute(create);
            // Executing the create command adds one record and an object named SpawnPoint_1.
            var go = GameObject.Find("SpawnPoint_1");
            Assert.Single(spawns);
            tm.Commands.Undo();
            Assert.Empty(spawns);
            // Undo removes the record and deactivates the object without destroying it.
            Assert.False(go.activeSelf);
            tm.Commands.Redo();
            // Redo reuses the same object rather than making a new one.
            Assert.Same(go, GameObject.Find("SpawnPoint_1"));
            Assert.Single(spawns);

            // Each command is given the old and the new value; undo puts the old one back.
            tm.Commands.Execute(new MoveItemCommand(go, go.transform.position, new Vector3(9, 0, 1)));
            tm.Commands.Execute(new RotateItemCommand(go, go.transform.rotation, Quaternion.Euler(0, 45, 0)));
            var part = new GameObject("Part");
            part.transform.SetParent(go.transform);
            // The scale command works on a child of the item and sets its local scale.
            tm.Commands.Execute(new ScaleItemCommand(part, Vector3.one, new Vector3(2, 2, 2)));
            Assert.Equal(new Vector3(2, 2, 2), part.transform.localScale);
            // The move and the rotation are written into the spawn point record.
            Assert.Equal(new Vector3(9, 0, 1), spawns[0].Position);
            Assert.Equal(45f, spawns[0].Angle.y, 3);
            // The two undos revert the scale and then the rotation, leaving the move in place.
            tm.Commands.Undo(); tm.Commands.Undo();
            Assert.Equal(0f, spawns[0].Angle.y, 3);
            // Deleting removes the record, and the undo that follows brings it back.
            tm.Commands.Execute(new DeleteItemCommand(go));
            Assert.Empty(spawns);
            tm.Commands.Undo();
            global.SaveExercise();
            var reloaded = ExerciseTemplateDB.LoadExerciseTemplateFile(file, true).GetTemplate("EX1").TrainingManagerExercise.SpawnPoints.Single();
            // Saving and reloading the file gives SpawnPoint_1 at the moved position (9,0,1).
            Assert.Equal(("SpawnPoint_1", new Vector3(9, 0, 1)), (reloaded.Name, reloaded.Position));

            // An undone creation dropped by a new command is destroyed.
            var second = new CreateItemCommand(prefab, TMItemType.SpawnPoint, Vector3.zero, tm);
            tm.Commands.Execute(second);
            tm.Commands.Undo();
            // This move on go, after the undo, is the new command that drops second from the redo
            // side.
            tm.Commands.Execute(new MoveItemCommand(go, go.transform.position, Vector3.zero));
            EngineLoop.Step();
            Assert.Null(GameObject.Find("SpawnPoint_2"));
            // Only the first spawn point's record remains.
            Assert.Single(spawns);
        }

        [Fact]
        public void CatalogueKeepsFirstIdRefusesEncryptedFilesAndInstructorOptionsParse()
        {
            var db = new ExerciseTemplateDB();
            db.AddTemplate(new ExerciseTemplate { Id = "EX1", Name = "Parking" });
            // Two templates share the id EX1.
            db.AddTemplate(new ExerciseTemplate { Id = "EX1", Name = "dup" });
            db.AddTemplate(new ExerciseTemplate { Id = "EX2" });
            var file = Path.GetTempFileName();
            ExerciseTemplateDB.SaveExerciseTemplateFile(db, file);
            var loaded = ExerciseTemplateDB.LoadExerciseTemplateFile(file, true);
            // The first one added wins: EX1 is still named Parking.
            Assert.Equal("Parking", loaded.GetTemplate("EX1").Name);
            // An unknown id gives null rather than throwing.
            Assert.Null(loaded.GetTemplate("zz"));
            // With the flag false, loading this file throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => ExerciseTemplateDB.LoadExerciseTemplateFile(file, false));
            // A malformed catalogue fails to load and leaves its file closed.
            File.WriteAllText(file, "<ExercisesDB><Exercise");
            // The truncated XML makes the load throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ExerciseTemplateDB.LoadExerciseTemplateFile(file, true));
            // Opening with FileShare.None fails while any handle to the file is open, so this line
            // shows the failed load released the file.
            new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();

            // Only the global installer runs, with two instructor keys; the scene itself has no
            // installers.
            BackboneScene.Start(BackboneScene.ConfigWith("Instructor_Transmission", "SEMIAUTOMATIC", "Instructor_Billboard", "SENAT"),
                new MonoInstaller[] { Installer<TrainingManagerEditorGlobalInstaller>() }, new MonoInstaller[0]);
            var instructor = ProjectContext.Instance.Resolve<IConfigInstructor>();
            // SEMIAUTOMATIC is read as TransmissionType.AUTOMATIC, and SENAT as
            // InstructorBillboard.SENAT.
            Assert.Equal((TransmissionType.AUTOMATIC, InstructorBillboard.SENAT), (instructor.ProductInstVehicleTransmission, instructor.ProductInstVehicleBillboard));
            // These three values make the ConfigInstructor constructor throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new ConfigInstructor("Truck", "manual", "ST"));
        }
    

        [Fact]
        public void RouteCreatorStoresUserAndTrafficRoutesInTheExerciseWithUniqueTrafficNames()
        {
            var saved = new ExerciseTemplate { Id = "EX1" };
            var old = new RouteCreator.Route();
            old.info.name = "X";
            old.points.AddRange(new[] { Vector3.zero, new Vector3(0, 0, 30) });
            // A saved traffic route named X with two points.
            saved.TrainingManagerExercise.Routes.traffic.Add(old);
            var file = Catalogue(saved);
            var scene = Editor(file);
            var routes = ProjectContext.Instance.Resolve<ITrainingManagerEditorGlobalService>().Exercise.TrainingManagerExercise.Routes;
            var creator = scene.Resolve<RouteCreatorManager>();
            // Finds the single route creator manager that is in editing mode, which is the one
            // just created.
            RouteCreator.RouteCreatorManager Editing() => UnityEngine.Object.FindObjectsOfType<RouteCreator.RouteCreatorManager>().Single(m => m.Editing);
            var shown = UnityEngine.Object.FindObjectsOfType<RouteCreator.RouteCreatorManager>().Single(m => m.Route.info.name == "X");
            // The saved route is drawn with one visor position per point.
            Assert.Equal(2, shown.Visor.positionCount);

            creator.CreateUserVehicleRoute();
            var user = Editing();
            user.AddPoint(new Vector3(1, 0, 1));
            // A one-point route cannot be completed; after a second point is added, it can.
            Assert.False(user.CompleteRoute());
            user.AddPoint(new Vector3(9, 0, 1));
            Assert.True(user.CompleteRoute());
            // The completed user route is stored in the exercise.
            Assert.Equal(2, routes.userVehicle.points.Count);

            creator.CreateTrafficRoute(new[] { VehicleFactory.TrafficVehicleInfo.Id.Bus, VehicleFactory.TrafficVehicleInfo.Id.Truck });
            var traffic = Editing();
            traffic.Editor.Name = "X";
            traffic.AddPoint(Vector3.zero); traffic.AddPoint(Vector3.one);
            traffic.CompleteRoute();
            // The new route is the second traffic route, with the vehicle types stored as the
            // integers 3 and 2, in the order given.
            Assert.Equal(new[] { 3, 2 }, routes.traffic[1].info.vehicleType);
            // The name X now appears twice, and Validate reports code 15.
            Assert.Equal(15, creator.Validate());
            traffic.Editor.Delete();
            Assert.Single(routes.traffic);
            // Deleting the route through its editor removes it from the exercise, and Validate
            // returns 0.
            Assert.Equal(0, creator.Validate());

            // Leaving the editor scene takes the route managers away; the exercise keeps its traffic route.
            scene.Resolve<IOrchestrator>().FinalizeScene();
            EngineLoop.Step();
            // After a frame, no route creator manager is left.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<RouteCreator.RouteCreatorManager>());
            // The saved traffic route still has its two points.
            Assert.Equal(2, routes.traffic.Single().points.Count);

            // The editor is opened again (the project context stays over a scene load): it shows the user route and saves it.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Editor");
            // A new scene context is created with only the scene services and editor installers,
            // without BackboneScene.Start, so the exercise comes from the first scene's project
            // context.
            SceneContext.Create(Installer<SceneServicesInstaller>(), Installer<TrainingManagerEditorInstaller>()).Run();
            EngineLoop.Run(0.1f);
            // The user route made earlier is drawn again with two positions.
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<RouteCreator.RouteCreatorManager>().Single(m => m.Route == routes.userVehicle).Visor.positionCount);
            ProjectContext.Instance.Resolve<ITrainingManagerEditorGlobalService>().SaveExercise();
            // Reloading the catalogue file shows the user route was saved with its two points.
            Assert.Equal(2, ExerciseTemplateDB.LoadExerciseTemplateFile(file, true).GetTemplate("EX1").TrainingManagerExercise.Routes.userVehicle.points.Count);
        }
    }
}
