using UnityEngine;

// A traffic light of the traffic system: the light it shows now (the perception and the AI cars read it).
public class TSTrafficLight : MonoBehaviour
{
    public enum LightType { NoLights, Red, Yellow, Green }

    public LightType lightState;

    public void SetState(LightType state) => lightState = state;

    // A light that shows nothing yet starts red until its logic drives it.
    public void Initialize()
    {
        if (lightState == LightType.NoLights) lightState = LightType.Red;
    }
}
