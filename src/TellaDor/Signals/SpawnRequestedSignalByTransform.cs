/*
 * Message object carrying the Transform at which a spawn is requested; Value is set only by the
 * constructor.
 */
namespace TellaDor.Signals
{
    using UnityEngine;

    public class SpawnRequestedSignalByTransform
    {
        public SpawnRequestedSignalByTransform(Transform value)
        {
            this.Value = value;
        }

        public Transform Value { get; private set; }
    }
}
