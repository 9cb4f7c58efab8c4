/*
 * Serializable settings for one layer: a name, two input flags defaulting to true, and the
 * constructor-set ID that the ID property returns.
 */
using UnityEngine;

namespace BelmeZa
{
    [System.Serializable]
    public class LayerInfos
    {
        public int ID { get { return m_LayerID; } }
        public string m_LayerName = "";
        public bool m_InputOnTopOnly = true;
        public bool m_BlockInputs = true;
        public int m_LayerID = 0;

        public LayerInfos(int aLayerID)
        {
            m_LayerID = aLayerID;
        }
    }
}
