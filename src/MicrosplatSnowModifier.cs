/*
 * Writes the snow begin and end height, in meters per the tooltip, as a single global Vector2
 * shader property.
 */
using UnityEngine;

public class MicrosplatSnowModifier
{
    public Vector2 DefaultMinMaxHeight = Vector2.zero;

    [System.Serializable]
    public struct MicrosplatSnowProperties
    {
        [SerializeField, Tooltip("Begin and end height of snow in scene in meters.")]
        public Vector2 snow_minmax_height;
    }

    public void Update(Vector2 snowMinMaxHeight)
    {
        Shader.SetGlobalVector("_Global_SnowMinMaxHeight", snowMinMaxHeight);
    }
}
