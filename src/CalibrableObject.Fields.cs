using UnityEngine;

public partial class CalibrableObject
{
    // No calibrated value for a piece (set in the static constructor).
    public static readonly Vector3 INVALID_POSITION;
}
