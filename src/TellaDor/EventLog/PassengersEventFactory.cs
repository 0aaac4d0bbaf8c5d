/*
 * Logs passenger board, unboard and release-all requests from the passengers service as
 * timestamped history entries with localized body text. Init, called from the constructor,
 * subscribes the three handlers. Each handler builds its entry only when OnEvent has a subscriber,
 * and Dispose removes the same handlers.
 */
namespace TellaDor.EventLog
{
  using TellaDor.Services;
  using TellaDor.Services.Passengers;
  using System;

  public class PassengersEventFactory : IEventFactory
  {
    private ILocalizationService localization;

    private ExerciseTimeManager _jaltalorTimeManager;

    private IPassengersService _passengersService;

    public event Action<EventHistoryLog> OnEvent;

    public PassengersEventFactory(ILocalizationService localization, IPassengersService passengersService, ExerciseTimeManager jaltalorTimeManager)
    {
      this.localization = localization;
      _jaltalorTimeManager = jaltalorTimeManager;
      _passengersService = passengersService;

      Init();
    }

    #region IEventFactory implementation

    public void Init()
    {
      _passengersService.OnUnboardPassengersRequest += OnUnboardPassengersRequest;
      _passengersService.OnBoardPassengersRequest += OnBoardPassengersRequest;
      _passengersService.OnReleaseAllPassengersRequests += OnReleaseAllPassengersRequests;
    }

    public void Dispose()
    {
      _passengersService.OnUnboardPassengersRequest -= OnUnboardPassengersRequest;
      _passengersService.OnBoardPassengersRequest -= OnBoardPassengersRequest;
      _passengersService.OnReleaseAllPassengersRequests -= OnReleaseAllPassengersRequests;
    }


    private void OnUnboardPassengersRequest(PassengerType passengerType)
    {
      // Skips building the entry, including the localization lookup, when nothing listens.
      if (ObjectUtil.IsNotNull(OnEvent))
      {
        OnEvent(StopRequestedEvent(passengerType));
      }
    }

    private void OnBoardPassengersRequest(PassengerType passengerType)
    {
      if (ObjectUtil.IsNotNull(OnEvent))
      {
        OnEvent(UploadRequestedEvent(passengerType));
      }
    }

    private void OnReleaseAllPassengersRequests()
    {
      if (ObjectUtil.IsNotNull(OnEvent))
      {
        OnEvent(ReleaseAllPassengersRequestsEvent());
      }
    }

    #endregion


    /// <summary>
    /// Stamps the entry with the exercise clock's time at creation; callers fill Body afterwards.
    /// </summary>
    private EventHistoryLog CreateEventHistoryLog(int eventId) { return new EventHistoryLog(eventId, _jaltalorTimeManager.GetCurrentTime()); }

    /// <summary>
    /// Defaults to the regular stop-request key and id 107. An Injured passenger switches both,
    /// giving id 244 and the injured key, while any other passenger type keeps the defaults.
    /// </summary>
    private EventHistoryLog StopRequestedEvent(PassengerType passengerType)
    {
      string localizationKey = "Locution_0051";
      int eventId = 107;

      if (passengerType == PassengerType.Injured)
      {
        localizationKey = "Locution_1492";
        eventId = 244;
      }

      EventHistoryLog elog = CreateEventHistoryLog(eventId);
      elog.Body = localization.Get(localizationKey);

      return elog;
    }

    /// <summary>
    /// Same pattern as StopRequestedEvent: id 106 by default, 243 for Injured passengers.
    /// </summary>
    private EventHistoryLog UploadRequestedEvent(PassengerType passengerType)
    {
      string localizationKey = "Locution_0052";
      int eventId = 106;

      if (passengerType == PassengerType.Injured)
      {
        localizationKey = "Locution_1493";
        eventId = 243;
      }

      EventHistoryLog elog = CreateEventHistoryLog(eventId);
      elog.Body = localization.Get(localizationKey);

      return elog;
    }

    /// <summary>
    /// Takes no passenger type, so release-all entries always carry id 138.
    /// </summary>
    private EventHistoryLog ReleaseAllPassengersRequestsEvent()
    {
      EventHistoryLog elog = CreateEventHistoryLog(138);
      elog.Body = localization.Get("Locution_1524");

      return elog;
    }
  }
}
