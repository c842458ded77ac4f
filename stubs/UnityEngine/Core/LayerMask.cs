// Stand-in for UnityEngine.LayerMask: Unity's built-in layers, and the game's layers numbered on first use.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        /// <summary>
        /// An unknown name is added as a new layer here; Unity returns -1 for names not defined in
        /// the project.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = s_Names.IndexOf(layerName);
            if (i >= 0) return i;
            if (s_Names.Count >= 32) return -1;
            s_Names.Add(layerName);
            return s_Names.Count - 1;
        }
        public static string LayerToName(int layer) { return layer >= 0 && layer < s_Names.Count ? s_Names[layer] : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
