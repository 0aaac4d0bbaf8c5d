/*
 * Decides whether beam lights are needed from the current weather and the applied environment
 * modifiers. The answer goes into an FSM bool once on entry or, with everyFrame set, on every
 * update.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Zenject;
using System.Linq;

using TellaDor.Services.EnvironmentService;
using TellaDor.Services.EnvironmentService.EnvironmentParams;
using TellaDor.Services.Interop;
using TellaDor.Util;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("Environment")]
    [Tooltip("Get if the beam lights are needed")]
    public class GetWeatherLightsNeeded : FsmStateAction
    {
        private IEnvironmentService environmentService;

        public FsmBool LightsNeeded;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame;



        [Inject]
        public void PostInject(IEnvironmentService environmentService)
        {
            this.environmentService = environmentService;
        }

        public override void OnEnter()
        {
            GetWeather();

            // Finishing here stops further OnUpdate calls, so without everyFrame the value is a
            // one-time snapshot.
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            GetWeather();
        }

        private void GetWeather()
        {
            // If the service is missing or not ready, LightsNeeded is left unchanged.
            if (ObjectUtil.IsNotNull(environmentService) && environmentService.IsServiceReady)
            {
                TWeather actualWeather = environmentService.EnvironmentConfig.CurrentWeather;

                // Rain, snow or hail each give true; otherwise an applied FogModifier alone is
                // enough, so fog in clear weather also turns the lights on.
                LightsNeeded.Value = actualWeather == TWeather.RAINY ||
                                     actualWeather == TWeather.SNOW ||
                                     actualWeather == TWeather.HAIL ||
                                     environmentService.EnvironmentConfig.ModifiersApplied.Any(p=>p is FogModifier);
            }
        }
    }
}
