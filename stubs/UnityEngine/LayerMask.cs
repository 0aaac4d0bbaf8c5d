// Stand-in for the Unity engine (UnityEngine): LayerMask with the layer-name table, the built-in layers and the project's own,
// read as the engine reads its project settings, on each reset: Data/Layers.txt, a layer number and its name a line.
using System;
using System.IO;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];
        static LayerMask() { ResetLayerNames(); EngineLoop.ResetHook += ResetLayerNames; }
        static void ResetLayerNames()
        {
            Array.Clear(s_Names, 0, 32);
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
            string file = Application.dataPath + "/Layers.txt";
            if (!File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                var p = line.Trim().Split(' ', 2);
                if (p.Length == 2) s_Names[int.Parse(p[0])] = p[1].Trim();
            }
        }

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
