using Prefabs.Creation;
using TellaDor.SimulatorModes;
using UnityEngine;

namespace TellaDor.Graphics
{
    // Looks (materials, texture offsets) kept per mode; the applied mode is the one shown.
    public abstract class ModeDescriptor : MonoBehaviour, IModeTemplate
    {
        public Mode? AppliedMode { get; private set; }
        public void ApplyTemplate(Mode mode) => AppliedMode = mode;
    }

    public class MaterialDescriptor : ModeDescriptor { }
    public class OffsetTextureDescriptor : ModeDescriptor { }
}
