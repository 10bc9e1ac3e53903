// Stand-in for Unity's GameObject: components, active state with Awake/OnEnable/OnDisable, tags,
// layers, Find and messages. Objects built while a prefab is being made (Resources) stay out of
// the scene until they are instantiated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> ms_scene = new List<GameObject>();
        internal static bool ms_buildingAsset;

        private readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;
        internal bool m_keepOnLoad;
        internal bool m_isAsset;
        private Transform m_transform;

        /// <summary>
        /// The tag and layer are plain fields that take any value here, whereas Unity reports an
        /// error for a tag not defined in the project or a layer outside 0 to 31.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        private GameObject(string name, bool inScene)
        {
            this.name = name;
            m_isAsset = ms_buildingAsset;
            m_transform = new Transform();
            m_transform.Bind(this);
            m_components.Add(m_transform);
            if (inScene && !m_isAsset)
            {
                ms_scene.Add(this);
            }
        }

        internal static GameObject CreateDetached(string name)
        {
            GameObject go = new GameObject(name, false);
            go.m_isAsset = false;
            return go;
        }

        internal IEnumerable<Component> Components
        {
            get { return m_components.ToArray(); }
        }

        /// <summary>Live scene objects, all or only the active ones.</summary>
        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive)
        {
            return ms_scene.ToArray().Where(go => IsAlive(go) && (includeInactive || go.activeInHierarchy));
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            return ms_scene.ToArray().Where(go => IsAlive(go));
        }

        internal IEnumerable<Object> AllOfType(Type type)
        {
            if (type.IsInstanceOfType(this))
            {
                yield return this;
            }
            foreach (Component c in m_components.ToArray())
            {
                if (IsAlive(c) && type.IsInstanceOfType(c))
                {
                    yield return c;
                }
            }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_isAsset || !m_activeSelf || m_destroyed)
                {
                    return false;
                }
                Transform parent = m_transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined gives false here,
        /// whereas Unity reports an error.
        /// </summary>
        public bool CompareTag(string tagName)
        {
            return tag == tagName;
        }

        public void SetActive(bool value)
        {
            if (value == m_activeSelf)
            {
                return;
            }
            ChangeActive(() => m_activeSelf = value);
        }

        /// <summary>Runs a change and sends OnEnable/OnDisable where it changed activeInHierarchy.</summary>
        internal void ChangeActive(Action change)
        {
            List<GameObject> hierarchy = m_transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            List<bool> before = hierarchy.Select(go => go.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < hierarchy.Count; i++)
            {
                bool now = hierarchy[i].activeInHierarchy;
                if (now != before[i])
                {
                    if (now)
                    {
                        hierarchy[i].OnBecameActive();
                    }
                    else
                    {
                        hierarchy[i].OnBecameInactive();
                    }
                }
            }
        }

        internal void SetActiveSilently(bool value)
        {
            m_activeSelf = value;
        }

        private void OnBecameActive()
        {
            foreach (Component c in m_components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null && IsAlive(b))
                {
                    b.Activate();
                }
            }
        }

        private void OnBecameInactive()
        {
            foreach (Component c in m_components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null && IsAlive(b))
                {
                    b.Deactivate();
                }
            }
        }

        /// <summary>Runs Awake and OnEnable on a hierarchy that has just joined the scene.</summary>
        internal void OnAddedToScene()
        {
            foreach (Transform t in m_transform.SelfAndDescendants())
            {
                if (!ms_scene.Contains(t.gameObject))
                {
                    ms_scene.Add(t.gameObject);
                }
            }
            foreach (Transform t in m_transform.SelfAndDescendants())
            {
                if (t.gameObject.activeInHierarchy)
                {
                    t.gameObject.OnBecameActive();
                }
            }
        }

        internal Component AttachNew(Type type)
        {
            Component component = CreateComponent(type);
            component.Bind(this);
            m_components.Add(component);
            return component;
        }

        private static Component CreateComponent(Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                throw new ArgumentException("AddComponent asking for invalid type " + type);
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                return (Component)ctor.Invoke(null);
            }
            // The WP8 player build gives some classes only this constructor.
            ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(UIntPtr) }, null);
            return (Component)ctor.Invoke(new object[] { UIntPtr.Zero });
        }

        public Component AddComponent(Type componentType)
        {
            // Only the first type named by each RequireComponent is added here, whereas Unity also
            // adds the second and third types the attribute can name.
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            Component component = AttachNew(componentType);
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null && activeInHierarchy)
            {
                behaviour.Activate();
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal void RemoveComponent(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null)
            {
                behaviour.Deactivate();
                behaviour.SendDestroy();
            }
            component.m_destroyed = true;
            m_components.Remove(component);
        }

        internal void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            foreach (Transform child in m_transform.Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            bool wasActive = activeInHierarchy;
            foreach (Component c in m_components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    if (wasActive)
                    {
                        b.Deactivate();
                    }
                    b.SendDestroy();
                }
                c.m_destroyed = true;
            }
            m_destroyed = true;
            m_transform.AttachTo(null);
            ms_scene.Remove(this);
        }

        public Component GetComponent(Type type)
        {
            return m_components.FirstOrDefault(c => IsAlive(c) && type.IsInstanceOfType(c));
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component[] GetComponents(Type type)
        {
            return m_components.Where(c => IsAlive(c) && type.IsInstanceOfType(c)).ToArray();
        }

        public T[] GetComponents<T>()
        {
            return GetComponents(typeof(T)).Cast<T>().ToArray();
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentsInChildren(type, false).FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return m_transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && IsAlive(mb) && mb.CallMessage(methodName, value))
                    {
                        received = true;
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>An active object by name, or by a path such as "Parent/Child".</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in SceneObjects(false))
            {
                if (go.name != path[path.Length - 1])
                {
                    continue;
                }
                Transform t = go.transform;
                bool matches = true;
                for (int i = path.Length - 2; i >= 0 && matches; i--)
                {
                    t = t.parent;
                    matches = t != null && t.name == path[i];
                }
                if (matches && (!name.StartsWith("/") || t.parent == null))
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null here, whereas Unity throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return SceneObjects(false).FirstOrDefault(go => go.tag == tag);
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public AudioSource audio
        {
            get { return GetComponent<AudioSource>(); }
        }

        public Rigidbody rigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }
    }
}
