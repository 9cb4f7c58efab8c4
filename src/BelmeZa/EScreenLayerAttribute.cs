/*
 * Lets an enum value name a screen layer through an attribute, and resolves that name to a
 * ScreenManager layer with an extension method.
 */
using UnityEngine;
using ObreVik;

namespace BelmeZa
{
    /// <summary>
    /// 이넘에 붙여서 레이어를 지정할 때 쓴다.
    /// </summary>
    public class EScreenLayerAttribute : System.Attribute
    {
        public string m_Layer;

        public EScreenLayerAttribute(string a_LayerName)
        {
            m_Layer = a_LayerName;
        }
    }

    /// <summary>
    /// 위의 이넘 이용하기 쉽도록
    /// </summary>
    public static class EScreenLayerUtil
    {
        public static ScreenManager.Layer ToScreenLayer(this System.Enum aEnumeration)
        {
            EScreenLayerAttribute screenLayerAttribute = EnumUtil.GetAttribute<EScreenLayerAttribute>(aEnumeration);

            // Returns null when no attribute is found or ScreenManager.IsInstantiate is false, so
            // callers must handle null.
            if (ScreenManager.IsInstantiate == false || screenLayerAttribute == null)
                return null;

            return ScreenManager.Instance.GetLayerByName(screenLayerAttribute.m_Layer);
        }
    }

}
