using UnityEngine;

namespace TellaDor
{
    // Exercise clock: seconds of engine time since the scene's exercise started (its creation, or Restart).
    public class ExerciseTimeManager
    {
        float startTime;

        public ExerciseTimeManager() { Restart(); }

        public void Restart() => startTime = Time.time;
        public float GetCurrentTime() => Time.time - startTime;
    }
}
