using System.Runtime.InteropServices;

/// <summary>
/// Class to import 3DOF .dll elements
/// </summary>
public class JALTALOR3DOF
{
    // ------------------- START COMMANDS -------------------

    /// <summary>
    /// Start all 3DOF platforms
    /// </summary>
    /// <returns>To send to the next command, negative numbers means errors, 2, 21 or 22 are correct.</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern int start_JALTALOR3DOF();


    /// <summary>
    /// Send command to start or stop motion
    /// </summary>
    /// <param name="command">0x80-GO_ORIGIN, 0x81-START MOTION, 0x82-STOP MOTION</param>
    /// <param name="platformId">-1 to select ALL PLATFORMS</param>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern void sendCommand_JALTALOR3DOF(int command, int platformId);


    /// <summary>
    /// Send base speed, acceleration and motion type parameters to 3DOF platform
    /// </summary>
    /// <param name="optimizationType">0-SPEED, 1-ACCELERATION</param>
    /// <param name="motionType">0-FRONTAL, 1-LATERAL</param>
    /// <param name="speed">Positive number</param>
    /// <param name="acc">Positive number</param>
    /// <param name="platformId">Platform id or -1 to select ALL PLATFORM</param>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern void updateMotionParameters_JALTALOR3DOF(int optimizationType, int motionType, float speed,
        float acc, int platformId);


    /// <summary>
    /// //Send platform motion parameters, recomended a constant using of this function
    /// </summary>
    /// <param name="frontal_pitch">-1.0 to 1.0</param>
    /// <param name="lateral_pitch">-1.0 to 1.0</param>
    /// <param name="lineal_acc_x">-1.0 to 1.0</param>
    /// <param name="lineal_acc_y">-1.0 to 1.0</param>
    /// <param name="lineal_acc_z">-1.0 to 1.0</param>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern void updateMotion_JALTALOR3DOF(float frontal_pitch, float lateral_pitch, float lineal_acc_x,
        float lineal_acc_y, float lineal_acc_z);


    /// <summary>
    /// Send rumble parameters
    /// </summary>
    /// <param name="rumbleMode">0-BELL, 1-HIT, 2-CONSTANT</param>
    /// <param name="freq">Rumble frequency [0.0 to 99.0] HZ, usefull only in mode 2</param>
    /// <param name="intensity">Rumble intensity [0.0 to 100.0]</param>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern void updateRumble_JALTALOR3DOF(int rumbleMode, float freq, float intensity);


    /// <summary>
    /// Play a rumble effect configurated in .ini file
    /// </summary>
    /// <param name="rumbleNumber">Number of effect to play</param>
    /// <param name="intensity">Intensity [0.0 to 100.0]</param>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern void playRumble_JALTALOR3DOF(int rumbleNumber, float intensity);


    /// <summary>
    /// Stop playing rumble effect
    /// </summary>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern void stopRumble_JALTALOR3DOF();


    // ------------------- END COMMANDS -------------------


    // ------------------- START PLATFORM POSITION AND STATUS -------------------

    /// <returns>0.0 to 1000.0</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern float getBaseSpeed_JALTALOR3DOF(int platform);


    /// <returns>0.0 to 1000.0</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern float getBaseAccelerationCurve_JALTALOR3DOF(int platform);

    /// <param name="axis">0 - Pitch, 1- Roll</param>
    /// <returns>-1000.0 to 1000.0</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern float getAxisPosition_JALTALOR3DOF(int axis, int platform);

    /// <returns>0.0 to 0.99</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern int getMotionType_JALTALOR3DOF(int platform);

    /// <returns>0.0 to 99.0</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern float getRumbleFreq_JALTALOR3DOF(int platform);


    /// <returns>0.0 to 100.0</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern float getRumbleIntensity_JALTALOR3DOF(int platform);

    /// <returns>0 - BELL, 1 - HIT, 2- CONSTANT</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern int getRumbleMode_JALTALOR3DOF(int platform);

    /// <summary>
    /// Return platform status
    /// </summary>
    /// <returns>Less than zero if platform is not exists, 0 is platform is conected but not ready, 1 if ready, 2 is platform is starting.</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern int getStatus_JALTALOR3DOF(int platform);

    /// <returns>0 to 1 SPEED, 2 to 3 ACCELERATION</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern int getOptimizationType_JALTALOR3DOF(int platform);

    // ------------------- END PLATFORM POSITION AND STATUS -------------------


    // ------------------- START CLOSE AND ERROR REPORT -------------------

    /// <summary>
    /// Send stop platform signals and close connections
    /// </summary>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern bool close_JALTALOR3DOF();

    /// <summary>
    /// Return last code error string
    /// </summary>
    /// <returns>String of errors, usefull for debug, can be a long and unknown len.</returns>
    [DllImport("JALTALOR3DOF_HOSTDRIVER")]
    public static extern string getLastCommError_JALTALOR3DOF();

    // ------------------- END CLOSE AND ERROR REPORT -------------------
}
