/*
 * Drives a set of injected passenger managers through a scene's lifetime as a Unity component.
 * Zenject fills two manager lists. InitializeInScene initializes every listed manager, then marks
 * the service ready and raises OnServiceReady. From then on Unity's per-frame Update ticks each
 * update manager, and FinalizeInScene finishes the same managers that were initialized. The
 * request and query members of the passengers interface have empty bodies or return fixed false or
 * null values.
 */
using System;
using System.Collections.Generic;
using TellaDor;
using TellaDor.Services;
using TellaDor.Services.Passengers;
using TellaDor.Services.Passengers.Managers;
using Zenject;

public class BasicPassengersService : MonoService, IPassengersService
{
	private List<IPassengersServiceManager> initializableManagers;
	private List<IPassengersServiceUpdateManager> updateableManagers;

	public override string ServiceName => "DummyPassengersService";

	public override event ServiceReady OnServiceReady;

	/// <summary>
	/// Zenject calls this before the service is used. Until it runs both lists are null, so
	/// InitializeInScene, or Update once ready, would throw.
	/// </summary>
	[Inject]
	private void Inject(List<IPassengersServiceManager> initManagers, List<IPassengersServiceUpdateManager> updateManagers)
	{
		initializableManagers = initManagers;
		updateableManagers = updateManagers;
	}

	public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
	{
		foreach (var manager in initializableManagers)
		{
			manager.Init();
		}

		// Readiness is set only after every manager's Init has returned, so Update never ticks
		// managers before they are initialized.
		IsServiceReady = true;
		if (ObjectUtil.IsNotNull(OnServiceReady))
		{
			OnServiceReady(this);
		}
	}

	public void FinalizeInScene()
	{
		foreach (var manager in initializableManagers)
		{
			manager.Finish();
		}
	}

	void Update()
	{
		if (!IsServiceReady)
		{
			return;
		}
		foreach (var manager in updateableManagers)
		{
			manager.OnUpdate();
		}
	}

	public void OnExerciseEndInScene()
	{
	}

	public void ReleaseAllPassengersRequests(bool force = false)
	{
	}

	public void RequestBusStop(PassengerType passengerType)
	{
	}

	public void UploadRequested(PassengerType passengerType)
	{
	}

	public override event ServiceInitializationFailed OnServiceFailed;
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

	public void ResetAll()
	{
	}
}
