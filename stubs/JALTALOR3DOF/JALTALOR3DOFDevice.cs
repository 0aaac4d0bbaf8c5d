// Stand-in for the 3-DOF platform host driver (JALTALOR3DOF_HOSTDRIVER): sets up the native stand-in and reads back what it received.
using System.Runtime.InteropServices;

public static class JALTALOR3DOFDevice
{
    const string Lib = "JALTALOR3DOF_HOSTDRIVER";
    [DllImport(Lib)] static extern void jd_reset(int startCode, int commandsUntilReady);
    [DllImport(Lib)] static extern int jd_commands();
    [DllImport(Lib)] static extern int jd_lastCommand();
    [DllImport(Lib)] static extern int jd_motionCount();
    [DllImport(Lib)] static extern float jd_motion(int i);
    [DllImport(Lib)] static extern int jd_rumble();
    [DllImport(Lib)] static extern int jd_closed();
    [DllImport(Lib, EntryPoint = "getRumbleIntensity_JALTALOR3DOF")] static extern float getRumbleIntensity(int platform);

    // startCode: what start answers (2 = correct, <= 0 = error); commandsUntilReady: start commands before the status is ready (-1 = never).
    public static void Reset(int startCode = 2, int commandsUntilReady = 1) => jd_reset(startCode, commandsUntilReady);
    public static int Commands => jd_commands();
    public static int LastCommand => jd_lastCommand();
    public static int MotionUpdates => jd_motionCount();
    // frontal pitch, lateral pitch, acceleration x, y, z as last sent.
    public static float[] Motion => new[] { jd_motion(0), jd_motion(1), jd_motion(2), jd_motion(3), jd_motion(4) };
    public static int Rumble => jd_rumble();
    public static float RumbleIntensity => getRumbleIntensity(0);
    public static bool Closed => jd_closed() != 0;
}
