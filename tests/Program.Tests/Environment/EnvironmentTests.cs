/*
 * Tests the environment service in a scene built from the vehicle, environment and infractions
 * installers, with the exercise's parameters written before loading. The checks cover parsing of
 * daytime, weather, intensity and modifiers, and the change events. They also cover PlayMaker
 * actions that read the service or wait for its changes, and the surface light and global shader
 * values that follow it. Further tests cover terrain colliders switched by a hole trigger around
 * the user vehicle and the history lines each change logs. Each test starts from a reset scene and
 * resets it again when disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using TellaDor.Configuration;
using TellaDor.EventLog;
using TellaDor.PlayMaker.Actions;
using TellaDor.Services;
using TellaDor.Services.EnvironmentService;
using TellaDor.Services.EnvironmentService.EnvironmentParams;
using UnityEngine;
using VehicleDynamics;
using Xunit;
using Zenject;

namespace Program.Tests
{
    public class EnvironmentTests : IDisposable
    {
        /// <summary>
        /// Set by Start; tests resolve services from it after loading.
        /// </summary>
        SceneContext scene;

        public EnvironmentTests() => BackboneScene.Reset();
        public void Dispose() => BackboneScene.Reset();

        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();
        /// <summary>
        /// Looks up an FSM event by name; states and transitions refer to events this way.
        /// </summary>
        static FsmEvent Ev(string name) => FsmEvent.GetFsmEvent(name);

        // The program's scene (vehicle, environment, history) with the exercise's parameters ("key", "value", ...).
        EnvironmentSceneService Start(params string[] exercise)
        {
            scene = BackboneScene.Start(null, new MonoInstaller[] { Make<VehicleGlobalInstaller>() }, Make<VehicleInstaller>(), Make<EnvironmentInstaller>(), Make<InfractionsInstaller>());
            var p = scene.Resolve<IConfiguration>().DefaultExercise.Parameters;
            // Arguments are read as key then value. An odd count makes exercise[i + 1] run past
            // the array and throw.
            for (int i = 0; i < exercise.Length; i += 2) p[exercise[i]] = exercise[i + 1];
            // Up to ten frames for loading; the next assert fails if loading is still not
            // complete.
            for (int i = 0; i < 10 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step();
            Assert.True(scene.Resolve<IOrchestrator>().IsLoadComplete);
            return scene.Resolve<EnvironmentSceneService>();
        }

        [Fact]
        public void ServiceStartsFromTheExerciseAndRaisesEachRealChange()
        {
            // Lower-case night is accepted, and the modifiers are a comma list with spaces.
            var env = Start("DAYTIME", "night", "WEATHER", "RAINY", "WEATHER_INTENSITY", "HIGH", "ENVIRONMENT_MODIFIERS", "FOG, AQUAPLANING");
            Assert.Same(env, scene.Resolve<IEnvironmentService>());
            var c = env.EnvironmentConfig;
            Assert.Equal((TDaytime.NIGHT, TWeather.RAINY, TIntensity.HIGH), (c.CurrentDaytime, c.CurrentWeather, c.CurrentIntensity));
            Assert.Equal(new[] { TModifier.FOG, TModifier.AQUAPLANING }, c.ModifiersApplied.Select(m => m.Type));
            var seen = new List<string>();
            env.OnDaytime += d => seen.Add("D" + d);
            env.OnWeather += w => seen.Add("W" + w);
            env.OnIntensity += i => seen.Add("I" + i);
            env.OnEnvModifier += (m, on) => seen.Add(m + (on ? "+" : "-"));
            env.OnEnvConfiguration += cfg => seen.Add("C");
            // Setters are repeated with the same value or called with the current one; only real
            // changes appear in the expected list.
            env.SetWeather(TWeather.SNOW); env.SetWeather(TWeather.SNOW);
            env.SetModifier(TModifier.FOG, false); env.SetModifier(TModifier.FOG, false); env.SetModifier(TModifier.OIL, true);
            env.SetDaytime(TDaytime.NIGHT); env.SetDaytime(TDaytime.DAWN); env.SetIntensity(TIntensity.LOW);
            // Every specific event is followed by one configuration event. SNOW twice, FOG off
            // twice and NIGHT while already night add nothing.
            Assert.Equal(new[] { "WSNOW", "C", "FOG-", "C", "OIL+", "C", "DDAWN", "C", "ILOW", "C" }, seen);
            // FOG was removed and OIL appended, so the applied list keeps its order.
            Assert.Equal(new[] { typeof(AquaplaningModifier), typeof(OilModifier) }, c.ModifiersApplied.Select(m => m.GetType()));
        }

        [Fact]
        public void UnknownExerciseValuesKeepTheDefaults()
        {
            // NOON, STORM and SMOG match nothing. Daytime and weather stay at their defaults and
            // SMOG is dropped from the modifiers.
            var c = Start("DAYTIME", "NOON", "WEATHER", "STORM", "ENVIRONMENT_MODIFIERS", "SMOG, OIL").EnvironmentConfig;
            Assert.Equal((TDaytime.DAY, TWeather.SUNNY), (c.CurrentDaytime, c.CurrentWeather));
            Assert.Equal(new[] { TModifier.OIL }, c.ModifiersApplied.Select(m => m.Type));
        }

        [Fact]
        public void EnvironmentActionsRunInAnFsmWithTheInjectedService()
        {
            var env = Start("VEHICLE_TYPE", "DUMPER", "DAYTIME", "DUSK", "WEATHER", "HAIL", "WEATHER_INTENSITY", "HIGH");
            // FSM variables the actions write, read back after the first frame.
            FsmBool day = new FsmBool(), weather = new FsmBool(), wiper = new FsmBool(), changed = new FsmBool(), again = new FsmBool();
            var fsm = new GameObject("fsm").AddComponent<PlayMakerFSM>();
            fsm.AddState("Day", new GetDayTimeLightsNeeded { LightsNeeded = day });
            fsm.AddState("Weather", new GetWeatherLightsNeeded { LightsNeeded = weather });
            fsm.AddState("Wiper", new GetWiperNeeded { WiperNeeded = wiper });
            fsm.AddState("Hail", new CheckWeather { WeathertoCheck = TWeather.HAIL, TransitionEvent = Ev("HAIL") });
            fsm.AddState("High", new CheckWeatherIntensity { IntensitytoCheck = TIntensity.HIGH, TransitionEvent = Ev("HIGH") });
            fsm.AddState("Aqua", new CheckAquaplaningModifier { AquaplaningActiveEvent = Ev("AQUA"), AquaplaningDisabledEvent = Ev("DRY") });
            fsm.AddState("Wait", new OnEnvironmentChange { Change = Ev("CHANGED") }, new GetEnvironmentChange { Change = changed });
            fsm.AddState("Changed", new OnEnvironmentChange { Change = Ev("AGAIN") }, new GetEnvironmentChange { Change = again });
            // FINISHED links the three getter states. Hail and High move on only when their check
            // fires, and Aqua goes to Wait when aquaplaning is off.
            fsm.AddTransition("Day", "FINISHED", "Weather"); fsm.AddTransition("Weather", "FINISHED", "Wiper"); fsm.AddTransition("Wiper", "FINISHED", "Hail");
            fsm.AddTransition("Hail", "HAIL", "High"); fsm.AddTransition("High", "HIGH", "Aqua"); fsm.AddTransition("Aqua", "DRY", "Wait");
            fsm.AddTransition("Wait", "CHANGED", "Changed");
            // One frame runs the whole chain through to Wait.
            EngineLoop.Step();

            Assert.Equal("Wait", fsm.ActiveStateName);
            Assert.True(day.Value && weather.Value && wiper.Value);
            Assert.False(changed.Value);
            // Turning aquaplaning on is a change, so Wait's action sends CHANGED and the FSM has
            // moved to Changed before the call returns.
            env.SetModifier(TModifier.AQUAPLANING, true);
            Assert.Equal("Changed", fsm.Fsm.LastTransition.ToState);
            Assert.True(changed.Value);
            env.SetWeather(TWeather.SUNNY);
            env.SetDaytime(TDaytime.NIGHT);
            // CHANGED is logged only once although two more changes follow. Those go to the
            // actions in Changed, which send AGAIN.
            Assert.Single(fsm.Fsm.EventLog, e => e.Name == "CHANGED");
            // AGAIN has no transition: the state stays, its actions still subscribed
            Assert.Equal(("Changed", 2), (fsm.ActiveStateName, fsm.Fsm.EventLog.Count(e => e.Name == "AGAIN")));
            Assert.True(again.Value);
        }

        [Fact]
        public void RoofedVehicleNeedsNoWipersAndFogNeedsLights()
        {
            var env = Start("VEHICLE_TYPE", "FORKLIFT", "WEATHER", "RAINY", "ENVIRONMENT_MODIFIERS", "AQUAPLANING");
            // Day and wiper start true so the assert shows the actions wrote false.
            FsmBool day = new FsmBool { Value = true }, weather = new FsmBool(), wiper = new FsmBool { Value = true }, fog = new FsmBool();
            var fsm = new GameObject("fsm").AddComponent<PlayMakerFSM>();
            fsm.AddState("Day", new GetDayTimeLightsNeeded { LightsNeeded = day });
            fsm.AddState("Wiper", new GetWiperNeeded { WiperNeeded = wiper }, new GetWeatherLightsNeeded { LightsNeeded = weather });
            fsm.AddState("Aqua", new CheckAquaplaningModifier { AquaplaningActiveEvent = Ev("AQUA"), AquaplaningDisabledEvent = Ev("DRY") });
            // In Snow, CheckWeather finds rain and fires nothing, so the state stays. The
            // everyFrame getter keeps updating fog.
            fsm.AddState("Snow", new CheckWeather { WeathertoCheck = TWeather.SNOW, TransitionEvent = Ev("SNOW") }, new GetWeatherLightsNeeded { LightsNeeded = fog, everyFrame = true });
            fsm.AddTransition("Day", "FINISHED", "Wiper"); fsm.AddTransition("Wiper", "FINISHED", "Aqua"); fsm.AddTransition("Aqua", "AQUA", "Snow");
            EngineLoop.Step();

            Assert.Equal("Snow", fsm.ActiveStateName);
            Assert.False(fsm.Finished);
            // The forklift needs no wipers and daytime needs no lights, while rain does.
            Assert.False(day.Value || wiper.Value);
            Assert.True(weather.Value && fog.Value);
            env.SetWeather(TWeather.SUNNY);
            EngineLoop.Step();
            // Sunny weather without fog needs no lights.
            Assert.False(fog.Value);
            env.SetModifier(TModifier.FOG, true);
            EngineLoop.Step();
            // Fog alone is enough to need lights again.
            Assert.True(fog.Value);
        }

        [Fact]
        public void SurfaceLightFollowsDryDaytimeAndMicrosplatFollowsTheWeather()
        {
            var light = new GameObject("surface").AddComponent<Light>();
            // The light is created before Start, so it is already in the scene when loading runs.
            light.gameObject.AddComponent<DeformableSurfaceLight>();
            var env = Start("DAYTIME", "NIGHT", "WEATHER", "RAINY", "WEATHER_INTENSITY", "HIGH");
            // Night keeps the surface light off, and heavy rain sets the rain and puddle values to
            // 1.
            Assert.False(light.enabled);
            Assert.Equal(1f, Shader.GetGlobalFloat("_Global_RainIntensity"));
            Assert.Equal(1f, Shader.GetGlobalFloat("_Global_PuddleParams"));
            env.SetDaytime(TDaytime.DAY);
            // Day in rain still keeps the light off; it is expected on only for a dry daytime.
            Assert.False(light.enabled);
            env.SetIntensity(TIntensity.LOW);
            // LOW intensity gives 1/3 where HIGH gave 1.
            Assert.Equal(1f / 3f, Shader.GetGlobalFloat("_Global_StreamMax"), 4);
            Assert.Equal(1f / 3f, Shader.GetGlobalFloat("_Global_PuddleParams"), 4);
            env.SetWeather(TWeather.SUNNY);
            Assert.True(light.enabled);
            Assert.Equal(0f, Shader.GetGlobalFloat("_Global_RainIntensity"));
            env.SetDaytime(TDaytime.DUSK);
            Assert.False(light.enabled);
            env.SetWeather(TWeather.SNOW);
            // Snow keeps the LOW intensity set above, so the snow particulate strength is 1/3.
            Assert.Equal(new Vector4(0f, 3000f, 0f, 0f), Shader.GetGlobalVector("_Global_SnowMinMaxHeight"));
            Assert.Equal(1f / 3f, Shader.GetGlobalFloat("_Global_SnowParticulateStrength"), 4);
            Assert.Equal(0f, Shader.GetGlobalFloat("_Global_WindParticulateStrength"));
            // Wind strength stays 0 until the dust cloud is turned on.
            env.DustCloud.SetActive(true);
            Assert.Equal(1f, Shader.GetGlobalFloat("_Global_WindParticulateStrength"));
        }

        [Fact]
        public void TerrainCollidersAreOffWhileTheUserVehicleIsInAHole()
        {
            var terrains = new List<TerrainCollider> { new GameObject("t1").AddComponent<TerrainCollider>(), new GameObject("t2").AddComponent<TerrainCollider>() };
            var hole = new GameObject("hole");
            hole.transform.position = new Vector3(0f, 0f, 30f);
            var trigger = hole.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            // A 6 m trigger cube centred at z = 30, covering z 27 to 33.
            trigger.size = new Vector3(6f, 6f, 6f);
            hole.AddComponent<MicrosplatEnterHole>().tColliders = terrains;
            // Another rigidbody sits inside the hole; the check at z = 10 shows it leaves the
            // colliders on.
            var other = new GameObject("other car");
            other.transform.position = hole.transform.position;
            other.AddComponent<Rigidbody>();
            other.AddComponent<BoxCollider>();
            Start("VEHICLE_TYPE", "DUMPER");
            var car = scene.Resolve<IVehicleService>().MainVehicle.Model3D.transform; // 10.5 m long
            Func<bool> on = () => terrains.All(t => t.enabled);
            Action<float> at = z => { car.position = new Vector3(0f, 0.5f, z); EngineLoop.Step(); };

            Assert.True(Physics.GetIgnoreLayerCollision(LayerMask.NameToLayer("P_Traffic"), LayerMask.NameToLayer("P_GroundTerrain")));
            // At z = 10 the 10.5 m car reaches only to about z = 15.25, short of the trigger at
            // 27.
            at(10f); Assert.True(on());
            // Inside the hole, both terrains' colliders are off.
            at(30f); Assert.True(terrains.All(t => !t.enabled));
            at(0f); Assert.True(on());
            at(30f); Assert.False(on());
            // Respawning at the hole is expected to turn them back on within a short run.
            scene.Resolve<IVehicleSpawnerService>().RequestSpawnAt(new Vector3(0f, 0.5f, 30f), Quaternion.identity);
            EngineLoop.Run(0.1f);
            Assert.True(on());
        }

        [Fact]
        public void HistoryLogsEachEnvironmentChange()
        {
            var env = Start();
            var history = scene.Resolve<EventHistoryLogger>().eventHistoryLog;
            // Entries logged while loading are skipped by counting them first.
            int before = history.Count;
            env.SetDaytime(TDaytime.NIGHT);
            env.SetWeather(TWeather.RAINY);
            env.SetModifier(TModifier.FOG, true);
            env.SetModifier(TModifier.FOG, false);
            env.DustCloud.SetActive(true);
            env.SetIntensity(TIntensity.MODERATE);
            env.SetIntensity(TIntensity.NONE);
            // Fog on, fog off and the dust cloud share id 227, and setting intensity to NONE adds
            // no line.
            Assert.Equal(new[] { "225 Time of day: night", "226 Weather: rain", "227 Fog on", "227 Fog off", "227 Dust cloud rising", "228 Intensity: moderate" },
                history.Skip(before).Select(l => l.Id + " " + l.Body));
        }
    }
}
