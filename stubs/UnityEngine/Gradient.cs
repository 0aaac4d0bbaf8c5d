// Stand-in for the Unity engine (UnityEngine): a colour gradient with no colour keys, so white everywhere.
namespace UnityEngine
{
    public class Gradient
    {
        public Color Evaluate(float time) => Color.white;
    }
}
