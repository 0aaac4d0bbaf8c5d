// Stand-in for the Unity engine's XR module (UnityEngine.XR): the loaded XR device, whether a headset is plugged in, recentering and the tracking space.
namespace UnityEngine.XR
{
    public enum TrackingSpaceType { Stationary = 0, RoomScale = 1 }

    public static class XRSettings
    {
        static bool s_Enabled;
        static XRSettings() { EngineLoop.ResetHook += () => { s_Enabled = false; loadedDeviceName = ""; }; }
        // The devices this build supports (others fail to load).
        public static string[] supportedDevices { get; set; } = { "None", "OpenVR", "Oculus" };
        public static string loadedDeviceName { get; private set; } = "";
        // XR only turns on with a device loaded.
        public static bool enabled { get => s_Enabled; set => s_Enabled = value && loadedDeviceName != "" && loadedDeviceName != "None"; }
        public static void LoadDeviceByName(string deviceName)
        {
            if (System.Array.IndexOf(supportedDevices, deviceName) < 0) { Debug.LogError("XR: device " + deviceName + " is not supported"); return; }
            loadedDeviceName = deviceName;
            if (deviceName == "None") s_Enabled = false;
        }
    }

    public static class XRDevice
    {
        static XRDevice() { EngineLoop.ResetHook += () => { headsetConnected = false; trackingSpace = TrackingSpaceType.Stationary; }; }
        // Device state a test sets: a headset plugged in and seen by the loaded device.
        public static bool headsetConnected { get; set; }
        public static bool isPresent => headsetConnected && XRSettings.enabled;
        public static TrackingSpaceType trackingSpace { get; private set; }
        public static bool SetTrackingSpaceType(TrackingSpaceType type) { if (!isPresent) return false; trackingSpace = type; return true; }
        public static TrackingSpaceType GetTrackingSpaceType() => trackingSpace;
    }

    public static class InputTracking
    {
        static InputTracking() { EngineLoop.ResetHook += () => recenterCount = 0; }
        // How many times the headset's origin was reset to its current pose.
        public static int recenterCount { get; private set; }
        public static void Recenter() { if (XRDevice.isPresent) recenterCount++; }
    }
}
