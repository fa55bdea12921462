// Stands in for Unity's UnityEngine.LayerMask (a bit mask of the 32 layers; layer names settable by the host or named on first use).
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct LayerMask
    {
        [SerializeField] int m_Mask;

        /// <summary>Layer names; Unity's built-in ones are preset, others may be set by the host or a test.</summary>
        public static readonly string[] LayerNames = new string[32];

        static LayerMask()
        {
            LayerNames[0] = "Default";
            LayerNames[1] = "TransparentFX";
            LayerNames[2] = "Ignore Raycast";
            LayerNames[4] = "Water";
            LayerNames[5] = "UI";
        }

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? LayerNames[layer] ?? "" : "";
        /// <summary>The layer of that name. There are no project settings here, so a user layer name not yet known
        /// takes the next free user layer (8 to 31), as if the project had defined it; -1 when none is free.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (LayerNames)
            {
                int layer = Array.IndexOf(LayerNames, layerName);
                if (layer >= 0) return layer;
                for (int i = 8; i < 32; i++)
                {
                    if (LayerNames[i] != null) continue;
                    LayerNames[i] = layerName;
                    return i;
                }
                return -1;
            }
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
