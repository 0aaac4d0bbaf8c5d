using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace TellaDor.Services.AWSCamera
{
    // A place a camera can sit: its type and its order among the pivots of that type.
    public class Pivot : MonoBehaviour
    {
        public PIVOT_TYPE Type;
        public int Position;
    }

    // The behaviours a pivot asks for, per camera pivot type; a type not listed keeps the plain PARENT / PARENT_VR.
    public class OverrideBehaviour : MonoBehaviour
    {
        public class OverrideBehaviourType
        {
            public PIVOT_TYPE PivotType;
            public CAMERA_BEHAVIOUR OverrideCameraBehaviour = CAMERA_BEHAVIOUR.PARENT, OverrideCameraBehaviourVR = CAMERA_BEHAVIOUR.PARENT_VR;
        }

        public List<OverrideBehaviourType> Overrides = new List<OverrideBehaviourType>();

        public OverrideBehaviourType GetOverrideBehaviourType(PIVOT_TYPE type) =>
            Overrides.FirstOrDefault(o => o.PivotType == type) ?? new OverrideBehaviourType { PivotType = type };
    }

    // The pivots known to this station (its own and other stations'), by source and type, ordered by position; NextPivot cycles.
    public class PivotHandler
    {
        readonly List<(Pivot pivot, PIVOT_SOURCE source)> pivots = new List<(Pivot, PIVOT_SOURCE)>();
        readonly Dictionary<(PIVOT_SOURCE, PIVOT_TYPE), int> cursor = new Dictionary<(PIVOT_SOURCE, PIVOT_TYPE), int>();

        public void AddPivot(Pivot p, bool isRemote)
        {
            if (pivots.Any(e => e.pivot == p)) return;
            pivots.Add((p, isRemote ? PIVOT_SOURCE.REMOTE : PIVOT_SOURCE.LOCAL));
        }

        List<Pivot> Of(PIVOT_SOURCE src, PIVOT_TYPE type) =>
            pivots.Where(e => e.source == src && e.pivot != null && e.pivot.Type == type).Select(e => e.pivot).OrderBy(p => p.Position).ToList();

        public Pivot FirstPivot(PIVOT_SOURCE src, PIVOT_TYPE type) => Of(src, type).FirstOrDefault();

        public Pivot GetPivotInPosition(int pos, PIVOT_SOURCE src, PIVOT_TYPE type) => Of(src, type).FirstOrDefault(p => p.Position == pos);

        // The list holds the pivot picked for the camera (null when there is none of that type).
        public Pivot NextPivot(PIVOT_SOURCE src, PIVOT_TYPE type, APPLY_ON_CAMERA apply, out List<Pivot> next)
        {
            var list = Of(src, type);
            cursor.TryGetValue((src, type), out int i);
            var p = list.Count > 0 ? list[i % list.Count] : null;
            cursor[(src, type)] = list.Count > 0 ? (i + 1) % list.Count : 0;
            next = new List<Pivot> { p };
            return p;
        }
    }

    // A vehicle part: the driver's pivot at eye height near the front-left, a passenger pivot for buses, and the vehicle's network identity.
    public class VehicleCameraPivots : MonoBehaviour
    {
        void Awake()
        {
            if (GetComponent<NetworkIdentity>() == null) gameObject.AddComponent<NetworkIdentity>();
            var model = GetComponent<VehicleDynamics.VehicleModel>();
            var size = model != null ? model.size : new Vector3(2f, 1.5f, 4f);
            Add(transform, "DriverPivot", PIVOT_TYPE.DRIVING, 0, new Vector3(-0.25f * size.x, 0.8f * size.y, 0.3f * size.z));
            if (model != null && model.StaticInfo != null && model.StaticInfo.IsBus())
                Add(transform, "PassengerPivot", PIVOT_TYPE.PASSENGER, 0, new Vector3(0.25f * size.x, 0.7f * size.y, -0.2f * size.z));
        }

        public static Pivot Add(Transform parent, string name, PIVOT_TYPE type, int position, Vector3 localPosition, float yaw = 0f)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.transform.localRotation = Quaternion.Euler(15f * (type == PIVOT_TYPE.EXTERNAL ? 1 : 0), yaw, 0f);
            var p = go.AddComponent<Pivot>();
            p.Type = type;
            p.Position = position;
            return p;
        }

        // The chase views around the vehicle (behind, right, front, left, each looking at it), a networked object of their own.
        public static GameObject CreateExternalPivots()
        {
            var root = new GameObject("ExternalCameraPivots");
            root.AddComponent<NetworkIdentity>();
            for (int i = 0; i < 4; i++)
            {
                float yaw = 90f * i;
                Add(root.transform, "External" + i, PIVOT_TYPE.EXTERNAL, i, Quaternion.Euler(0f, yaw, 0f) * new Vector3(0f, 4f, -12f), yaw);
            }
            return root;
        }
    }
}
