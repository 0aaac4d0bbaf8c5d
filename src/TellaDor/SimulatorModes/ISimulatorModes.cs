/*
 * Wraps the static SimMode checks in an instance so code can take mode queries as an injected
 * ISimulatorModes. It holds no state; each answer is whatever SimMode reports at call time.
 */
using TellaDor.Configuration;

namespace TellaDor.SimulatorModes
{
    public enum SimulatorMode { Simulation, Instructor, Replay, TestScene, TrainingManager }

    public interface ISimulatorModes
    {
        bool IsSimulationMode();
        bool IsInstructorMode();
        bool IsReplayMode();
        bool IsTestSceneMode();
        bool IsTrainingManagerMode();
    }

    public class SimulatorModesService : ISimulatorModes
    {
        public bool IsSimulationMode() => SimMode.IsSimulationMode();
        public bool IsInstructorMode() => SimMode.IsInstructorMode();
        public bool IsReplayMode() => SimMode.IsReplayMode();
        public bool IsTestSceneMode() => SimMode.IsTestSceneMode();
        public bool IsTrainingManagerMode() => SimMode.IsTrainingManagerMode();
    }
}
