using System;
using TellaDor.Services.EnvironmentService;
using UnityEngine;

// Contracts that EventHistoryLogger and its factories name: the traffic, environment, passengers and deformable-terrain
// services.
namespace TellaDor.Services
{
    public enum TVehicleType { car, emergency }
    public enum TCrossingEntityType { pedestrian, tornado }

    public interface ITrafficService : IService
    {
        event Action OnTrafficCleared;
        event Action OnCrossingEntityCleared;
        event Action<TVehicleType> OnVehicledSpawned;
        event Action<TCrossingEntityType> OnCrossingEntitySpawned;
        event Action OnSpawnAccident;
        event Action OnSpawnBrokenCar;
        event Action<float> OnTrafficIntensityChanged;
        event Action OnVehicleOvertakingSpawned;
        event Action OnTrafficJamCreated;
        TSMainManager TsMainManager { get; }
        System.Collections.Generic.IEnumerator<float> SpawnTrafficEntity(VehicleFactory.TrafficVehicleInfo.Id id, Vector3 pos, Quaternion rot, int laneindex, int pointIndex, CoroutineResult<TSTrafficAI> output);
        void ReleaseTrafficEntity(TSTrafficAI entity);
    }

    public interface IPassengersService : ISceneService
    {
        event Action<Passengers.PassengerType> OnUnboardPassengersRequest;
        event Action<Passengers.PassengerType> OnBoardPassengersRequest;
        event Action OnReleaseAllPassengersRequests;
        bool AnyRequest();
        Passengers.BusStopPassengersDescriptor GetSelectedBusStop();
    }

    public interface IDeformableTerrainsOperationsService : IService
    {
        ISceneryCargoManager GetCargoManager();
    }
}

namespace TellaDor.Services.Passengers
{
    public enum PassengerType { Normal, Injured }

    // The instructor station's passenger service.
    public interface IPIPassengersService : ISceneService
    {
        bool BusSystemAvailable { get; }
    }

    // A bus stop of the scenery where passengers board and leave.
    public class BusStopPassengersDescriptor : MonoBehaviour { }

    // A passenger of the scenery (synced over the network with its pose).
    public class PassengerDescriptor : MonoBehaviour { }
}

namespace TellaDor.Services.Passengers.Managers
{
    // The scene's passenger logic that the passengers service starts and finishes, and the part it drives every frame.
    public interface IPassengersServiceManager
    {
        void Init();
        void Finish();
    }

    public interface IPassengersServiceUpdateManager
    {
        void OnUpdate();
    }
}

namespace TellaDor.Services.EnvironmentService.EnvironmentParams
{
    public enum TDaytime { DAY, DUSK, NIGHT, DAWN }
    public enum TWeather { SUNNY, CLOUDY, RAINY, ICY, HAIL, SNOW }
    public enum TModifier { AQUAPLANING, DEGRADEDASPHALT, FOG, OIL, ICYADHERENCE }
    public enum TIntensity { NONE, LOW, MODERATE, HIGH }
}

namespace TellaDor.Services.EnvironmentService
{
    public interface IEnvironmentEvent { }

    public interface IEnvironmentService : IService
    {
        event Action<EnvironmentParams.TDaytime> OnDaytime;
        event Action<EnvironmentParams.TWeather> OnWeather;
        event Action<EnvironmentParams.TModifier, bool> OnEnvModifier;
        event Action<EnvironmentParams.TIntensity> OnIntensity;
        event Action<IEnvironmentConfiguration> OnEnvConfiguration;
        IEnvironmentConfiguration EnvironmentConfig { get; }
    }

    public interface IEnvironmentComponents
    {
        GameObject EnvEvents { get; }
    }

    // The dust cloud of the scenery: announces when it rises (true) or settles (false).
    public class DustCloudEnvironment : MonoBehaviour, IEnvironmentEvent
    {
        public event Action<IEnvironmentEvent, bool> OnEnvEvent;
        public bool Active { get; private set; }

        public void SetActive(bool active)
        {
            if (active == Active) return;
            Active = active;
            OnEnvEvent?.Invoke(this, active);
        }
    }
}
