// Stand-in for UnityEngine.LayerMask (Unity engine): layer bit masks over this project's layer table (Unity's built-in layers,
// Asset10..Asset19 for per-asset layers, the slicing-plane layers, and "Nothing", a layer no object is put on).
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];
        static LayerMask()
        {
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
            for (int i = 10; i <= 19; i++) s_Names[i] = "Asset" + i;
            s_Names[20] = "SlicingPlaneXY"; s_Names[21] = "SlicingPlaneXZ"; s_Names[22] = "SlicingPlaneYZ"; s_Names[23] = "CustomSlicingPlane";
            s_Names[31] = "Nothing";
        }

        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l != -1) mask |= 1 << l; }
            return mask;
        }
    }
}
