using System.Collections.Generic;
using System.Linq;
using TellaDor.Graphics;
using UnityEngine;
using VehicleFactory;

namespace TellaDor.Graphics
{
    // The lamps of a traffic light model, known by its id.
    public class GraphicTrafficLight : MonoBehaviour
    {
        public int ID;
        public GameObject redLight, yellowLight, greenLight;
    }

    // A traffic light's cycle (green, yellow, red for their times), shown on its lamps, its traffic-system light and its
    // barrier (lowered at red). A disabled light runs no cycle and only shows what SetTrafficLightOn gives it.
    public class LogicTrafficLight : MonoBehaviour
    {
        public int _id;
        public GameObject redLight, yellowLight, greenLight, barrier;
        public TSTrafficLight tsTrafficLight;
        public float greenTime = 20f, yellowTime = 3f, redTime = 23f, currentTime, barrierDownAngle = 90f;
        public TSTrafficLight.LightType state = TSTrafficLight.LightType.Green;
        public bool running;

        void Awake()
        {
            if (tsTrafficLight == null) tsTrafficLight = GetComponent<TSTrafficLight>();
            if (barrier == null) barrier = gameObject;
        }

        public TSTrafficLight.LightType LightOn() => state;

        public void InitializeTrafficLight(GraphicTrafficLight graphic)
        {
            redLight = graphic.redLight;
            yellowLight = graphic.yellowLight;
            greenLight = graphic.greenLight;
            running = true;
            if (currentTime <= 0f) currentTime = Duration(state);
            Show(Mathf.Approximately(barrier.transform.localRotation.eulerAngles.x, 0f) && state != TSTrafficLight.LightType.Red ? 0f : barrierDownAngle);
        }

        public void DisableTrafficLight()
        {
            running = false;
            state = TSTrafficLight.LightType.NoLights;
            Show(barrier.transform.localRotation.eulerAngles.x);
        }

        public void SetTrafficLightOn(TSTrafficLight.LightType light, int timer, int rotX)
        {
            state = light;
            currentTime = timer;
            Show(rotX);
        }

        void Update()
        {
            if (!running) return;
            currentTime -= Time.deltaTime;
            if (currentTime > 0f) return;
            state = state == TSTrafficLight.LightType.Green ? TSTrafficLight.LightType.Yellow : state == TSTrafficLight.LightType.Yellow ? TSTrafficLight.LightType.Red : TSTrafficLight.LightType.Green;
            currentTime += Duration(state);
            Show(state == TSTrafficLight.LightType.Red ? barrierDownAngle : 0f);
        }

        float Duration(TSTrafficLight.LightType s) => s == TSTrafficLight.LightType.Green ? greenTime : s == TSTrafficLight.LightType.Yellow ? yellowTime : redTime;

        void Show(float barrierAngle)
        {
            if (redLight != null) redLight.SetActive(state == TSTrafficLight.LightType.Red);
            if (yellowLight != null) yellowLight.SetActive(state == TSTrafficLight.LightType.Yellow);
            if (greenLight != null) greenLight.SetActive(state == TSTrafficLight.LightType.Green);
            if (tsTrafficLight != null) tsTrafficLight.SetState(state);
            if (barrier != gameObject) barrier.transform.localRotation = Quaternion.Euler(barrierAngle, 0f, 0f);
        }
    }
}


// A level crossing of the scenery: the railway lane that crosses (-1: none); its traffic lights are its children.
public class LevelCrossingDescriptor : MonoBehaviour { public int lane = -1; }

// Which traffic vehicle model this is.
public class TrafficVehicleType : MonoBehaviour
{
    public TrafficVehicleInfo.Id VehicleInfo;
    public bool IsEmergencyVehicle() => TrafficVehicleInfo.IsEmergency(VehicleInfo);
}

// The exhaust particles of a traffic vehicle, started once it is set up.
public class TrafficParticleEmmiter : MonoBehaviour
{
    public bool Emitting { get; private set; }
    public void Initialize() => Emitting = true;
}

// A pedestrian (or other entity) crossing the road: once active it walks ahead at kmhSpeed and goes back to its pool
// after Autodestroy_time seconds.
public class CrossingEntityMovement : MonoBehaviour
{
    public TellaDor.Services.TCrossingEntityType Type;
    public float kmhSpeed = 5f;
    public static float Autodestroy_time = 15f;
    GameObject pool;
    float walked;

    public void Active(GameObject pool)
    {
        this.pool = pool;
        walked = 0f;
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (pool == null) return;
        transform.position += transform.forward * kmhSpeed / 3.6f * Time.deltaTime;
        if ((walked += Time.deltaTime) < Autodestroy_time) return;
        TransformUtils.AddChildAndResetItsLocalPositionAndRotation(pool.transform, transform);
        pool = null;
        gameObject.SetActive(false);
    }
}

// Gives the user's vehicle a collider that encloses a model's colliders, so the traffic sees the vehicle.
public class EncapsulateColliderUtility : MonoBehaviour
{
    public void AddChildBoundsCollider(GameObject model, bool trigger)
    {
        var colliders = model.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger && c.transform != transform && !c.transform.IsChildOf(transform)).ToList();
        if (colliders.Count == 0) return;
        Bounds b = colliders[0].bounds;
        foreach (var c in colliders) b.Encapsulate(c.bounds);
        var child = new GameObject("BoundsCollider");
        child.transform.SetParent(transform, false);
        child.transform.position = b.center;
        child.transform.rotation = transform.rotation;
        var box = child.AddComponent<BoxCollider>();
        box.size = b.size;
        box.isTrigger = trigger;
    }
}
