// Stand-in for UnityEngine.LayerMask (Unity is not here): a 32-bit layer mask and the layer-name table.
// Unity's built-in layers, plus the project's own layers (its TagManager is not here): an unknown
// name gets the next free index from 8 on first use, so NameToLayer and GetMask agree.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };
        static int s_nextFree = 8;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_layers)
            {
                if (s_layers.TryGetValue(layerName, out int layer)) return layer;
                if (s_nextFree > 31) return -1;
                s_layers[layerName] = s_nextFree;
                return s_nextFree++;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l != -1) mask |= 1 << l; }
            return mask;
        }
    }
}
