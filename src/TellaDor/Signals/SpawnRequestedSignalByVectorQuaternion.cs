namespace TellaDor.Signals
{
    using UnityEngine;

    /// <summary>
    /// Signal that carries a spawn position and rotation as separate values, without needing a
    /// Transform.
    /// </summary>
    public class SpawnRequestedSignalByVectorQuaternion
    {
        public SpawnRequestedSignalByVectorQuaternion(Vector3 vector3, Quaternion quaternion)
        {
            this.Position = vector3;
            this.Rotation = quaternion;
        }

        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; }
    }
}
