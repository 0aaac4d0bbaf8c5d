/*
 * Binds the telemetry service that fits the current simulator mode: instructor, replay, simulation
 * and test-scene modes each get their own implementation, and a dummy service replaces all of them
 * when installTelemetry is off.
 */
using TellaDor.Services.Telemetry;using TellaDor.Configuration;using UnityEngine;using Zenject;
public class TelemetryInstaller:JALTALORMonoInstaller{
public bool installTelemetry=true;public GameObject telemetryService;public GameObject piTelemetryService;public override void InstallBindings(){
// Installs a SignalBus only when none is bound yet, so the replay signals below have one to be
// declared on.
if (!Container.HasBinding<SignalBus>()) SignalBusInstaller.Install(Container);
Container.DeclareSignal<PlayReplaySignal>();
Container.DeclareSignal<PauseReplaySignal>();
// The dummy path returns before the message service is bound.
if(!installTelemetry){InstallFakeTelemetry();return;}
// The live service sends its values to the instructor stations, which receive them, over the network messages.
NetworkSyncInstaller.BindMessageService(Container);
if(SimMode.IsInstructorMode())InstallPITelemetry();if(SimMode.IsReplayMode())InstallReplayTelemetry();if(SimMode.IsSimulationMode())InstallTelemetry();if(SimMode.IsTestSceneMode())InstallTelemetry();}
void InstallTelemetry()=>Container.BindInterfacesTo<TelemetryService>().FromComponentInNewPrefab(telemetryService).AsSingle();
void InstallPITelemetry()=>Container.BindInterfacesTo<PITelemetryService>().FromComponentInNewPrefab(piTelemetryService).AsSingle();
void InstallReplayTelemetry()=>Container.BindInterfacesTo<ReplayTelemetryService>().AsSingle();
void InstallFakeTelemetry()=>Container.BindInterfacesTo<DummyTelemetryService>().AsSingle();}
