using TrainingManager;

namespace TellaDor.Configuration
{
    public class ExerciseTemplate
    {
        public string Id;
        public TrainingManagerExercise TrainingManagerExercise = new TrainingManagerExercise();
    }

    public partial class ExerciseConfiguration
    {
        public ExerciseTemplate ExerciseTemplate { get; set; }
    }
}
