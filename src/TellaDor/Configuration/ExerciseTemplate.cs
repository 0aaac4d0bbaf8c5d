using TrainingManager;

namespace TellaDor.Configuration
{
    // An exercise of the catalogue (root ExercisesDB); its training-manager part holds what the editor placed.
    public class ExerciseTemplate
    {
        public string Id;
        public string Name;
        public TrainingManagerExercise TrainingManagerExercise = new TrainingManagerExercise();
    }
}
