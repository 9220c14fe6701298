// Stand-in for UnityEngine.LayerMask: a bit mask of layers; layer names beyond Unity's built-in ones get the next free number on first use.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly List<string> sNames = new List<string>(new string[32]);

        static LayerMask()
        {
            sNames[0] = "Default";
            sNames[1] = "TransparentFX";
            sNames[2] = "Ignore Raycast";
            sNames[4] = "Water";
            sNames[5] = "UI";
        }

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The layer's number; a name the project would define in its settings gets the next free one (from 8).</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            int index = sNames.IndexOf(layerName);
            if (index >= 0)
            {
                return index;
            }
            for (int i = 8; i < 32; i++)
            {
                if (sNames[i] == null)
                {
                    sNames[i] = layerName;
                    return i;
                }
            }
            return -1;
        }
    }
}
