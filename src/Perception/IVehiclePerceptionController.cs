/*
 * Declares the single read-only flag, IsRoofed, of a vehicle perception controller.
 */
namespace Perception
{
    public interface IVehiclePerceptionController
    {
        bool IsRoofed { get; }
    }
}
