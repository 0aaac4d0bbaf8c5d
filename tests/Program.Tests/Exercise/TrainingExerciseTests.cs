using System;
using System.IO;
using System.Linq;
using System.Threading;
using MojoSharp;
using MojoSharp.Compilator;
using MojoSharp.Machine;
using MojoSharp.SmartObjects;
using TellaDor;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using TrainingManager;
using UnityEngine;
using VehicleDynamics;
using Xunit;
using Zenject;
using I = MojoSharp.Common.InstructionId;

namespace Program.Tests
{
    // The driving scene of a training-manager exercise (TrainingManager_Exercise on) with the forklift, loaded by the
    // orchestrator with a template holding a spawn point, two triggers and scripts.
    public class TrainingExerciseTests : IDisposable
    {
        SceneContext scene;
        TrainingManagerSceneService tm;
        IDataBusService bus;

        public TrainingExerciseTests() => Load(true);

        void Load(bool autoStart)
        {
            BackboneScene.Reset();
            scene = BackboneScene.Start(BackboneScene.ConfigWith("TrainingManager_Exercise", "true"),
                new MonoInstaller[] { Make<VehicleGlobalInstaller>() }, Make<VehicleInstaller>(), Make<TrainingManagerInstaller>());
            var context = scene.Resolve<IContextService>();
            var exercise = (ExerciseConfiguration)scene.Resolve<IConfiguration>().DefaultExercise;
            var tmExercise = new TrainingManagerExercise();
            tmExercise.SpawnPoints.Add(new TMSpawnPoint { Name = "Dock", Position = new Vector3(10, 0, 20), Angle = new Vector3(0, 90, 0) });
            tmExercise.Triggers.Add(new TMTrigger { Name = "T1", Position = new Vector3(0, 0, 30), Size = new Vector3(2, 3, 4), HaloType = HaloType.Box });
            tmExercise.Triggers[0].Scripts.Add(new TMScript { Name = "OnEnter" });
            tmExercise.Triggers.Add(new TMTrigger { Name = "T2", Enabled = false });
            tmExercise.Triggers.Add(new TMTrigger { Name = "DockZone", Position = new Vector3(10, 0, 20), Size = new Vector3(8, 40, 8) });
            tmExercise.UserVehicleScripts.Add(new TMScript { Name = "Speed" });
            tmExercise.RuntimeScripts.Add(new TMScript { Name = "Main" });
            exercise.ExerciseTemplate = new ExerciseTemplate { Id = "TM1", TrainingManagerExercise = tmExercise };
            context.SetVariableValue<IExerciseConfiguration>(ContextParamKeys.PARAM_EXERCISE_CONFIGURATION, exercise);
            context.SetVariableValue("ExerciseType", autoStart);
            context.SetVariableValue("TMFilePath", Path.Combine(Path.GetTempPath(), "TM", "Ex1", "file.tm"));
            for (int i = 0; i < 10 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step();
            tm = scene.Resolve<TrainingManagerSceneService>();
            bus = scene.Resolve<IDataBusService>();
        }

        public void Dispose() => BackboneScene.Reset();

        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        VirtualMachine Machine()
        {
            var vm = new VirtualMachine();
            vm.Init();
            vm.Inject(scene.Container);
            return vm;
        }

        static string Vars(VirtualMachine vm)
        {
            vm.Log(out _, out var vars, out _);
            return string.Join("; ", vars);
        }

        [Fact]
        public void ExerciseStartsOnLoadAndEndsWithItsMediaObjectivesAndAudio()
        {
            Assert.True(tm.IsServiceReady && tm.SmartExercise.Started);
            Assert.Equal(Application.streamingAssetsPath + "/TrainingManager/Ex1/audio", tm.AudioPathRoot());
            Assert.StartsWith("File://", tm.VideoPathRoot());
            tm.DeclareObjective(new TMGoal { Alias = "park", Repetitions = 3 });
            Assert.Equal(3, tm.GetObjective(new TMGoal { Alias = "park" }).Repetitions);
            var audio = tm.GetComponent<TrainingManagerAudioManager>();
            var clip = Path.GetTempFileName();
            tm.LoadAudioClip("intro", clip);
            tm.PlayAudioClip("intro");
            Assert.Equal("intro", audio.Playing);
            bool ended = false;
            tm.OnExerciseEnded += () => ended = true;
            scene.Resolve<IOrchestrator>().EndExercise();
            Assert.True(VirtualMachine.exerciseFinished);
            Assert.False(audio.SourceEnabled || tm.SmartExercise.ExerciseUpdateExecute || audio.Playing != null);
            tm.EndExercise();
            Assert.True(ended);
        }

        [Fact]
        public void ExerciseWaitsWhenNotAutoStartedAndRebootStartsIt()
        {
            Load(false);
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
            var t1 = GameObject.Find("T1");
            Assert.Equal(new Vector3(0, 0, 30), t1.transform.position);
            Assert.Equal(new Vector3(2, 3, 4), t1.GetComponent<BoxCollider>().size);
            var smart = t1.GetComponent<SmartTrigger>();
            Assert.Equal("OnEnter", smart.Scripts.Single().Name);
            Assert.True(smart.Halo.activeSelf);
            Assert.Equal(new Vector3(2, 3, 4), smart.Halo.transform.localScale);
            var objects = tm.MojoManager.Context.SmartObjects;
            Assert.False(objects["T2"].gameObject.activeSelf);
            Assert.True(objects.ContainsKey("T1"));
            Assert.Equal("Speed", tm.SmartUserVehicle.Scripts.Single().Name);
            Assert.Equal("Main", tm.SmartExercise.Scripts.Single().Name);
        }

        [Fact]
        public void ScriptReadsBusValuesInlineByKeyOrByEnumName()
        {
            bus.Write(DataBusKey.RPM, 850f);
            bus.Write(DataBusKey.PositionLights, true);
            var vm = Machine();
            vm.RunUnthreaded(new ByteCode(I.PushConst, "RPM", I.Call, "UserVehicle", "GetValue", I.Store, "rpm",
                I.PushConst, "PositionLights", I.Call, "UserVehicle", "GetValue", I.Store, "lights",
                I.PushConst, "Nope", I.Call, "UserVehicle", "GetValue", I.Store, "none"));
            Assert.Equal("rpm = 850; lights = True; none = ", Vars(vm));
        }

        [Fact]
        public void ScriptDisablesTheControlsAndSetsTheLoadLevel()
        {
            var vehicle = scene.Resolve<IVehicleService>().MainVehicle;
            Machine().RunUnthreaded(new ByteCode(I.PushConst, false, I.Call, "UserVehicle", "Enable", I.PushConst, "0.5", I.Call, "UserVehicle", "ChangeLoadLevel"));
            Assert.Equal(2, vehicle.GetComponentsInVehicle<VehicleDynamics.Input.BaseInput>().Count(i => !i.enabled));
            Assert.Equal(1250f, vehicle.Dynamics.GetInteriorComponent<ICargo>().LoadWeight);
        }

        [Fact]
        public void InterpreterLoopsAndBranches()
        {
            var vm = Machine();
            // i = 0; while (i < 5) i = i + 1;
            vm.RunUnthreaded(new ByteCode(I.PushConst, 0, I.Store, "i", I.Load, "i", I.PushConst, 5, I.Less, I.JumpIfFalse, 9,
                I.Load, "i", I.PushConst, 1, I.Add, I.Store, "i", I.Jump, -16));
            Assert.Equal("i = 5", Vars(vm));
            vm.Log(out var stack, out _, out var instructions);
            Assert.Empty(stack);
            Assert.Equal(2 + 9 * 5 + 4, instructions.Count);
        }

        [Fact]
        public void ThreadedScriptRespawnsTheVehicleTestsTriggersThroughTheMainThreadAndStopsAtExerciseEnd()
        {
            var vehicle = scene.Resolve<IVehicleService>().MainVehicle.Dynamics.VehicleTransform;
            Machine().Run(new ByteCode(I.PushConst, "Dock", I.Call, "UserVehicle", "Respawn"));
            for (int i = 0; i < 200 && Vector3.Distance(vehicle.Position, new Vector3(10, 0, 20)) > 0.5f; i++)
            {
                Thread.Sleep(5);
                EngineLoop.Step();
            }
            Assert.True(Vector3.Distance(vehicle.Position, new Vector3(10, 0, 20)) < 0.5f);

            var test = Machine();
            test.Run(new ByteCode(I.PushConst, "DockZone", I.Call, "UserVehicle", "IsInsideTrigger", I.Store, "dock",
                I.PushConst, "T1", I.Call, "UserVehicle", "IsInsideTrigger", I.Store, "t1"));
            for (int i = 0; i < 200 && !Vars(test).Contains("t1"); i++)
            {
                Thread.Sleep(5);
                EngineLoop.Step();
            }
            Assert.Equal("dock = True; t1 = False", Vars(test));

            var looping = Machine();
            looping.Run(new ByteCode(I.Jump, -2));
            scene.Resolve<IOrchestrator>().EndExercise();
            // Once the looping thread has stopped, a new run is taken (and, the exercise being over, runs one instruction).
            for (int i = 0; i < 200 && !Stack(looping).Contains("done"); i++)
            {
                looping.Run(new ByteCode(I.PushConst, "done", I.Store, "x"));
                Thread.Sleep(5);
            }
            Assert.Equal(new[] { "done" }, Stack(looping));
        }

        static string[] Stack(VirtualMachine vm)
        {
            vm.Log(out var stack, out _, out _);
            return stack.ToArray();
        }

        [Fact]
        public void ScriptDumpsTheBusKeysToAFile()
        {
            bus.Write(DataBusKey.RPM, 900f);
            var file = Path.GetTempFileName();
            Machine().RunUnthreaded(new ByteCode(I.PushConst, file, I.Call, "UserVehicle", "PrintDataBusKeys"));
            Assert.StartsWith("Keys read: RPM, \nKeys not read: Gear,Velocity,", File.ReadAllText(file));
        }
    }
}
