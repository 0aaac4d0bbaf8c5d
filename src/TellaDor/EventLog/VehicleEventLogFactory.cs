/*
 * Turns cargo, fuel, breakdown, spawn and wind notifications into localized EventHistoryLog
 * entries raised through OnEvent. The constructor stores its services and calls Init, which
 * subscribes the handlers, and Dispose unsubscribes the same set. A handler builds an entry only
 * when OnEvent has listeners. Each entry is stamped with a numeric event id and the exercise time
 * manager's current time, and its body is filled from localization keys.
 */
namespace TellaDor.EventLog
{
	using System;
	using TellaDor.Services;
	using TellaDor.Services.Infraction;
	using TellaDor.Vehicles;
	using VehicleDynamics;
	using TellaDor.Services.PhysicEnvironmentService;
	using static VehicleDynamics.Cargo;

	public class VehicleEventLogFactory : IEventFactory
	{
		public event Action<EventHistoryLog> OnEvent;
		private IVehicleService vehicleService;
		private IPhysicEnvironmentService physicEnvironment;
		/// <summary>
		/// Cargo of the first vehicle found with an ICargo component; only its load changes trigger
		/// a load event, although that event totals all cargo.
		/// </summary>
		private ICargo cargoQuery;
		private ILocalizationService localization;
		private IInfractionService infractionService;
		private IFuelTank fuelTank;
		private IBreakdownController breakdownController;
		private ExerciseTimeManager _jaltalorTimeManager;

		public VehicleEventLogFactory(ILocalizationService localization, IVehicleService vehicleService, ExerciseTimeManager jaltalorTimeManager, IPhysicEnvironmentService physicEnvironment)
		{
			this.localization = localization;
			this.vehicleService = vehicleService;
			_jaltalorTimeManager = jaltalorTimeManager;
			this.physicEnvironment = physicEnvironment;

			Init();
		}

		public void Init()
		{
			// Iteration stops at the first vehicle exposing ICargo, so cargo on later vehicles is
			// not subscribed.
			foreach (IUserVehicle vehicle in vehicleService)
			{
				var cargoProxy = vehicle.Dynamics.GetInteriorComponent<ICargo>();
				if (cargoProxy != null)
				{
					cargoQuery = cargoProxy;
					cargoQuery.OnLoadChanged += OnCargoChanged;
					break;
				}
			}
			// Init needs MainVehicle and its BreakdownController to be non-null, or it throws
			// NullReferenceException.
			breakdownController = vehicleService.MainVehicle.BreakdownController;
			breakdownController.OnRepairedAll += OnRepairedAll;

			vehicleService.OnCompletedSpawn += OnCompletedSpawn;

			physicEnvironment.OnChangeWindDirection += OnChangeWindDirection;

			// A vehicle without a fuel tank is allowed; OnReserve is then never subscribed or
			// raised.
			fuelTank = vehicleService.MainVehicle.Dynamics.GetInteriorComponent<IFuelTank>();
			if (fuelTank != null)
			{
				fuelTank.OnReserve += OnReserve;
			}
		}

		public void Dispose()
		{
			if (cargoQuery != null)
			{
				cargoQuery.OnLoadChanged -= OnCargoChanged;
			}
			vehicleService.OnCompletedSpawn -= OnCompletedSpawn;
			physicEnvironment.OnChangeWindDirection -= OnChangeWindDirection;

			if (fuelTank != null)
			{
				fuelTank.OnReserve -= OnReserve;
			}
			breakdownController.OnRepairedAll -= OnRepairedAll;
		}

		private void OnChangeWindDirection(WindDirection direction)
		{
			if (ObjectUtil.IsNotNull(OnEvent))
			{
				OnEvent(CreateWindDirectionChangedEvent(direction));
			}
		}

		private void OnCargoChanged()
		{
			if (ObjectUtil.IsNotNull(OnEvent))
			{
				OnEvent(CreateLoadChangeEvent());
			}
		}

		private void OnCompletedSpawn()
		{
			if (ObjectUtil.IsNotNull(OnEvent))
			{
				OnEvent(CreateSpawnEvent());
			}
		}

		private void OnReserve()
		{
			if (ObjectUtil.IsNotNull(OnEvent))
			{
				OnEvent(CreateFuelLevelEvent());
			}
		}

		private void OnBusStopRequest(bool request)
		{
			if (ObjectUtil.IsNotNull(OnEvent))
			{
				OnEvent(CreateBusStopEvent());
			}
		}

		private void OnDoorToggled(int num, Door door)
		{
		}

		private void OnRepairedAll()
		{
			if (ObjectUtil.IsNotNull(OnEvent))
			{
				OnEvent(CreateAllBreakDownRepairedEvent());
			}
		}

		/// <summary>
		/// Sums LoadWeight over the main vehicle and every trailer, keeps the largest FillLevel,
		/// and takes positions from the last cargo visited. Example: main 1000 at fill 0.4, one
		/// trailer 2000 at 0.7 gives total 3000, largest 0.7, and the trailer's positions. If the
		/// service is not ready, the body reports 0, 0 and centre positions.
		/// </summary>
		private EventHistoryLog CreateLoadChangeEvent()
		{
			EventHistoryLog eventLog = CreateEventHistoryLog(7);

			float largestLoad = 0.0f, totalLoad = 0.0f;
			LoadPosition longitudinalPosition = LoadPosition.Middle;
			LoadPosition lateralPosition = LoadPosition.Middle;
			LoadPosition verticalPosition = LoadPosition.Middle;
			if (ObjectUtil.IsNotNull(vehicleService) && vehicleService.IsServiceReady)
			{
				var mainCargoProxy = vehicleService.MainVehicle.Dynamics.GetInteriorComponent<ICargo>();
				if (mainCargoProxy != null)
				{
					totalLoad += mainCargoProxy.LoadWeight;
					largestLoad = (mainCargoProxy.FillLevel() > largestLoad) ? mainCargoProxy.FillLevel() : largestLoad;

					longitudinalPosition = mainCargoProxy.LongitudinalPosition;
					lateralPosition = mainCargoProxy.LateralPosition;
					verticalPosition = mainCargoProxy.VerticalPosition;
				}

				foreach (IUserVehicle currTrailer in vehicleService.Trailers)
				{
					var trailerCargoProxy = currTrailer.Dynamics.GetInteriorComponent<ICargo>();
					if (trailerCargoProxy != null)
					{
						totalLoad += trailerCargoProxy.LoadWeight;
						largestLoad = (trailerCargoProxy.FillLevel() > largestLoad) ? trailerCargoProxy.FillLevel() : largestLoad;

						longitudinalPosition = trailerCargoProxy.LongitudinalPosition;
						lateralPosition = trailerCargoProxy.LateralPosition;
						verticalPosition = trailerCargoProxy.VerticalPosition;
					}

				}

			}

			// The localized format string is expected to hold placeholders {0} to {4} in the order
			// total, largest, longitudinal, lateral, vertical.
			eventLog.Body = string.Format(localization.Get("Locution_0012"), totalLoad, largestLoad, GetLocalizedLongitudinalPosition(longitudinalPosition), GetLocalizedLateralPosition(lateralPosition), GetLocalizedVerticalPosition(verticalPosition));

			return eventLog;
		}

		private EventHistoryLog CreateEventHistoryLog(int eventId)
		{
			return new EventHistoryLog(eventId, _jaltalorTimeManager.GetCurrentTime());
		}

		private string GetLocalizedLongitudinalPosition(Cargo.LoadPosition loadPos)
		{
			// Longitudinal always keeps its axis, so Middle yields
			// menu_load_distribution_lon_center and Inferior yields
			// menu_load_distribution_lon_back.
			return GetLocalizedPosition(loadPos, "lon", new string[] { "back", "center", "front" });
		}

		/// <summary>
		/// For Middle the lateral and vertical keys drop their axis part, so all three axes
		/// resolve to the same centre key.
		/// </summary>
		private string GetLocalizedLateralPosition(Cargo.LoadPosition loadPos)
		{
			var axis = (loadPos == LoadPosition.Middle) ? string.Empty : "lat";
			return GetLocalizedPosition(loadPos, axis, new string[] { "left", "center", "right" });
		}

		private string GetLocalizedVerticalPosition(Cargo.LoadPosition loadPos)
		{
			var axis = (loadPos == LoadPosition.Middle) ? string.Empty : "ver";
			return GetLocalizedPosition(loadPos, axis, new string[] { "bottom", "center", "top" });
		}

		private string GetLocalizedPosition(Cargo.LoadPosition loadPos, string axis, string[] positions)
		{
			var menuPosition = "menu_load_distribution";
			var newPosition = string.Empty;
			// Middle is treated as centre; positions[0] and positions[2] map to Inferior and
			// Superior.
			if (loadPos == LoadPosition.Middle)
			{
				newPosition += positions[1];
			}
			else if (loadPos == LoadPosition.Inferior)
			{
				newPosition += positions[0];
			}
			else if (loadPos == LoadPosition.Superior)
			{
				newPosition += positions[2];
			}

			// An empty axis adds no underscore, so lateral Middle builds
			// menu_load_distribution_center and lateral Superior builds
			// menu_load_distribution_lat_right.
			axis = (string.IsNullOrEmpty(axis)) ? axis : "_" + axis;
			// A LoadPosition other than the three handled leaves the position part empty, so the
			// key ends in an underscore.
			newPosition = "_" + newPosition;
			var concatPos = menuPosition + axis + newPosition;

			return localization.Get(concatPos);
		}

		private EventHistoryLog CreateSpawnEvent()
		{
			EventHistoryLog eventLog = CreateEventHistoryLog(100);
			// Appends the main vehicle's position text unlocalized, so the number format follows
			// its ToString.
			eventLog.Body = localization.Get("Locution_0045") + " " + vehicleService.MainVehicle.Dynamics.VehicleTransform.Position.ToString();

			return eventLog;
		}

		private EventHistoryLog CreateFuelLevelEvent()
		{
			EventHistoryLog eventLog = CreateEventHistoryLog(112);

			eventLog.Body = localization.Get("Locution_0057");

			return eventLog;
		}

		private EventHistoryLog CreateBusStopEvent()
		{
			EventHistoryLog eventLog = CreateEventHistoryLog(107);

			eventLog.Body = localization.Get("Locution_0052");

			return eventLog;

		}

		private EventHistoryLog CreateAllBreakDownRepairedEvent()
		{
			EventHistoryLog eventLog = CreateEventHistoryLog(26);

			eventLog.Body = localization.Get("Locution_1973");

			return eventLog;
		}

		private EventHistoryLog CreateWindDirectionChangedEvent(WindDirection direction)
		{
			EventHistoryLog eventLog = CreateEventHistoryLog(253);

			// The direction is appended with ToString, not passed through localization.
			eventLog.Body = localization.Get("Locution_1518") + ": " + direction.ToString();

			return eventLog;
		}

	}
}
