using System.Collections.Generic;

namespace TellaDor
{
    /// <summary>
    /// The exercise that a scene is loaded for.
    /// </summary>
    public interface IExerciseConfiguration
    {
        IDictionary<string, string> Parameters { get; }
        Configuration.ExerciseTemplate ExerciseTemplate { get; }
    }
}
