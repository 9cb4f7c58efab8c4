/*
 * ScriptableObject asset holding the list of layer settings, starting empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BelmeZa
{
    public class LayerSettings : ScriptableObject
    {
        public List<LayerInfos> m_Layers = new List<LayerInfos>();
    }
}
