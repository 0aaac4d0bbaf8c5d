/*
 * Passenger network service that reports ready as soon as InitializeInScene runs, raising
 * OnServiceReady synchronously to any subscriber. Finalize and exercise-end do nothing, its events
 * are never raised here, and BusSystemAvailable is a getter-only property left at its default
 * false.
 */
using System;
using TellaDor;
using TellaDor.Services;
using TellaDor.Services.Passengers;

public class DummyPIPassengersService : IPIPassengersService
{
	public string ServiceName { get { return "DummyPIPassengersService"; } }

	public bool IsServiceReady { get; private set; }

	public event ServiceReady OnServiceReady;
	public event ServiceInitializationFailed OnServiceFailed;

	public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
	{
		IsServiceReady = true;
		if (ObjectUtil.IsNotNull(OnServiceReady))
		{
			OnServiceReady(this);
		}
	}

	public void FinalizeInScene() {}

	public void OnExerciseEndInScene() {}

	public event Action OnNetReleaseAllPassengersRequests;
    public event Action<PassengerType> OnNetRequestBusStop;
    public event Action<PassengerType> OnNetUploadRequested;
    public bool BusSystemAvailable { get; }
}
