using UnityEngine;

// A traffic light of the traffic system: the light it shows now (the perception reads it).
public class TSTrafficLight : MonoBehaviour
{
    public enum LightType { NoLights, Red, Yellow, Green }

    public LightType lightState;
}
