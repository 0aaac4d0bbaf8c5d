/*
 * Turns a fixed group of lights on or off together. The array is filled by Reset, which wraps each
 * Light found on this object and its children. TurnOn and TurnOff then set enabled on every
 * wrapped light.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightSetController : MonoBehaviour
{
    [SerializeField]
    private LightController[] lightControllers;

    public void TurnOn()
    {
        foreach (LightController lightController in lightControllers)
        {
            lightController.TurnOn();
        }
    }

    public void TurnOff()
    {
        foreach (LightController lightController in lightControllers)
        {
            lightController.TurnOff();
        }
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. It overwrites any
    /// array assigned by hand, and by default GetComponentsInChildren returns only active objects.
    /// </summary>
    void Reset()
    {
        List<LightController> lightControllers = new List<LightController>();
        foreach(Light l in GetComponentsInChildren<Light>())
        {
            lightControllers.Add(new LightController(l));
        }

        this.lightControllers = lightControllers.ToArray();
    }

    [System.Serializable]
    public class LightController
    {
        [SerializeField]
        Light light;

        public LightController(Light light)
        {
            this.light = light;
        }

        public void TurnOn()
        {
            light.enabled = true;
        }

        public void TurnOff()
        {
            light.enabled = false;
        }

    }
}
