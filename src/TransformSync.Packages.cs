using System.Collections.Generic;
using UnityEngine;

// The state TransformSync keeps besides its sync logic: the slots of the stream being received and the respawn pose.
public partial class TransformSync
{
    protected List<TransformPackage> tempPackages = new List<TransformPackage>();
    protected Vector3 respawnPos;
    protected Quaternion respawnRot;

    protected partial class InterpolationPackage
    {
        public List<TransformPackage> packages;
    }
}

// One transform's pose in a network snapshot (index in the synced list; world pose for index 0, local for the rest).
public struct TransformPackage
{
    public int Index;
    public Vector3 Position;
    public Quaternion Rotation;

    public TransformPackage(int index, Vector3 position, Quaternion rotation)
    {
        Index = index;
        Position = position;
        Rotation = rotation;
    }
}

// Marks of the objects that TransformSync syncs: vehicle meshes, traffic vehicles, articulated bellows, AGX parts.
public class VehicleMeshDescriptor : MonoBehaviour { }
public class JALTALORTrafficVehicleGraphicsDescriptor : MonoBehaviour { }
public class BellowsDescriptor : MonoBehaviour { }
public class AGXMultipleTransformsDescriptor : MonoBehaviour { }

// A triangle-joint part (e.g. a tow triangle) whose triangle moves on its own.
public class TriangleJointDescriptor : MonoBehaviour
{
    public Transform triangle;
}
