/*
 * Base settings asset whose Write stores the instance in a map keyed by its runtime type,
 * replacing any earlier entry for that type.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ConfigurableSetting : ScriptableObject, ISettings
{
    protected readonly string LogTag = "Settings";

    public virtual void Write(ref Dictionary<Type, ConfigurableSetting> configurationInfo)
    {
        configurationInfo[GetType()] = this;
    }
}
