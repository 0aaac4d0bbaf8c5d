using TellaDor.SimulatorModes;
using UnityEngine;

namespace Prefabs.Creation
{
    public interface IModeTemplate { void ApplyTemplate(Mode mode); }
}

namespace TellaDor.SimulatorModes
{
    using Prefabs.Creation;

    // Applies the mode's template of each descriptor on an object.
    public static class CreatorTemplates
    {
        public static void Instantiate(GameObject go, Mode mode)
        {
            foreach (var t in go.GetComponents<IModeTemplate>()) t.ApplyTemplate(mode);
        }
    }
}
