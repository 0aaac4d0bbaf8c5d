/*
 * Passenger service whose only behaviour is readiness: InitializeInScene sets IsServiceReady and
 * raises OnServiceReady synchronously when a handler is subscribed, ignoring the exercise
 * configuration. Every request, release and reset method has an empty body, and the queries report
 * no stop or upload request and no selected bus stop. None of the declared events is raised by
 * this class, so subscribers only ever hear the ready notification.
 */
using System;
using TellaDor;
using TellaDor.Services;
using TellaDor.Services.Passengers;

public class DummyPassengersService : IPassengersService
{
	public string ServiceName { get { return "DummyPassengersService"; } }

	public bool IsServiceReady { get; private set; }

	public event ServiceReady OnServiceReady;
	public event ServiceInitializationFailed OnServiceFailed;

	public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
	{
		// Set before the event fires so that handlers checking IsServiceReady already see true.
		IsServiceReady = true;
		if (ObjectUtil.IsNotNull(OnServiceReady))
		{
			OnServiceReady(this);
		}
	}

	public void FinalizeInScene() {}

	public void OnExerciseEndInScene() {}

	public void ReleaseAllPassengersRequests(bool force=false) {}

	public void RequestBusStop(PassengerType passengerType) {}

	public void UploadRequested(PassengerType passengerType) {}

	public event Action OnReleaseAllPassengersRequests;
	public event Action<PassengerType> OnUnboardPassengersRequest;
	public event Action<PassengerType> OnBoardPassengersRequest;
	public event Action<PassengerType> OnReleaseUnboardPassengersRequest;
	public event Action OnStartFlow;
	public event Action OnFinishFlow;
	public event Action<PassengerType> OnBoardingStart;
	public event Action<PassengerType> OnBoardingCompleted;
	public event Action<PassengerType> OnUnboardingStart;
	public event Action<PassengerType> OnUnboardingCompleted;

	public bool IsStopRequested(PassengerType type)
	{
		return false;
	}

	public bool IsUploadStopRequested(PassengerType type)
	{
		return false;
	}

	public bool AnyRequest()
	{
		return false;
	}

	public BusStopPassengersDescriptor GetSelectedBusStop()
	{
		return null;
	}

	public void ResetAll() {}
}
