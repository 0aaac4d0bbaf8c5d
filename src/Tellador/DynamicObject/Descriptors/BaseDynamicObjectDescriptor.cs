using UnityEngine;

namespace Tellador.DynamicObject.Descriptors
{
    /// <summary>
    /// Component on a dynamic object prefab naming the prefab and its Training Manager placeholder.
    /// </summary>
    public abstract class BaseDynamicObjectDescriptor : MonoBehaviour
    {
        public abstract string PrefabName { get; }
        public abstract string TMPlaceholderName { get; }
    }
}
