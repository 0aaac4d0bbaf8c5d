/*
 * Checks, through a full scene start, that the configuration file drives piece activation and
 * settings, and that the context FSM actions read, write and clear the context service. Each test
 * resets the shared scene and project context in the constructor, creates its GameObjects, starts
 * the scene with BackboneScene.Start, then steps EngineLoop so that components and FSM states run.
 * Results are read from services resolved from the returned scene context. The Fsm helper chains
 * actions as states joined by FINISHED, so their order is the order in which data passes between
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using MojoSharp.Machine;
using TellaDor.Configuration;
using TellaDor.HUD;
using TellaDor.PlayMaker.Actions;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using UnityEngine;
using Xunit;
using Zenject;

namespace Program.Tests
{
    public class ConfigurationAndContextTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this reset runs before every test and no
        /// scene, project context or engine loop state carries over.
        /// </summary>
        public ConfigurationAndContextTests() => BackboneScene.Reset();

        /// <summary>
        /// The private field is set by reflection; if its name no longer matches, GetField gives
        /// null and SetValue throws NullReferenceException.
        /// </summary>
        static InterchangeablePiece Piece(bool oyd)
        {
            var piece = new GameObject("piece" + oyd).AddComponent<InterchangeablePiece>();
            typeof(InterchangeablePiece).GetField("_availableOYD", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(piece, oyd);
            return piece;
        }

        [Fact]
        public void ConfigurationFileDrivesPiecesAndSettings()
        {
            // The pieces exist before Start so that starting the scene acts on them; with
            // OYD_Enabled "true" the OYD piece stays active and the standard one is turned off.
            var oyd = Piece(true);
            var standard = Piece(false);
            var scene = BackboneScene.Start(BackboneScene.ConfigWith("OYD_Enabled", "true", "Configuration_VR_Resolution_X", "1440"));
            Assert.True(oyd.gameObject.activeSelf);
            Assert.False(standard.gameObject.activeSelf);

            var configuration = scene.Resolve<IConfiguration>();
            // The key's text "1440" in the copied file comes back as the int 1440, while an absent
            // key gives false.
            Assert.True(configuration.TryGetValue("Configuration_VR_Resolution_X", out int width));
            Assert.Equal(1440, width);
            Assert.False(configuration.TryGetValue("Missing", out int _));
            // The simulator parameter database loaded with the configuration is checked too:
            // HasTraffic of the WAREHOUSE scenario value is the string "0".
            Assert.Equal("0", configuration.OriginalSimParametersDB.GetParamByID("SCENARIO").Values.First(v => v.Value == "WAREHOUSE").HasTraffic);
            var special = ScriptableObject.CreateInstance<SpecialScreenConfigurableSetting>();
            // A setting added at run time is found again by its type, as the same instance.
            configuration.AddSetting(special);
            Assert.Same(special, configuration.GetSetting<SpecialScreenConfigurableSetting>());
        }

        [Fact]
        public void AbsentOydKeyKeepsOnlyStandardPieces()
        {
            var oyd = Piece(true);
            var standard = Piece(false);
            // An empty string keeps the key with empty text (a null would remove it), and that
            // counts as OYD being off: only the standard piece stays active.
            BackboneScene.Start(BackboneScene.ConfigWith("OYD_Enabled", ""));
            Assert.False(oyd.gameObject.activeSelf);
            Assert.True(standard.gameObject.activeSelf);
        }

        /// <summary>
        /// Each action gets its own state, S0 to Sn, and state i-1 goes to state i on FINISHED;
        /// with three actions the chain is S0 to S1 to S2.
        /// </summary>
        static PlayMakerFSM Fsm(params FsmStateAction[] actions)
        {
            var fsm = new GameObject("fsm").AddComponent<PlayMakerFSM>();
            for (int i = 0; i < actions.Length; i++)
            {
                fsm.AddState("S" + i, actions[i]);
                if (i > 0) fsm.AddTransition("S" + (i - 1), "FINISHED", "S" + i);
            }
            return fsm;
        }

        [Fact]
        public void ContextActionsRunInAnFsmWithInjectedServices()
        {
            // With only the file and one array, C# prefers the two-parameter overload in its
            // normal form, so the vehicle installer goes to the scene installers, not the project
            // ones.
            var scene = BackboneScene.Start(null, new MonoInstaller[] { new GameObject("vehicles").AddComponent<VehicleGlobalInstaller>() });
            var context = scene.Resolve<IContextService>();
            var exercise = ScriptableObject.CreateInstance<ExerciseConfiguration>();
            // The asserts below expect Transmission true from AUTOMATIC and EspEnabled false from
            // this ESP value.
            exercise.Parameters["VEHICLE_TYPE"] = "DUMPER";
            exercise.Parameters["TRANSMISSION_TYPE"] = "AUTOMATIC";
            exercise.Parameters["ESP"] = "activate";
            var simulator = ScriptableObject.CreateInstance<SimulatorInfo>();
            simulator.HWID = "HW-7";
            // stats is written by the statistics action and read by ContextScreenInformation, so
            // the statistics state must come first; the other FsmObject and FsmString values
            // collect outputs for the asserts.
            var stats = new FsmObject();
            var info = new FsmObject();
            var confirm = new FsmObject();
            var student = new FsmString();
            var fsm = Fsm(
                new SetContextSimulatorInfo { SimulatorInfo = simulator },
                new SetContextStringVariableAction { variableName = "StudentName", variableValue = "Ana" },
                new SetContextExercisesParamAction { ExerciseParameterToStoreIn = exercise },
                new SetContextVehicleStaticInfoAction(),
                new SetContextCPFInfo { IsStudentCPFCode = true, CPFStringContainer = "123.456.789-00" },
                new SetContextFingerprintInfo { IsStudentFingerPrint = false, FingerprintTextFIR = "FIR", FingerprintBase64WSQ = "WSQ", FingerprintBase64JPG = "JPG" },
                new SetContextConfirmedRegistrationAction { ConfirmedRegistrationValue = "yes" },
                new GetContextStringVariableAction { variableName = "StudentName", variableValue = student },
                new ContextExercisesParamsToScreenData { ScreenDataContainer = confirm },
                new ContextExercisesStatisticsToScreenData { ScreenDataContainer = stats },
                new ContextScreenInformation { background = true, StatisticsScreenData = stats, EndResults = new FsmObject(), ScreenDataContainer = info },
                new SetContextStartingBabelSession(),
                new SetLoadingSession());
            // Set after the FSM is built but before the step, so the statistics action in that
            // step picks up this object, as the Same assert on screen.statsScreenData.Stats
            // checks.
            context.CurrentExerciseStatistics = new ResultsRows();
            // A single step is expected to run all thirteen states, since Finished is asserted
            // right after it.
            EngineLoop.Step();

            // On failure the message gives the state where the chain stopped and the FSM's event
            // log.
            Assert.True(fsm.Finished, fsm.ActiveStateName + " " + string.Join(",", fsm.Fsm.EventLog));
            Assert.Equal("HW-7", context.GetVariableValue<string>("Simulator_HWID"));
            Assert.Same(simulator, context.CurrentSimulatorInfo);
            // The StudentName set by the second state and the exercise's VEHICLE_TYPE, with an
            // empty line between: "Ana", "", "DUMPER" joined by newlines.
            Assert.Equal("Ana\n\nDUMPER", context.GetVariableValue<string>("Session_Info"));
            // The same text also reaches BabelInput under SessionInfo.
            Assert.Equal("Ana\n\nDUMPER", BabelInput.GetValueChar(BabelSignal.SessionInfo));
            Assert.True(context.GetVariableValue<bool>("Transmission"));
            Assert.False(context.GetVariableValue<bool>("EspEnabled"));
            // x4Enabled is true although the exercise parameters above set nothing of that name.
            Assert.True(context.GetVariableValue<bool>("x4Enabled"));
            Assert.True(BabelInput.GetButtonValue(BabelSignal.x4Enabled));
            // IsStudentCPFCode true puts the CPF on the student, while IsStudentFingerPrint false
            // puts the fingerprint on the instructor.
            Assert.Equal("123.456.789-00", context.CurrentStudent.CPF);
            Assert.Equal("JPG", context.CurrentInstructor.FingerprintBase64JPG);
            Assert.Equal("yes", context.GetVariableValue<string>("ConfirmedRegistration"));
            Assert.Equal("Ana", student.Value);
            Assert.Equal("AUTOMATIC", ((HUDExerciseConfirmScreenData)confirm.Value).Params["TRANSMISSION_TYPE"]);
            var screen = (HUDInfoScreenData)info.Value;
            Assert.True(screen.background);
            Assert.Same(stats.Value, screen.statsScreenData);
            Assert.Same(context.CurrentExerciseStatistics, screen.statsScreenData.Stats);
            // EndResults holds a new FsmObject whose Value is null, so the screen gets no exercise
            // results.
            Assert.Null(screen.exerciseResults);
            Assert.Equal(SessionState.Loading, context.Session);
            // Only the presence of the session start time is checked, as its value depends on the
            // clock.
            Assert.NotNull(context.GetVariableValue<string>(ContextParamKeys.PARAM_BEGIN_SESSION_TIME));
            Assert.True(scene.Resolve<GUIService>().LoadingScreenShown);
        }

        [Fact]
        public void ClearingActionsKeepOrDropWhatTheyShould()
        {
            // The full three-argument form puts the training manager installer in the project
            // context, with no scene installers, and sets the configuration's AuthenticationType
            // to EMAIL.
            var scene = BackboneScene.Start(BackboneScene.ConfigWith("AuthenticationType", "EMAIL"),
                new MonoInstaller[] { new GameObject("TM").AddComponent<TrainingManagerEditorGlobalInstaller>() }, new MonoInstaller[0]);
            EngineLoop.Step();
            var tm = scene.Resolve<TrainingManagerEditorGlobalService>();
            // The name is saved before the edit so the assert after ContextExerciseClear can show
            // the exercise back at this name.
            string saved = tm.Exercise.Name;
            tm.Exercise.Name = "edited";
            tm.AddScriptToRemove("route_1.mojo");
            var context = scene.Resolve<IContextService>();
            context.SetVariableValue("SessionID", "S1");
            context.SetVariableValue("ExerciseType", true);
            context.SetVariableValue("Keep", "k");
            context.CurrentExerciseStatistics = new ResultsRows();
            context.CurrentExerciseStatistics.AddRow("Time", "10");
            // Kept because the clear drops the context's reference, so only this local can show
            // that the old table was also emptied (Count 0).
            var stats = context.CurrentExerciseStatistics;
            context.ExerciseInfractions = new List<TellaDor.Services.Infraction.InfractionEventData>();
            context.ExercisePoints = 80;
            var (keep, auth) = (new FsmString(), new FsmString());
            // The exercise clear and the clean of "Keep" run before the two reads, so the reads
            // see the cleared state.
            var fsm = Fsm(new ContextExerciseClear(), new ContextVariableClean { contextVariable = "Keep" },
                new GetContextStringVariableAction { variableName = "Keep", variableValue = keep },
                new GetContextStringVariableAction { variableName = "AuthenticationType", variableValue = auth });
            EngineLoop.Step();

            Assert.True(fsm.Finished);
            Assert.Equal(saved, tm.Exercise.Name);
            Assert.Empty(tm.ScriptsToRemove);
            Assert.Equal(0, stats.Count);
            Assert.Null(context.CurrentExerciseStatistics);
            Assert.Null(context.ExerciseInfractions);
            Assert.Null(context.ExercisePoints);
            Assert.Null(context.GetVariableValue<string>("SessionID"));
            // A cleared bool variable reads as false.
            Assert.False(context.GetVariableValue<bool>("ExerciseType"));
            // An unset variable falls back to the configuration value of its own name only.
            Assert.Equal((null, "EMAIL"), (keep.Value, auth.Value));

            // The first FSM stays finished; a second one built by the same helper runs in the next
            // step.
            context.SetVariableValue("SessionID", "S2");
            context.SetVariableValue("Flag", true);
            context.CurrentExerciseStatistics = new ResultsRows();
            var flag = new FsmBool();
            // Flag is read before ContextExerciseParamClear runs, so its true value says nothing
            // of whether that clear keeps it; SessionID and the statistics are dropped, and the
            // closing action sets the session to Closing.
            Fsm(new GetContextBoolVariableAction { variableName = "Flag", variableValue = flag }, new ContextExerciseParamClear(), new SetContextClosingBabelSession());
            EngineLoop.Step();
            Assert.True(flag.Value);
            Assert.Null(context.GetVariableValue<string>("SessionID"));
            Assert.Null(context.CurrentExerciseStatistics);
            Assert.Equal(SessionState.Closing, context.Session);

            context.CurrentStudent.CPF = "1";
            // ContextClear also reaches the current student, turning the CPF set just above back
            // to null.
            Fsm(new ContextClear());
            EngineLoop.Step();
            Assert.Null(context.CurrentStudent.CPF);
        }
    }
}
