// Stand-in for the Unity engine (UnityEngine): a colour gradient between colour keys (white when it has none).
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = new GradientColorKey[0];

        public Color Evaluate(float time)
        {
            var k = colorKeys;
            if (k.Length == 0) return Color.white;
            if (time <= k[0].time) return k[0].color;
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].time) return Color.Lerp(k[i - 1].color, k[i].color, (time - k[i - 1].time) / (k[i].time - k[i - 1].time));
            return k[k.Length - 1].color;
        }
    }
}
