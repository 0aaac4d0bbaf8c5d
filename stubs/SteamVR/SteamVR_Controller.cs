// Stand-in for SteamVR (Valve.VR, legacy controller input): tracked controllers by left/right relation whose buttons a driver sets.
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public enum EVRButtonId { k_EButton_ApplicationMenu = 1, k_EButton_A = 7, k_EButton_Axis0 = 32, k_EButton_Axis1 = 33 }

    public static class SteamVR_Controller
    {
        public enum DeviceRelation { Leftmost, Rightmost }

        public class Device
        {
            // button -> (held, frame from which the change is seen)
            readonly Dictionary<EVRButtonId, (bool down, int frame)> buttons = new Dictionary<EVRButtonId, (bool, int)>();
            public uint index { get; }
            internal Device(uint index) { this.index = index; }
            public void SetPress(EVRButtonId button, bool down) { if (GetPress(button) != down) buttons[button] = (down, Time.frameCount + 1); }
            public bool GetPress(EVRButtonId button) => buttons.TryGetValue(button, out var b) && b.down && b.frame <= Time.frameCount;
            public bool GetPressDown(EVRButtonId button) => buttons.TryGetValue(button, out var b) && b.down && b.frame == Time.frameCount;
        }

        static readonly List<Device> devices = new List<Device>();
        static readonly Dictionary<DeviceRelation, int> relations = new Dictionary<DeviceRelation, int>();

        static SteamVR_Controller() { EngineLoop.ResetHook += () => { devices.Clear(); relations.Clear(); }; }

        // A controller is tracked: it takes the next device index and answers the relation.
        public static Device Connect(DeviceRelation relation)
        {
            var d = new Device((uint)devices.Count);
            devices.Add(d);
            relations[relation] = (int)d.index;
            return d;
        }

        public static int GetDeviceIndex(DeviceRelation relation) => relations.TryGetValue(relation, out var i) ? i : -1;
        public static Device Input(int deviceIndex) => deviceIndex >= 0 && deviceIndex < devices.Count ? devices[deviceIndex] : null;
    }
}
