/*
 * Starts the training-manager driving scene with an exercise catalogue written to a temporary XML
 * file, then checks how the scene service runs it. The checks cover steps that place triggers and
 * attach scripts, objectives, audio and media paths, and scripts run by VirtualMachine either
 * unthreaded or on their own thread. The constructor loads the scene for each test; tests that
 * need other scripts, no auto-start or the configuration's own exercise call Load again, and Load
 * resets the scene first. Until and MirrorsStayRegulated keep stepping frames while threaded
 * scripts run, so that their calls, carried out through the main thread, take effect. Vars and
 * Stack read a machine's state through Log.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MojoSharp;
using MojoSharp.Compilator;
using MojoSharp.IO;
using MojoSharp.Machine;
using MojoSharp.SmartObjects;
using TellaDor;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using TrainingManager;
using UnityEngine;
using VehicleDynamics;
using VehiclePhysics;
using Xunit;
using Zenject;
using I = MojoSharp.Common.InstructionId;

namespace Program.Tests
{
    // The driving scene of a training-manager exercise (TrainingManager_Exercise on) with the forklift, loaded by the
    // orchestrator with the exercise that the configuration names in a catalogue.
    public class TrainingExerciseTests : IDisposable
    {
        SceneContext scene;
        TrainingManagerSceneService tm;
        object[] busAtStart; // the RPM and gear that the exercise's scripts find on the bus as it starts

        /// <summary>
        /// Each test starts from a scene that auto-starts the catalogue's TM1 template with only
        /// the Main runtime script.
        /// </summary>
        public TrainingExerciseTests() => Load(true, TestCatalogue());

        // The scene as the start loads it, with the configuration's keys changed as given.
        void Load(bool autoStart, params string[] keyValues)
        {
            BackboneScene.Reset();
            // The keyValues are appended after TrainingManager_Exercise, so a catalogue's file and
            // id pairs join the configuration; Load(true) with none uses the configuration's own
            // exercise.
            scene = BackboneScene.Start(BackboneScene.ConfigWith(new[] { "TrainingManager_Exercise", "true" }.Concat(keyValues).ToArray()),
                new MonoInstaller[] { Make<VehicleGlobalInstaller>(), Make<InputInstaller>() },
                Make<VehicleInstaller>(), Make<TrafficInstaller>(), Make<TrainingManagerInstaller>());
            // Setting ExerciseType to false before the load completes keeps the exercise from
            // starting by itself; Reboot starts it later.
            if (!autoStart) scene.Resolve<IContextService>().SetVariableValue("ExerciseType", false);
            var bus = scene.Resolve<IDataBusService>();
            // Subscribed before any frame runs, so the handler sees the bus as the load completes;
            // ?.Value leaves null when Read returns null.
            scene.Resolve<IOrchestrator>().OnLoadComplete += () => busAtStart = new[] { bus.Read(DataBusKey.RPM)?.Value, bus.Read(DataBusKey.Gear)?.Value };
            // Steps at most 50 frames, stopping as soon as the orchestrator reports the load
            // complete.
            for (int i = 0; i < 50 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step();
            tm = scene.Resolve<TrainingManagerSceneService>();
        }

        // A catalogue holding a template with a spawn point, three triggers and scripts (and the runtime scripts given), as the
        // editor saves it.
        static string[] TestCatalogue(params TMScript[] runtimeScripts)
        {
            var tmExercise = new TrainingManagerExercise();
            tmExercise.SpawnPoints.Add(new TMSpawnPoint { Name = "Dock", Position = new Vector3(10, 0, 20), Angle = new Vector3(0, 90, 0) });
            // T1's 2×3×4 box at (0, 0, 30) is away from the dock spawn point, which is why
            // IsInsideTrigger later answers False for it.
            tmExercise.Triggers.Add(new TMTrigger { Name = "T1", Position = new Vector3(0, 0, 30), Size = new Vector3(2, 3, 4), HaloType = HaloType.Box });
            tmExercise.Triggers[0].Scripts.Add(new TMScript { Name = "OnEnter" });
            // T2 is disabled, so its smart object exists but its GameObject is inactive.
            tmExercise.Triggers.Add(new TMTrigger { Name = "T2", Enabled = false });
            // DockZone is centred on the Dock spawn point (10, 0, 20), so a vehicle respawned
            // there is inside it.
            tmExercise.Triggers.Add(new TMTrigger { Name = "DockZone", Position = new Vector3(10, 0, 20), Size = new Vector3(8, 40, 8) });
            tmExercise.UserVehicleScripts.Add(new TMScript { Name = "Speed" });
            tmExercise.RuntimeScripts.Add(new TMScript { Name = "Main" });
            tmExercise.RuntimeScripts.AddRange(runtimeScripts);
            var db = new ExerciseTemplateDB();
            db.AddTemplate(new ExerciseTemplate { Id = "TM1", TrainingManagerExercise = tmExercise });
            // Each call writes a new file under a TM folder in the temp path, so loads with
            // different runtime scripts read different catalogues.
            var file = Path.Combine(Path.GetTempPath(), "TM", Guid.NewGuid().ToString("N") + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            ExerciseTemplateDB.SaveExerciseTemplateFile(db, file);
            // Configuration key and value pairs for Load: the catalogue file, and TM1 as the
            // exercise id.
            return new[] { "TrainingManager_ExercisesFile", file, "TrainingManager_ExerciseId", "TM1" };
        }

        public void Dispose() => BackboneScene.Reset();

        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        VirtualMachine Machine()
        {
            // Each call makes a new machine and hands it the current scene's container.
            var vm = new VirtualMachine();
            vm.Init();
            vm.Inject(scene.Container);
            return vm;
        }

        // Frames go by, the script threads running meanwhile, until the condition holds (for two seconds at most).
        static void Until(Func<bool> condition)
        {
            // Stops early once the condition holds and never fails on timeout; the asserts that
            // follow do that.
            for (int i = 0; i < 400 && !condition(); i++) { Thread.Sleep(5); EngineLoop.Step(); }
        }

        static string Vars(VirtualMachine vm)
        {
            // Only the variables are used; entries read "name = value", as the assertions show.
            vm.Log(out _, out var vars, out _);
            return string.Join("; ", vars);
        }

        [Fact]
        public void ExerciseStartsOnLoadAndEndsWithItsMediaObjectivesAndAudio()
        {
            // The constructor's load auto-starts the exercise.
            Assert.True(tm.IsServiceReady && tm.SmartExercise.Started);
            // The audio root is built from the streaming assets path and the template id TM1.
            Assert.Equal(Application.streamingAssetsPath + "/TrainingManager/TM1/audio", tm.AudioPathRoot());
            Assert.StartsWith("File://", tm.VideoPathRoot());
            tm.DeclareObjective(new TMGoal { Alias = "park", Repetitions = 3 });
            // The lookup matches on Alias alone, so a goal with no repetitions set finds the
            // declared one with 3.
            Assert.Equal(3, tm.GetObjective(new TMGoal { Alias = "park" }).Repetitions);
            var audio = tm.GetComponent<TrainingManagerAudioManager>();
            // An empty temporary file is loaded as the clip, and the manager reports "intro" as
            // playing by its name.
            var clip = Path.GetTempFileName();
            tm.LoadAudioClip("intro", clip);
            tm.PlayAudioClip("intro");
            Assert.Equal("intro", audio.Playing);
            bool ended = false;
            tm.OnExerciseEnded += () => ended = true;
            // OnExerciseEnded has fired by the time EndExercise returns, since ended is checked
            // right after; exerciseFinished is static and shared by every machine.
            tm.EndExercise();
            Assert.True(ended && VirtualMachine.exerciseFinished);
            // Ending the exercise disables the audio source, stops the exercise's update scripts
            // and clears the playing clip.
            Assert.False(audio.SourceEnabled || tm.SmartExercise.ExerciseUpdateExecute || audio.Playing != null);
        }

        [Fact]
        public void ExerciseWaitsWhenNotAutoStartedAndRebootStartsIt()
        {
            // Replaces the constructor's scene with one where the exercise waits.
            Load(false, TestCatalogue());
            Assert.True(tm.IsServiceReady);
            Assert.False(tm.SmartExercise.Started);
            tm.Reboot();
            Assert.True(tm.SmartExercise.Started);
        }

        [Fact]
        public void StepsPlaceTheTriggerZonesAndAttachTheTemplateScripts()
        {
            Assert.NotNull(tm.GetStep<TriggerTMStep>());
            Assert.NotNull(tm.GetStep<SpecialScriptsTMStep>());
            Assert.True(tm.GetComponent<TrainingManagerStepManager>().enabled);
            // Trigger objects are found by their template names.
            var t1 = GameObject.Find("T1");
            Assert.Equal(new Vector3(0, 0, 30), t1.transform.position);
            Assert.Equal(new Vector3(2, 3, 4), t1.GetComponent<BoxCollider>().size);
            var smart = t1.GetComponent<SmartTrigger>();
            Assert.Equal("OnEnter", smart.Scripts.Single().Name);
            // T1's Box halo is active and scaled to the trigger's size.
            Assert.True(smart.Halo.activeSelf);
            Assert.Equal(new Vector3(2, 3, 4), smart.Halo.transform.localScale);
            var objects = tm.MojoManager.Context.SmartObjects;
            // Although disabled, T2 is still registered in the context's smart objects.
            Assert.False(objects["T2"].gameObject.activeSelf);
            Assert.True(objects.ContainsKey("T1"));
            Assert.Equal("Speed", tm.SmartUserVehicle.Scripts.Single().Name);
            Assert.Equal("Main", tm.SmartExercise.Scripts.Single().Name);
        }

        [Fact]
        public void ScriptReadsTheVehiclesLiveValuesFromTheBus()
        {
            var data = scene.Resolve<IVehicleService>().MainVehicle.GetComponentInVehicle<VehicleBase>().data;
            // The bus reports this raw 1850000 as 1850, and it passes the gear of 3 unchanged.
            data.Set(Channel.Vehicle, VehicleData.EngineRpm, 1850000);
            data.Set(Channel.Vehicle, VehicleData.GearboxGear, 3);
            // One frame lets the bus take the new vehicle data before the script reads it.
            EngineLoop.Step();
            var vm = Machine();
            // Statements are separated by ";" or a newline; an unknown key such as "Nope" leaves
            // an empty value.
            vm.RunUnthreaded(Compiler.Compile("rpm = UserVehicle.GetValue(\"RPM\"); gear = UserVehicle.GetValue(\"Gear\")\nnone = UserVehicle.GetValue(\"Nope\")"));
            Assert.Equal("rpm = 1850; gear = 3; none = ", Vars(vm));
        }

        [Fact]
        public void ScriptDisablesTheControlsAndSetsTheLoadLevel()
        {
            var vehicle = scene.Resolve<IVehicleService>().MainVehicle;
            // Hand-built bytecode in which each PushConst supplies the argument for the Call after
            // it; the load level is passed as the string "0.5".
            Machine().RunUnthreaded(new ByteCode(I.PushConst, false, I.Call, "UserVehicle", "Enable", I.PushConst, "0.5", I.Call, "UserVehicle", "ChangeLoadLevel"));
            // Two BaseInput components on the vehicle end up disabled.
            Assert.Equal(2, vehicle.GetComponentsInVehicle<VehicleDynamics.Input.BaseInput>().Count(i => !i.enabled));
            // Level 0.5 gives 1250 here and level 0.25 gives 625 in the start-script test; both
            // are 2500 times the level.
            Assert.Equal(1250f, vehicle.Dynamics.GetInteriorComponent<ICargo>().LoadWeight);
        }

        [Fact]
        public void CompiledScriptLoopsAndBranches()
        {
            var vm = Machine();
            // The loop stops at i = 5, so the else branch runs and concatenates "five" with i into
            // "five5".
            vm.RunUnthreaded(Compiler.Compile("i = 0; while i < 5 do i = i + 1 end\nif not (i == 5) then r = \"no\" else r = \"five\" + i end"));
            Assert.Equal("i = 5; r = five5", Vars(vm));
            vm.Log(out var stack, out _, out var instructions);
            // A finished script leaves the stack empty.
            Assert.Empty(stack);
            // 60 executed instructions in all: 9 for each of the five loop passes plus 15 outside
            // them.
            Assert.Equal(2 + 9 * 5 + 4 + 9, instructions.Count);
            // An if with neither body nor end fails to compile with FormatException.
            Assert.Throws<FormatException>(() => Compiler.Compile("if x then"));
        }

        [Fact]
        public void ThreadedScriptRespawnsTheVehicleTestsTriggersThroughTheMainThreadAndStopsAtExerciseEnd()
        {
            var vehicle = scene.Resolve<IVehicleService>().MainVehicle.Dynamics.VehicleTransform;
            // Run starts a thread; the respawn takes effect only as frames pass, so Until steps
            // them.
            Machine().Run(new ByteCode(I.PushConst, "Dock", I.Call, "UserVehicle", "Respawn"));
            Until(() => Vector3.Distance(vehicle.Position, new Vector3(10, 0, 20)) < 0.5f);
            Assert.True(Vector3.Distance(vehicle.Position, new Vector3(10, 0, 20)) < 0.5f);

            var test = Machine();
            // Stores both answers, t1 last, so once t1 appears the script has finished.
            test.Run(new ByteCode(I.PushConst, "DockZone", I.Call, "UserVehicle", "IsInsideTrigger", I.Store, "dock",
                I.PushConst, "T1", I.Call, "UserVehicle", "IsInsideTrigger", I.Store, "t1"));
            Until(() => Vars(test).Contains("t1"));
            // DockZone's 8×40×8 box around (10, 0, 20) holds the respawned vehicle; T1 does not.
            Assert.Equal("dock = True; t1 = False", Vars(test));

            var looping = Machine();
            // The jump back keeps this thread running until the exercise ends.
            looping.Run(new ByteCode(I.Jump, -2));
            scene.Resolve<IOrchestrator>().EndExercise();
            // Once the looping thread has stopped, a new run is taken (and, the exercise being over, runs one instruction).
            for (int i = 0; i < 400 && !Stack(looping).Contains("done"); i++)
            {
                // While the looping thread is still ending, this Run is refused; once one is
                // taken, only PushConst runs, so "done" stays on the stack and Store never runs.
                looping.Run(new ByteCode(I.PushConst, "done", I.Store, "x"));
                Thread.Sleep(5);
            }
            Assert.Equal(new[] { "done" }, Stack(looping));
        }

        static string[] Stack(VirtualMachine vm)
        {
            vm.Log(out var stack, out _, out _);
            // A copy of the machine's stack as an array.
            return stack.ToArray();
        }

        [Fact]
        public void ScriptDumpsTheBusKeysToAFile()
        {
            var file = Path.GetTempFileName();
            // The file lists the bus keys read, then those not read; only its start is compared.
            Machine().RunUnthreaded(new ByteCode(I.PushConst, file, I.Call, "UserVehicle", "PrintDataBusKeys"));
            Assert.StartsWith("Keys read: RPM, Gear, Velocity, HandBrake, Retarder, ClutchPedal, GasPedal, BrakePedal, UserPosition, \nKeys not read: FuelConsumption,",
                File.ReadAllText(file));
        }

        // The user turns each mirror back to its pose.
        void RegulateMirrors()
        {
            // Identity local rotation is the pose that CheckMirrorsRegulation accepts, as the
            // mirror test shows.
            foreach (var name in new[] { "LeftMirror", "RightMirror" })
                scene.Resolve<IVehicleService>().MainVehicle.Model3D.transform.Find(name).localRotation = Quaternion.identity;
        }

        [Fact]
        public void ThreadedScriptRandomizesAndChecksTheMirrors()
        {
            var vm = Machine();
            vm.Run(Compiler.Compile("UserVehicle.RandomizeMirrorsRegulation(); ok = UserVehicle.CheckMirrorsRegulation()"));
            Until(() => Vars(vm).Contains("ok"));
            // Checked right after randomizing, the mirrors fail.
            Assert.Equal("ok = False", Vars(vm));
            RegulateMirrors();
            vm = Machine();
            vm.Run(Compiler.Compile("ok = UserVehicle.CheckMirrorsRegulation()"));
            Until(() => Vars(vm).Contains("ok"));
            Assert.Equal("ok = True", Vars(vm));
        }

        // Whether the mirrors, regulated again every frame, stay so for 20 frames in a row within 400 (a script run begun before may
        // still disarrange them once), the vehicle driven to the positions given in every frame.
        bool MirrorsStayRegulated(params Vector3[] drive)
        {
            var vehicle = scene.Resolve<IVehicleService>().MainVehicle.Model3D.transform;
            int calm = 0;
            for (int i = 0; i < 400 && calm < 20; i++)
            {
                // Checked before regulating, so a disarrangement made during the previous frames
                // resets calm to 0.
                calm = scene.Resolve<IRearviewService>().CheckMirrorsRegulation() ? calm + 1 : 0;
                RegulateMirrors();
                // Each drive position is set and stepped as its own frame, so a trigger sees the
                // vehicle move out and back in.
                foreach (var position in drive) { vehicle.position = position; EngineLoop.Step(); }
                Thread.Sleep(5);
                EngineLoop.Step();
            }
            // True only after 20 consecutive passing checks; false if all 400 rounds go by first.
            return calm == 20;
        }

        [Fact]
        public void ExerciseRunsItsStartScriptFromItsFileAndItsUpdateScriptEveryFrameUntilItEnds()
        {
            // The Start script file is written under folder TM1 before Load, so the OnStart script
            // named by its FileName and Folder can read it.
            FileIO.WriteScript("UserVehicle.ChangeLoadLevel(0.25)", "TM1", "Start");
            Load(true, TestCatalogue(new TMScript { Name = "Start", MethodName = "OnStart", FileName = "Start", Folder = "TM1" },
                new TMScript { Name = "Mirrors", MethodName = "OnUpdate", Code = "rpm = UserVehicle.GetValue(\"RPM\")\nif rpm < 1000 then UserVehicle.RandomizeMirrorsRegulation() end" }));
            // At load completion RPM reads 0f and Gear reads 0, so RPM is below the Mirrors
            // script's 1000.
            Assert.Equal(new object[] { 0f, 0 }, busAtStart);
            var cargo = scene.Resolve<IVehicleService>().MainVehicle.Dynamics.GetInteriorComponent<ICargo>();
            var mirrors = scene.Resolve<IRearviewService>();
            // The start script sets load level 0.25, which gives 625.
            Until(() => cargo.LoadWeight != 0f);
            Assert.Equal(625f, cargo.LoadWeight);
            RegulateMirrors();
            // With RPM under 1000, the OnUpdate script randomizes the mirrors again each frame, so
            // the regulated pose does not last.
            Until(() => !mirrors.CheckMirrorsRegulation());
            Assert.False(mirrors.CheckMirrorsRegulation());
            tm.EndExercise();
            // After EndExercise the update script no longer runs, so the mirrors stay as
            // regulated.
            Assert.True(MirrorsStayRegulated());
        }

        // The start's exercise (the configuration's, shipped in the catalogue): its trigger around the start disarranges the mirrors
        // as the vehicle drives in, and the exercise ends as the vehicle reaches the end of its route, at the dock.
        [Fact]
        public void ShippedExerciseRunsItsTriggerScriptAsTheVehicleDrivesInAndEndsAtItsRoutesEnd()
        {
            // No catalogue keys, so the configuration's own exercise is loaded.
            Load(true);
            Assert.True(tm.SmartExercise.Started);
            Assert.NotNull(tm.GetStep<RouteTMStep>());
            // That exercise holds a single smart object, MirrorsZone.
            Assert.Equal("MirrorsZone", tm.MojoManager.Context.SmartObjects.Keys.Single());
            var mirrors = scene.Resolve<IRearviewService>();
            var vehicle = scene.Resolve<IVehicleService>().MainVehicle.Model3D.transform;
            // onRoute at z 15 lies outside the zone, and inZone at the origin lies inside it.
            Vector3 onRoute = new Vector3(0, 0.5f, 15), inZone = new Vector3(0, 0.5f, 0);
            Until(() => !mirrors.CheckMirrorsRegulation()); // it starts in the zone
            RegulateMirrors();
            // Driven out and in again as often as it takes: a machine whose last run is still ending takes no new run.
            Until(() =>
            {
                vehicle.position = onRoute;
                EngineLoop.Step();
                vehicle.position = inZone;
                EngineLoop.Step();
                return !mirrors.CheckMirrorsRegulation();
            });
            Assert.False(mirrors.CheckMirrorsRegulation());
            // This is the end of the route, and one frame there finishes the exercise.
            vehicle.position = new Vector3(25, 0.5f, 40);
            EngineLoop.Step();
            Assert.True(VirtualMachine.exerciseFinished && !tm.SmartExercise.ExerciseUpdateExecute);
            // Once the exercise is over, driving in and out of the zone no longer disarranges the
            // mirrors.
            Assert.True(MirrorsStayRegulated(onRoute, inZone));
        }
    }
}
