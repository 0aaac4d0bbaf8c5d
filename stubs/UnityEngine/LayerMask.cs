// Stand-in for the Unity engine (UnityEngine): LayerMask with a settable layer-name table.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];
        static LayerMask() { ResetLayerNames(); }
        public static void ResetLayerNames()
        {
            Array.Clear(s_Names, 0, 32);
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
        }
        public static void SetLayerName(int layer, string name) { if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer)); s_Names[layer] = name; }

        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
            return -1;
        }
        public override string ToString() => m_Mask.ToString();
    }
}
