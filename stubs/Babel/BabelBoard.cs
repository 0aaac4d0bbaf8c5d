// Stand-in for the Babel cabin board library: the board's state (connected, open, loaded config, module parameters) and the force-feedback and motorcycle-rig commands it received.
using System.Collections.Generic;
using System.Globalization;

public partial class BabelSignal
{
    public static readonly BabelSignal WheelVibration = new BabelSignal("WheelVibration");
    public static readonly BabelSignal GearVibration = new BabelSignal("GearVibration");
    public static readonly BabelSignal BrakeVibration = new BabelSignal("BrakeVibration");
    public static readonly BabelSignal ClutchVibration = new BabelSignal("ClutchVibration");
    public static readonly BabelSignal RPMVibration = new BabelSignal("RPMVibration");
    public static readonly BabelSignal GearLock = new BabelSignal("GearLock");
}

// The board as a test sets it up and reads it back. Commands reach it only while it is open.
public static class BabelBoard
{
    public static bool Connected = true, Open;
    public static string Config;
    public static readonly HashSet<string> Configs = new HashSet<string>();
    public static int[] ModuleParameters = new int[8];
    public static int FfbActive, FfbLock, FfbVehicleStarted, RigCommand = -1, RigRumble = -1;
    public static float RigRumbleIntensity;
    public static float[] FfbWheel = new float[3], FfbRoad = new float[2], FfbDynamic = new float[5], RigMotion = new float[5];

    public static void Reset(bool connected = true)
    {
        Connected = connected; Open = false; Config = null; Configs.Clear(); Configs.Add("default");
        ModuleParameters = new int[8]; FfbActive = FfbLock = FfbVehicleStarted = 0; RigCommand = RigRumble = -1; RigRumbleIntensity = 0;
        FfbWheel = new float[3]; FfbRoad = new float[2]; FfbDynamic = new float[5]; RigMotion = new float[5];
        BabelInput.ClearValues();
    }
}

public static partial class BabelInput
{
    public static bool Exists() => BabelBoard.Connected;
    public static bool IsActive() => BabelBoard.Open;
    public static bool InitBabel() => BabelBoard.Open = BabelBoard.Connected;
    public static void CloseBabel() => BabelBoard.Open = false;

    // Loading a config the board knows restarts it with that config.
    public static bool ReloadBabelConfig(string name)
    {
        if (!BabelBoard.Connected || name == null || !BabelBoard.Configs.Contains(name)) return false;
        BabelBoard.Config = name;
        return BabelBoard.Open = true;
    }

    public static bool SetModuleParameter(int index, int value)
    {
        if (!BabelBoard.Open || index < 0 || index >= BabelBoard.ModuleParameters.Length) return false;
        BabelBoard.ModuleParameters[index] = value;
        return true;
    }

    public static string GetRawValue(BabelSignal signal) => GetValueChar(signal) ?? GetAxisValue(signal).ToString(CultureInfo.InvariantCulture);
    internal static void ClearValues() { values.Clear(); texts.Clear(); }
}

// The board's force-feedback (FFB_) and motorcycle-rig (MP_) entry points.
public static class JALTALORBabel
{
    static void Set(float[] to, params float[] v) { if (BabelBoard.Open) v.CopyTo(to, 0); }
    public static void FFB_setActive(int v) { if (BabelBoard.Open) BabelBoard.FfbActive = v; }
    public static void FFB_setLock(int v) { if (BabelBoard.Open) BabelBoard.FfbLock = v; }
    public static void FFB_setVehicleStarted(int v) { if (BabelBoard.Open) BabelBoard.FfbVehicleStarted = v; }
    public static void FFB_updateWheelParameters(float l, float r, float type) => Set(BabelBoard.FfbWheel, l, r, type);
    public static void FFB_updateRoadParameters(float friction, float rugosity) => Set(BabelBoard.FfbRoad, friction, rugosity);
    public static void FFB_updateDynamicParameters(float a, float b, float c, float d, float e) => Set(BabelBoard.FfbDynamic, a, b, c, d, e);
    public static void MP_sendCommand(int c) { if (BabelBoard.Open) BabelBoard.RigCommand = c; }
    public static void MP_updateDynamicParameters(float a, float b, float c, float d, float e) => Set(BabelBoard.RigMotion, a, b, c, d, e);
    public static void MP_playRumble(int effect, float intensity) { if (BabelBoard.Open) { BabelBoard.RigRumble = effect; BabelBoard.RigRumbleIntensity = intensity; } }
    public static void MP_stopRumble() { if (BabelBoard.Open) { BabelBoard.RigRumble = -1; BabelBoard.RigRumbleIntensity = 0; } }
}
