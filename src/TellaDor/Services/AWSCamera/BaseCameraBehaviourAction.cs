/*
 * Wraps an angle back by one full turn when it lies beyond ±360 degrees, then clamps it to
 * min..max.
 */
using UnityEngine;

namespace TellaDor.Services.AWSCamera
{
    // The angle clamp that camera actions share.
    public partial class BaseCameraBehaviourAction
    {
        public static float ClampAngle(float angle, float min, float max)
        {
            if (angle < -360f) angle += 360f;
            if (angle > 360f) angle -= 360f;
            return Mathf.Clamp(angle, min, max);
        }
    }
}
