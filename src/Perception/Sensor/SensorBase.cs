using System;

namespace Perception.Sensor
{
    // A sensor of the user's vehicle: a plain object that its host (VehiclePerception) inits with its stimulus sets,
    // updates every frame while enabled and finalizes at the end of the scene.
    [Serializable]
    public abstract class SensorBase
    {
        public bool enabled = true;
        public abstract void Update();
        public abstract void FinalizeInScene();
    }
}
