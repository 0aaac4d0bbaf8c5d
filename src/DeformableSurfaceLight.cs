/*
 * Switches the Light on this GameObject in response to environment configuration events. It is on
 * only when the daytime is Day and the weather is Dry, and off for every other combination. The
 * handler is subscribed at injection and removed in OnDestroy, so the service never calls back
 * into a destroyed component.
 */
using UnityEngine;
using Zenject;

using TellaDor.Services;
using TellaDor.Services.EnvironmentService;

public class DeformableSurfaceLight : MonoBehaviour
{
    IEnvironmentService _envService;
    Light _light;

    [Inject]
    void Inject(IOrchestrator orchestrator, IEnvironmentService environmentService)
    {
        _envService = environmentService;
        _envService.OnEnvConfiguration += OnEnvConfiguration;

        _light = gameObject.GetComponent<Light>();
    }

    void OnEnvConfiguration(IEnvironmentConfiguration environmentConfiguration)
    {
        if(environmentConfiguration.CurrentDaytime == DayTimeType.Day && environmentConfiguration.CurrentWeather == WeatherType.Dry)
        {
            EnableLight(true);
        }
        else
        {
            EnableLight(false);
        }
    }

    void EnableLight(bool enabled)
    {
        _light.enabled = enabled;
    }

    void OnDestroy()
    {
        _envService.OnEnvConfiguration -= OnEnvConfiguration;
    }
}
