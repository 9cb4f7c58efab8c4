using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// The first instance becomes the singleton and runs Init once. A later instance destroys its
    /// GameObject; OnDestroy of the singleton clears the instance.
    /// </summary>
    public abstract class MonoSingleton<T> : UnityBehaviour where T : MonoSingleton<T>
    {
        private static T m_Instance = null;

        public static T Instance
        {
            get
            {
                return m_Instance;
            }
        }

        protected virtual void Awake()
        {
            if (m_Instance == null)
            {
                m_Instance = (T)this;
                Init();
            }
            else if (m_Instance != this)
            {
                Destroy(gameObject);
            }
        }

        protected virtual void Init()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (m_Instance == this)
            {
                m_Instance = null;
            }
        }
    }
}
