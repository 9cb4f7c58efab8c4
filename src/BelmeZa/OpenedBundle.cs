/*
 * Wraps a WWW download holding an asset bundle, with a request count that starts at 1. CloseBundle
 * unloads the bundle when it loaded without error, then disposes the download.
 */
using UnityEngine;

namespace BelmeZa
{
    class OpenedBundle
    {
        public WWW m_Bundle = null;
        public int m_Request = 0;
        public OpenedBundle(WWW aBundle)
        {
            m_Bundle = aBundle;
            m_Request = 1;
        }
        public void CloseBundle()
        {
            if (m_Bundle != null) {
                if (m_Bundle.isDone && string.IsNullOrEmpty(m_Bundle.error)) {
                    if (m_Bundle.assetBundle != null) {
                        // Unload(false) frees the bundle but keeps assets already loaded from it.
                        m_Bundle.assetBundle.Unload(false);
                    }
                }
                m_Bundle.Dispose();
            }
        }
    }
}
