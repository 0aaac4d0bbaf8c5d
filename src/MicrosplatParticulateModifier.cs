/*
 * Pushes wind and snow particulate settings to global shader properties, so every material that
 * reads those names picks them up at once. The struct groups the serialized values with their
 * expected ranges. Update takes the three floats directly and, since the class is not a
 * MonoBehaviour, Unity does not call it; callers must invoke it themselves.
 */
using UnityEngine;

public class MicrosplatParticulateModifier
{
    public float DefaultWindParticulateRotation;
    public float DefaultWindParticulateStrength;
    public float DefaultSnowParticulateStrength;

    /// <summary>
    /// The properties of the microsplat to configure the wind and snow.
    /// </summary>
    [System.Serializable]
    public struct MicrosplatParticulateProperties
    {
        [SerializeField, Tooltip("Direction of wind particulate flow in radians. Should not be animated at runtime.")]
        public float wind_particulate_rotation;

        [SerializeField, Tooltip("Strength of wind particulate effect.Zero to one values expected."), Range(0,1)]
        public float wind_particulate_strength;

        [SerializeField, Tooltip("Strength of snow particulate effect. Zero to one values expected."), Range(0,1)]
        public float snow_particulate_strength;
    }

    /// <summary>
    /// Values are passed through without clamping; the 0–1 Range attribute only limits editing in
    /// the inspector.
    /// </summary>
    public void Update(float windParticulateRotation, float windParticulateStrength, float snowParticulateStrength)
    {
        Shader.SetGlobalFloat("_Global_WindParticulateRotation", windParticulateRotation);
        Shader.SetGlobalFloat("_Global_WindParticulateStrength", windParticulateStrength);
        Shader.SetGlobalFloat("_Global_SnowParticulateStrength", snowParticulateStrength);
    }
}
