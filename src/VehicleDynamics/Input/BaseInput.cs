using UnityEngine;
using VehiclePhysics;

namespace VehicleDynamics.Input
{
    // A source of driver input for the vehicle: while enabled it writes the pedals, steer and key to the data bus.
    public abstract class BaseInput : MonoBehaviour
    {
        VehicleBase vehicle;
        protected VehicleBase Vehicle => vehicle != null ? vehicle : (vehicle = GetComponentInParent<VehicleBase>());

        protected void Write(int id, float normalized) => Vehicle?.data.Set(Channel.Input, id, Mathf.RoundToInt(normalized * 10000f));

        void Update() { if (Vehicle != null) ReadInput(); }

        protected abstract void ReadInput();
    }

    // Keyboard driving: arrows steer, throttle and brake; Space is the handbrake; K cycles the key (off, on, ignite).
    // A value is written when its key goes down or up, so values set on the bus by others stay until a key is used.
    public class KeyboardInput : BaseInput
    {
        static readonly (KeyCode key, int id, float value)[] map =
        {
            (KeyCode.UpArrow, InputData.Throttle, 1f), (KeyCode.DownArrow, InputData.Brake, 1f),
            (KeyCode.RightArrow, InputData.Steer, 1f), (KeyCode.LeftArrow, InputData.Steer, -1f), (KeyCode.Space, InputData.Handbrake, 1f)
        };

        protected override void ReadInput()
        {
            foreach (var m in map)
            {
                if (UnityEngine.Input.GetKeyDown(m.key)) Write(m.id, m.value);
                else if (UnityEngine.Input.GetKeyUp(m.key)) Write(m.id, 0f);
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.K))
                Vehicle.data.Set(Channel.Input, InputData.Key, (Vehicle.data.Get(Channel.Input, InputData.Key) + 1) % 3);
        }
    }
}
