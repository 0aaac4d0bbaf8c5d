using UnityEngine;

using TellaDor.Services;
using Zenject;

/// <summary>
/// Clase que maneja Key Mapping del input de la llave de ignicion
/// </summary>
public class IgnitionKeyMapper : IMapper {

    private IInputService _inputService;

    [Inject]
    private FalseEventsControllerForRewired controller;


    /// <summary>
    /// Inicializacion del mapper
    /// </summary>
    /// <param name="inputService">servicio de input</param>
    public void Initilize(IInputService inputService)
    {
        _inputService = inputService;
    }

    /// <summary>
    /// Este metodo mira que acciones se deben lanzar dependiendo del tiempo que se mantenga presionado el boton
    /// </summary>
    public void MapCheck() {
        // Does nothing until both the controller is injected and Initilize has been called.
        if (ObjectUtil.IsNull(controller) || ObjectUtil.IsNull(_inputService))
        {
            return;
        }

        // IgnitionKey held and released in under 0.7 s triggers only Ignition. Held past 0.7 s, it
        // triggers Ignition and Starter every frame the timed press reports true.
        if (_inputService.GetButtonTimedPressUp(RewiredActions.IgnitionKey, 0f, 0.7f))
        {
            SetTrueValueByActionId(RewiredActions.Ignition);
            
        }
        else if (_inputService.GetButtonTimedPress(RewiredActions.IgnitionKey, 0.7f))
        {
            SetTrueValueByActionId(RewiredActions.Ignition);
            SetTrueValueByActionId(RewiredActions.Starter);
        }
    }

    /// <summary>
    /// Este es el metodo que generia un evento falso para el actionId pasado como parametro
    /// </summary>
    /// <param name="actionId">identificador de la accion correspondiente al lanzamiento del evento falso</param>
    private void SetTrueValueByActionId(int actionId)
    {
        // The fake event is dropped when no custom controller exists.
        if (controller.ExistCustomController())
        {
            controller.ThrowsAction(actionId);
        }
    }
}
