// Stand-in for Unity's UI (UnityEngine.UI): a slider that keeps its value within its range.
namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public float minValue = 0f, maxValue = 1f;
        float m_Value;
        public float value { get => m_Value; set => m_Value = Mathf.Clamp(value, minValue, maxValue); }
    }
}
