/*
 * Collects history into three public lists: infractions, vehicle breakdowns, and general events
 * raised by the per-domain event factories. After injection it waits for the orchestrator's
 * load-complete signal, then subscribes to infractions and vehicle readiness. It creates one
 * factory per service, either at once when the service already reports ready or later from its
 * OnServiceReady event. Every factory's OnEvent is routed to OnEvent, which appends to
 * eventHistoryLog, and Dispose tears down the subscriptions and the factories that were actually
 * created.
 */
using System;
using System.Collections.Generic;
using TellaDor.Services;
using TellaDor.Services.EnvironmentService;
using TellaDor.Services.Infraction;
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.Breakdown;
using Zenject;

namespace TellaDor.EventLog {
	[DisallowMultipleComponent]
	public class EventHistoryLogger : MonoBehaviour, IDisposable {
		#region ATTRIBUTES

		[Inject] private IInfractionService infractionService;
		[Inject] private ILocalizationService localization;

		[Inject] private IVehicleService vehicleService;

		[Inject] private IEnvironmentService environmentService;
		[Inject] private IPhysicEnvironmentService physicEnvironment;
		[Inject] private IEnvironmentComponents environmentComponents;

		[Inject] private ITrafficService trafficService;

		[Inject] private IOrchestrator orchestrator;

		[Inject] private ExerciseTimeManager jaltalorTimeManager;

		/// <summary>
		/// Optional bindings may be left null, so OnLoadComplete and Dispose check them before use.
		/// </summary>
		[InjectOptional] private IPassengersService passengersService;

		[InjectOptional] private IDeformableTerrainsOperationsService deformableTerrainService;

		private IVehicle query;

		/// <summary>
		/// Filled by OnInfraction with efficiency or security entries.
		/// </summary>
		public List<HistoryLog> infractionHistoryLog = new List<HistoryLog>();
		/// <summary>
		/// Filled only by OnVehicleBreakdown from the main vehicle's breakdown controller.
		/// </summary>
		public List<EventHistory> breakdownHistoryLog = new List<EventHistory>();
		/// <summary>
		/// Shared sink for every factory's OnEvent, kept in arrival order.
		/// </summary>
		public List<EventHistory> eventHistoryLog = new List<EventHistory>();

		//Brokendown events
		IBreakdownController breakdownController;

		//Factories
		VehicleEventLogFactory vehicleEventFactory;
		TrafficEventFactory trafficEventFactory;
		PassengersEventFactory passengersEventFactory;
		EnvironmentEventFactory environmentEventFactory;
		SceneryCargoManagerEventFactory sceneryCargoManagerEventFactory;

		#endregion

		#region IMPLEMENTATION

		/// <summary>
		/// Zenject calls this after injecting the fields, so the services above are available here;
		/// all further wiring waits for the orchestrator's load-complete event.
		/// </summary>
		[Inject] private void Init() {
			TransformUtils.AddTransformTo(transform, "Events");
			orchestrator.OnLoadComplete += OnLoadComplete;
		}

		/// <summary>
		/// Each ready check covers both orders. If a service became ready before loading completed,
		/// its handler runs now; otherwise it runs when OnServiceReady fires. Subscribing alone
		/// would leave an already-ready service without a factory unless its ready event fired
		/// again.
		/// </summary>
		private void OnLoadComplete() {
			infractionService.SubscribeAnyInfraction(OnInfraction);
			vehicleService.SubscribeVehicleReady(OnVehicleReady);
			if (trafficService.IsServiceReady) {
				OnTrafficReady(trafficService);
			}
			else {
				trafficService.OnServiceReady += OnTrafficReady;
			}
			if (environmentService.IsServiceReady) {
				OnEnvironmentReady(environmentService);
			}
			else {
				environmentService.OnServiceReady += OnEnvironmentReady;
			}
			if (ObjectUtil.IsNotNull(passengersService)) {
				if (passengersService.IsServiceReady) {
					OnPassengersReady(passengersService);
				}
				else {
					passengersService.OnServiceReady += OnPassengersReady;
				}
			}
			if (ObjectUtil.IsNotNull(deformableTerrainService)) {
				if (deformableTerrainService.IsServiceReady) {
					OnDeformableTerrainServiceReady(deformableTerrainService);
				}
				else {
					deformableTerrainService.OnServiceReady += OnDeformableTerrainServiceReady;
				}
			}
		}

		/// <summary>
		/// Breakdowns and vehicle events are tied to the main vehicle; with none present, neither
		/// the breakdown subscription nor the vehicle factory is set up.
		/// </summary>
		private void OnVehicleReady() {
			if(vehicleService.MainVehicle == null) {
				return;
			}
			breakdownController = vehicleService.MainVehicle.BreakdownController;
			if (breakdownController != null) {
				breakdownController.OnBrokendown += OnVehicleBreakdown;
			}
			vehicleEventFactory = new VehicleEventLogFactory(localization, vehicleService, jaltalorTimeManager, physicEnvironment);
			vehicleEventFactory.OnEvent += OnEvent;
		}

		/// <summary>
		/// The service argument is ignored here and in the other ready handlers; each factory is
		/// built from the injected field.
		/// </summary>
		private void OnPassengersReady(IService service) {
			passengersEventFactory = new PassengersEventFactory(localization, passengersService, jaltalorTimeManager);
			passengersEventFactory.OnEvent += OnEvent;
		}

		private void OnEnvironmentReady(IService service) {
			environmentEventFactory = new EnvironmentEventFactory(environmentService, environmentComponents, jaltalorTimeManager, localization);
			environmentEventFactory.OnEvent += OnEvent;
		}

		private void OnTrafficReady(IService service) {
			trafficEventFactory = new TrafficEventFactory(localization, trafficService, jaltalorTimeManager);
			trafficEventFactory.OnEvent += OnEvent;
		}

		private void OnDeformableTerrainServiceReady(IService service) {
			sceneryCargoManagerEventFactory = new SceneryCargoManagerEventFactory(deformableTerrainService.GetCargoManager(), jaltalorTimeManager);
			sceneryCargoManagerEventFactory.OnEvent += OnEvent;
		}

		/// <summary>
		/// Any category other than INFRACTION_SECURITY is logged as an efficiency entry.
		/// </summary>
		private void OnInfraction(InfractionEventData infraction) {
			HistoryLog log;
			if (infraction.Category != InfractionCategory.INFRACTION_SECURITY) {
				log = new EfficiencyHistoryLog(infraction, localization);
			}
			else {
				log = new SecurityHistoryLog(infraction, localization);
			}
			infractionHistoryLog.Add(log);
		}

		/// <summary>
		/// Stamped with the exercise clock at the moment the breakdown is reported.
		/// </summary>
		private void OnVehicleBreakdown(Breakdown breakdown) { breakdownHistoryLog.Add(new BreakdownHistoryLog(breakdown, jaltalorTimeManager.GetCurrentTime(), localization)); }

		private void OnEvent(EventHistoryLog log) { eventHistoryLog.Add(log); }

		#region IDisposable implementation

		/// <summary>
		/// Each factory is null-checked because it exists only if its service became ready.
		/// </summary>
		public void Dispose() {
			infractionService.UnSubscribeAnyInfraction(OnInfraction);
			vehicleService.UnSubscribeVehicleReady(OnVehicleReady);

			if (ObjectUtil.IsNotNull(breakdownController)) {
				breakdownController.OnBrokendown -= OnVehicleBreakdown;
			}
			// Removing a ready handler that was never added does nothing for a C# event, so these
			// removals need no record of which path OnLoadComplete took.
			if (ObjectUtil.IsNotNull(trafficService)) {
				trafficService.OnServiceReady -= OnTrafficReady;
			}
			if (ObjectUtil.IsNotNull(environmentService)) {
				environmentService.OnServiceReady -= OnEnvironmentReady;
			}
			if (ObjectUtil.IsNotNull(passengersService)) {
				passengersService.OnServiceReady -= OnPassengersReady;
			}
			if (ObjectUtil.IsNotNull(deformableTerrainService)) {
				deformableTerrainService.OnServiceReady -= OnDeformableTerrainServiceReady;
			}
			// Each factory is disposed first so it detaches from its service before its OnEvent
			// link back to this logger is removed.
			if (ObjectUtil.IsNotNull(vehicleEventFactory)) {
				vehicleEventFactory.Dispose();
				vehicleEventFactory.OnEvent -= OnEvent;
			}
			if (ObjectUtil.IsNotNull(trafficEventFactory)) {
				trafficEventFactory.Dispose();
				trafficEventFactory.OnEvent -= OnEvent;
			}
			if (ObjectUtil.IsNotNull(environmentEventFactory)) {
				environmentEventFactory.Dispose();
				environmentEventFactory.OnEvent -= OnEvent;
			}
			if (ObjectUtil.IsNotNull(passengersEventFactory)) {
				passengersEventFactory.Dispose();
				passengersEventFactory.OnEvent -= OnEvent;
			}
			if (ObjectUtil.IsNotNull(sceneryCargoManagerEventFactory)) {
				sceneryCargoManagerEventFactory.Dispose();
				sceneryCargoManagerEventFactory.OnEvent -= OnEvent;
			}

			orchestrator.OnLoadComplete -= OnLoadComplete;
		}

		#endregion

		#endregion
	}
}
