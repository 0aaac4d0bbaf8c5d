// Stand-in for TextMesh Pro (TMPro): a UI text that keeps what it is given.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
