/*
 * A two-value mode enum: simulation or training manager.
 */
namespace TellaDor.SimulatorModes
{
    public enum Mode { Simulation, TrainingManager }
}
