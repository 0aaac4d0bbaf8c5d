using UnityEngine;

// The platform's last acceleration (0..1 per axis), set by the constructor and UpdateAcceleration.
public partial class PlatformService
{
    private Vector3 _acceleration;
}
