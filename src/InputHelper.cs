/*
 * Switches the input map named "Vehicle" on or off through the injected map service.
 */
using TellaDor.Services;
using Zenject;

public class InputHelper
{
    [Inject] private IInputMapService inputMapService;

    public void SetActiveVehicleInput(bool isActive)
    {
        inputMapService.SetMapEnabled("Vehicle", isActive);
    }
}
