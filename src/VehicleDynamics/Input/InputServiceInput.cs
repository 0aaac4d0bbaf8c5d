using TellaDor.Services;
using VehiclePhysics;
using Zenject;

namespace VehicleDynamics.Input
{
    // Driving from the input service's actions (wheel and pedals, keyboard maps, the mapped ignition key). A value is written
    // when its action changes. The starter turns an off key on, then holds it at ignite and lets it back to on; ignition alone
    // turns it on or off.
    public class InputServiceInput : BaseInput
    {
        static readonly (int action, int id)[] axes =
        {
            (RewiredActions.Steer, InputData.Steer), (RewiredActions.Throttle, InputData.Throttle),
            (RewiredActions.Brake, InputData.Brake), (RewiredActions.Handbrake, InputData.Handbrake)
        };

        [InjectOptional] IInputService input;
        readonly float[] last = new float[axes.Length];

        protected override void ReadInput()
        {
            if (input == null || !input.IsServiceReady) return;
            for (int i = 0; i < axes.Length; i++)
            {
                float v = input.GetAxis(axes[i].action);
                if (v != last[i]) Write(axes[i].id, last[i] = v);
            }
            var data = Vehicle.data;
            int key = data.Get(Channel.Input, InputData.Key), next = key;
            if (input.GetButton(RewiredActions.Starter)) next = key == 0 ? 1 : 2;
            else if (input.GetButtonUp(RewiredActions.Starter)) next = 1;
            else if (input.GetButtonDown(RewiredActions.Ignition)) next = key == 0 ? 1 : 0;
            if (next != key) data.Set(Channel.Input, InputData.Key, next);
        }
    }
}
