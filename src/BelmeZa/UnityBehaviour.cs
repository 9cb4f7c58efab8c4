/*
 * Caches a MonoBehaviour's component shortcuts, so each one is read from the base property on
 * first use and then served from a field. OnDestroy clears all cached fields.
 */
using UnityEngine;

namespace BelmeZa
{
    public abstract class UnityBehaviour : MonoBehaviour
    {
        private GameObject m_CurrentGameObject = null;
        /// <summary>
        /// The new modifier hides the base member, so the cache is used only when the property is
        /// read through a UnityBehaviour-typed reference.
        /// </summary>
        public new GameObject gameObject
        {
            get
            {
                // Unity's overloaded == reports a destroyed object as null, so a destroyed
                // reference is fetched again instead of being returned.
                if (m_CurrentGameObject == null)
                {
                    m_CurrentGameObject = base.gameObject;
                }

                return m_CurrentGameObject;
            }
        }


        private Transform m_Transform = null;
        public new Transform transform
        {
            get
            {
                if (m_Transform == null)
                {
                    m_Transform = base.transform;
                }

                return m_Transform;
            }
        }

        private Collider m_Collider = null;
        public new Collider collider
        {
            get
            {
                // If the GameObject has no such component, the base returns null and the field
                // stays null, so the lookup repeats on every read.
                if (m_Collider == null)
                {
                    m_Collider = base.collider;
                }

                return m_Collider;
            }
        }

        private Rigidbody m_Rigidbody = null;
        public new Rigidbody rigidbody
        {
            get
            {
                if (m_Rigidbody == null)
                {
                    m_Rigidbody = base.rigidbody;
                }

                return m_Rigidbody;
            }
        }

        private Renderer m_Renderer = null;
        public new Renderer renderer
        {
            get
            {
                if (m_Renderer == null)
                    m_Renderer = base.renderer;
                return m_Renderer;
            }
        }

        private Animation m_Animation = null;
        public new Animation animation
        {
            get
            {
                if (m_Animation == null)
                {
                    m_Animation = base.animation;
                }

                return m_Animation;
            }
        }

        private Camera m_Camera = null;
        public new Camera camera
        {
            get
            {
                if (m_Camera == null)
                {
                    m_Camera = base.camera;
                }

                return m_Camera;

            }
        }

        /// <summary>
        /// Subclasses that override this must call base.OnDestroy so the cached references are
        /// still released.
        /// </summary>
        protected virtual void OnDestroy()
        {
            m_CurrentGameObject = null;
            m_Transform = null;
            m_Collider = null;
            m_Rigidbody = null;
            m_Renderer = null;
            m_Animation = null;
            m_Camera = null;
        }
    }
}
