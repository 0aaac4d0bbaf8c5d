namespace TellaDor.Configuration
{
    public partial class ExerciseConfiguration
    {
        // The catalogue template of a training-manager exercise (null for the other exercises).
        public ExerciseTemplate ExerciseTemplate { get; set; }
    }
}
