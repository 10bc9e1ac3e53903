// Stand-in for Unity's Component and Behaviour: the shortcuts to the GameObject and its parts, and
// the enabled switch that sends OnEnable/OnDisable.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject m_gameObject;

        internal void Bind(GameObject go)
        {
            m_gameObject = go;
        }

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject == null ? base.name : m_gameObject.name; }
            set
            {
                if (m_gameObject == null)
                {
                    base.name = value;
                }
                else
                {
                    m_gameObject.name = value;
                }
            }
        }

        public bool CompareTag(string tagName)
        {
            return m_gameObject.CompareTag(tagName);
        }

        /// <summary>Called by the frame loop on live components of active objects.</summary>
        internal virtual void EngineFrame(float deltaTime)
        {
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return m_gameObject.GetComponents(type);
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName)
        {
            m_gameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            m_gameObject.SendMessage(methodName, value, options);
        }

        public Renderer renderer
        {
            get { return m_gameObject.renderer; }
        }

        public AudioSource audio
        {
            get { return m_gameObject.audio; }
        }

        public Rigidbody rigidbody
        {
            get { return m_gameObject.rigidbody; }
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;
        internal bool m_awake;
        internal bool m_onEnableSent;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (value == m_enabled)
                {
                    return;
                }
                m_enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && m_awake)
                {
                    if (value)
                    {
                        SendEnable();
                    }
                    else
                    {
                        SendDisable();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the flag without sending OnEnable or OnDisable, so enabled and m_onEnableSent can
        /// disagree afterwards; Unity's own enabled setter sends those callbacks whenever the value
        /// changes on a component of an active object.
        /// </summary>
        internal void SetEnabledSilently(bool value)
        {
            m_enabled = value;
        }

        /// <summary>The object became active: Awake once, then OnEnable when enabled.</summary>
        internal void Activate()
        {
            if (!m_awake)
            {
                m_awake = true;
                OnEngineAwake();
            }
            if (m_enabled && IsAlive(this) && gameObject.activeInHierarchy)
            {
                SendEnable();
            }
        }

        internal void Deactivate()
        {
            if (m_enabled)
            {
                SendDisable();
            }
            OnEngineDeactivate();
        }

        private void SendEnable()
        {
            if (!m_onEnableSent)
            {
                m_onEnableSent = true;
                OnEngineEnable();
            }
        }

        private void SendDisable()
        {
            if (m_onEnableSent)
            {
                m_onEnableSent = false;
                OnEngineDisable();
            }
        }

        internal virtual void OnEngineAwake()
        {
        }

        internal virtual void OnEngineEnable()
        {
        }

        internal virtual void OnEngineDisable()
        {
        }

        internal virtual void OnEngineDeactivate()
        {
        }

        internal virtual void SendDestroy()
        {
        }

        /// <summary>Enabled, and on an active object.</summary>
        internal bool IsRunning
        {
            get { return m_enabled && m_onEnableSent && IsAlive(this) && gameObject.activeInHierarchy; }
        }
    }
}
