/*
 * Wraps the native 3DOF platform calls in static methods guarded by one shared isActive flag.
 * Start3DOF sets the flag after the start call returns, and Close3DOF clears it after the close
 * call returns. In between, commands forward their arguments and getters return the driver's
 * values. While inactive, or when a native call throws, commands do nothing and getters return 0
 * or an empty string, so callers can't tell a failure from a real zero. Exists is the only query
 * that calls the driver without checking the flag.
 */
using System;

public class JALTALOR3DOFHandler
{
    /// <summary>
    /// Static, so every caller shares one state.
    /// </summary>
    static bool isActive = false;

    public static bool IsActive => isActive;

    /// <summary>
    /// Returns 1 without calling the driver when already active. Otherwise returns the driver's
    /// start code and marks the handler active whatever that code is; if the call throws, for
    /// example because the native library can't be loaded, it returns 0 and stays inactive.
    /// </summary>
    public static int Start3DOF()
    {
        var ret = 1;
        if (isActive)
            return ret;

        try
        {
            ret = JALTALOR3DOF.start_JALTALOR3DOF();
            isActive = true;
        }
        catch
        {
            ret = 0;
            isActive = false;
        }

        return ret;
    }

    public static void SendCommand3DOF(int command, int platformId)
    {
        // While inactive the command is dropped without a call, and any exception from the driver
        // is swallowed; the other command methods below follow the same pattern.
        if (isActive)
        {
            try
            {
                JALTALOR3DOF.sendCommand_JALTALOR3DOF(command, platformId);
            }
            catch (Exception)
            {
            }
        }
    }

    public static void UpdateMotionParameters3DOF(int optimizationType, int motionType, float speed, float acc,
        int platformId)
    {
        if (isActive)
        {
            try
            {
                JALTALOR3DOF.updateMotionParameters_JALTALOR3DOF(optimizationType, motionType, speed, acc, platformId);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Unlike the other commands, this one takes no platform id.
    /// </summary>
    public static void UpdateMotion3DOF(float frontal_pitch, float lateral_pitch, float lineal_acc_x,
        float lineal_acc_y, float lineal_acc_z)
    {
        if (isActive)
        {
            try
            {
                JALTALOR3DOF.updateMotion_JALTALOR3DOF(frontal_pitch, lateral_pitch, lineal_acc_x, lineal_acc_y, lineal_acc_z);
            }
            catch (Exception)
            {
            }
        }
    }

    public static void UpdateRumble3DOF(int rumbleMode, float freq, float intensity)
    {
        if (isActive)
        {
            try
            {
                JALTALOR3DOF.updateRumble_JALTALOR3DOF(rumbleMode, freq, intensity);
            }
            catch (Exception)
            {
            }
        }
    }

    public static void PlayRumble3DOF(int rumbleNumber, float intensity)
    {
        if (isActive)
        {
            try
            {
                JALTALOR3DOF.playRumble_JALTALOR3DOF(rumbleNumber, intensity);
            }
            catch (Exception)
            {
            }
        }
    }

    public static void StopRumble3DOF()
    {
        if (isActive)
        {
            try
            {
                JALTALOR3DOF.stopRumble_JALTALOR3DOF();
            }
            catch (Exception)
            {
            }
        }
    }

    public static float GetBaseSpeed3DOF(int platform)
    {
        // Starts at 0, so both an inactive handler and a throwing call return 0.
        var ret = 0f;

        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getBaseSpeed_JALTALOR3DOF(platform);
            }
            catch (Exception)
            {
                ret = 0;
            }
        }

        return ret;
    }

    public static float GetBaseAccelerationCurve3DOF(int platform)
    {
        var ret = 0f;

        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getBaseAccelerationCurve_JALTALOR3DOF(platform);
            }
            catch (Exception)
            {
                ret = 0;
            }
        }

        return ret;
    }

    public static float GetAxisPosition3DOF(int axis, int platform)
    {
        var ret = 0f;
        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getAxisPosition_JALTALOR3DOF(axis, platform);
            }
            catch (Exception)
            {
                ret = 0;
            }
        }

        return ret;
    }

    /// <summary>
    /// The driver returns an int here, which is widened to float for the caller; GetRumbleMode_3DOF
    /// and GetStatus3DOF do the same.
    /// </summary>
    public static float GetMotionType3DOF(int platform)
    {
        var ret = 0f;
        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getMotionType_JALTALOR3DOF(platform);
            }
            catch (Exception)
            {
                ret = 0;
            }
        }

        return ret;
    }

    public static float GetRumbleFreq3DOF(int platform)
    {
        var ret = 0f;
        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getRumbleFreq_JALTALOR3DOF(platform);
            }
            catch (Exception)
            {
                ret = 0;
            }
        }

        return ret;
    }

    public static float GetRumbleIntensity3DOF(int platform)
    {
        var ret = 0f;
        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getRumbleIntensity_JALTALOR3DOF(platform);
            }
            catch (Exception)
            {
                ret = 0;
            }
        }

        return ret;
    }

    public static float GetRumbleMode_3DOF(int platform)
    {
        var ret = 0f;
        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getRumbleMode_JALTALOR3DOF(platform);
            }
            catch (Exception)
            {
                ret = 0;
            }
        }

        return ret;
    }

    /// <summary>
    /// The driver's status is passed through as a float, negative values included; while inactive
    /// or after a throw the result is 0, which matches a status of 0 from the driver.
    /// </summary>
    public static float GetStatus3DOF(int platform)
    {
        var ret = 0f;
        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getStatus_JALTALOR3DOF(platform);
            }
            catch (Exception)
            {
                ret = 0;
            }
        }

        return ret;
    }

    /// <summary>
    /// Calls the driver even while the handler is inactive; returns true for any nonzero status and
    /// false for 0 or when the call throws.
    /// </summary>
    public static bool Exists(int platform)
    {
        try
        {
            return JALTALOR3DOF.getStatus_JALTALOR3DOF(platform) != 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Unlike the other getters, this one keeps the driver's int return type.
    /// </summary>
    public static int GetOptimizationType3DOF(int platform)
    {
        var ret = 0;
        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getOptimizationType_JALTALOR3DOF(platform);
            }
            catch (Exception)
            {
                ret = 0;
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns true at once when inactive. Otherwise returns the driver's close result and clears
    /// isActive even if that result is false; if the call throws, it returns false and the handler
    /// stays active, so a later call tries to close again.
    /// </summary>
    public static bool Close3DOF()
    {
        if (!isActive)
            return true;

        var ret = true;
        try
        {
            ret = JALTALOR3DOF.close_JALTALOR3DOF();
            isActive = false;
        }
        catch (Exception)
        {
            ret = false;
        }

        return ret;
    }

    /// <summary>
    /// Returns an empty string while inactive or when the driver call throws.
    /// </summary>
    public static string GetLastCommError_3DOF()
    {
        if (!isActive)
            return "";

        var ret = "";
        if (isActive)
        {
            try
            {
                ret = JALTALOR3DOF.getLastCommError_JALTALOR3DOF();
            }
            catch (Exception)
            {
                ret = "";
            }
        }

        return ret;
    }
}
