/*
 * Bundles a screen resource, its arguments and a callback taking a UIScreen, so they travel
 * together as one object within the assembly.
 */
using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// 내부 통신용 데이터
    /// </summary>
    internal class LoadingBreakData
    {
        public RData m_Screen;
        public object m_Args;
        public System.Action<UIScreen> m_Callback;

        public LoadingBreakData(RData a_Screen, object a_Args, System.Action<UIScreen> a_Callback)
        {
            m_Screen = a_Screen;
            m_Args = a_Args;
            m_Callback = a_Callback;
        }
    }
}
