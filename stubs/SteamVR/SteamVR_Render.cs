// Stand-in for SteamVR 1.x: SteamVR_Render, the scene's renderer singleton and the tracking universe it asks the compositor for.
using UnityEngine;

namespace Valve.VR
{
    public enum ETrackingUniverseOrigin { TrackingUniverseSeated = 0, TrackingUniverseStanding = 1 }
}

public class SteamVR_Render : MonoBehaviour
{
    static SteamVR_Render s_Instance;
    public Valve.VR.ETrackingUniverseOrigin trackingSpace = Valve.VR.ETrackingUniverseOrigin.TrackingUniverseStanding;

    // Found in the scene or created on a persistent "[SteamVR]" object.
    public static SteamVR_Render instance
    {
        get
        {
            if (s_Instance == null) s_Instance = FindObjectOfType<SteamVR_Render>();
            if (s_Instance == null) { var go = new GameObject("[SteamVR]"); DontDestroyOnLoad(go); s_Instance = go.AddComponent<SteamVR_Render>(); }
            return s_Instance;
        }
    }
}
