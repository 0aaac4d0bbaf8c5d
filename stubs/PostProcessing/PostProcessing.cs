// Stand-in for Unity's post-processing stack (UnityEngine.Rendering.PostProcessing): volumes, profiles and effect settings kept as state, nothing rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public class FloatParameter
    {
        public float value;
        /// <summary>
        /// Unlike Unity's Override, this sets no overrideState flag.
        /// </summary>
        public void Override(float x) => value = x;
    }

    public abstract class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class Vignette : PostProcessEffectSettings { public FloatParameter intensity = new FloatParameter(); }
    public sealed class ChromaticAberration : PostProcessEffectSettings { public FloatParameter intensity = new FloatParameter(); }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        /// <summary>
        /// Accepts a duplicate effect type, where Unity's AddSettings throws if that type is
        /// already present.
        /// </summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings { var s = CreateInstance<T>(); settings.Add(s); return s; }
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings { outSetting = settings.OfType<T>().FirstOrDefault(); return outSetting != null; }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float weight = 1f;
        public PostProcessProfile profile;
    }
}
