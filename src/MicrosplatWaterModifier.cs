/*
 * Pushes puddle, stream and rain values to global shader properties shared by all materials that
 * read them. The struct holds the serialized 0–1 settings. Update must be called explicitly and
 * passes its arguments through without clamping.
 */
using UnityEngine;

public class MicrosplatWaterModifier
{
    public float DefaultPuddleParams;
    public float DefaultStreamMax;
    public float DefaultRainIntensity;

    [System.Serializable]
    public struct MicrosplatWaterProperties
    {
        [SerializeField, Tooltip("Maximum puddles in the scene. Zero to one values expected."), Range(0,1)]
        public float puddle_params;

        [SerializeField, Tooltip("Maximum height of streams. Zero to one values expected."), Range(0,1)]
        public float stream_max;

        [SerializeField, Tooltip("Rain drop intensity. Zero to one values expected."), Range(0,1)]
        public float rain_intensity;
    }

    /// <summary>
    /// The three global setters are independent of one another, so their order does not matter.
    /// </summary>
    public void Update(float puddleParams, float streamMax, float rainIntensity)
    {
        Shader.SetGlobalFloat("_Global_PuddleParams", puddleParams);
        Shader.SetGlobalFloat("_Global_StreamMax", streamMax);
        Shader.SetGlobalFloat("_Global_RainIntensity", rainIntensity);
    }
}
