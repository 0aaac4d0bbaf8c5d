/*
 * Holds the current wind direction and raises OnChangeWindDirection when SetWindDirection changes
 * it.
 */
using System;
using TellaDor.Services.PhysicEnvironmentService;

namespace TellaDor.Services.PhysicEnvironmentService
{
    public enum WindDirection { North, NorthEast, East, SouthEast, South, SouthWest, West, NorthWest }
}

namespace TellaDor.Services
{
    public interface IPhysicEnvironmentService
    {
        WindDirection WindDirection { get; }
        event Action<WindDirection> OnChangeWindDirection;
    }

    // The physical environment's wind: a change of direction is announced to subscribers.
    public class PhysicEnvironment : IPhysicEnvironmentService
    {
        public WindDirection WindDirection { get; private set; }
        public event Action<WindDirection> OnChangeWindDirection;

        public void SetWindDirection(WindDirection direction)
        {
            // Setting the current direction again raises no event, so subscribers only see real
            // changes.
            if (direction == WindDirection) return;
            WindDirection = direction;
            OnChangeWindDirection?.Invoke(direction);
        }
    }
}
