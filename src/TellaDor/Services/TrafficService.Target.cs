using UnityEngine;

namespace TellaDor.Services
{
    public partial class TrafficService
    {
        // The spot found for the next placed vehicle (filled through out parameters).
        private Vector3? _targetposition;
        private Quaternion? _targetrotation;
    }
}
