using UnityEngine;

// A surface of the scenery that the vehicles deform (mud, snow): its deformation map lives in DeformRt.
public class DeformableSurface : MonoBehaviour
{
    public DeformableSurfaceData Data;
    public RenderTexture DeformRt { get; set; }
}

// The settings of a deformable surface; MapsQuality is the format its maps are kept in.
public class DeformableSurfaceData : ScriptableObject
{
    public TextureFormat MapsQuality = TextureFormat.RFloat;
}
