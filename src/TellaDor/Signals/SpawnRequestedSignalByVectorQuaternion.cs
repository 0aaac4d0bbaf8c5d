/*
 * Message object carrying the position and rotation for a requested spawn; both values are set
 * only by the constructor.
 */
namespace TellaDor.Signals
{
    using UnityEngine;

    public class SpawnRequestedSignalByVectorQuaternion
    {
        public SpawnRequestedSignalByVectorQuaternion(Vector3 position, Quaternion rotation)
        {
            this.Position = position;
            this.Rotation = rotation;
        }

        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; }
    }
}
