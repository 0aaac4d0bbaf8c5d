/*
 * Sets an FSM bool saying whether the wipers are needed. It is true only when the weather is rain,
 * snow or hail and the main vehicle's perception controller reports no roof, checked once on entry
 * or on each update when everyFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Zenject;

using TellaDor.Services.EnvironmentService;
using TellaDor.Services.EnvironmentService.EnvironmentParams;
using TellaDor.Services.Interop;
using TellaDor.Util;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("Environment")]
    [Tooltip("Get if the wiper washers are needed")]
    public class GetWiperNeeded : FsmStateAction
    {
        private IEnvironmentService environmentService;
        private global::Perception.IVehiclePerceptionController vehiclePerception;
        private VehicleDynamics.IVehicleService vehicleService;

        public FsmBool WiperNeeded;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame;
      
       

        [Inject]
        public void PostInject(IEnvironmentService environmentService, VehicleDynamics.IVehicleService vehicleService)
        {
            this.environmentService = environmentService;
            this.vehicleService = vehicleService;
            // The perception controller is captured once, at injection, so it stays tied to
            // whichever vehicle was the main vehicle at that moment.
            vehiclePerception = vehicleService.MainVehicle.PerceptionController;

        }

        public override void OnEnter()
        {
            GetWeather();

            if (!everyFrame)
            {
                // Without everyFrame the value is computed once and the action ends.
                Finish();
            }
        }

        public override void OnUpdate()
        {
            GetWeather();
        }

        private void GetWeather()
        {
            if (ObjectUtil.IsNotNull(environmentService) && environmentService.IsServiceReady)
            {
                TWeather actualWeather = environmentService.EnvironmentConfig.CurrentWeather;

                // Rain, snow or hail with IsRoofed false gives true; the same weather under a
                // roof, or any other weather, gives false.
                WiperNeeded.Value = (actualWeather == TWeather.RAINY ||
                                     actualWeather == TWeather.SNOW ||
                                     actualWeather == TWeather.HAIL)&& !vehiclePerception.IsRoofed;
            }
        }
    }
}
