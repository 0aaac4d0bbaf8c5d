using UnityEngine;

public partial class Fly2DCameraAction
{
    // The position the camera eases toward.
    private Vector3 _mPos;
}
