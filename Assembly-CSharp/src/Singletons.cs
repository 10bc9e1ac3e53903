/*
 * Four singleton holders share one shape: a static ms_instance for each closed generic type, plus
 * Instance, Exists and StaticDestroy. AutoCreatedSingleton builds a persistent GameObject and adds
 * T on first access, and SingletonResource finds an existing T or instantiates a Resources prefab
 * named after T. MonoSingleton only registers a T already placed in a scene and destroys
 * duplicates, while Singleton holds a plain object made with new. AutoCreatedSingleton and
 * MonoSingleton register in Awake, so subclasses that override Awake must call base.Awake.
 */
using System;
using UnityEngine;

/// <summary>
/// T must be the deriving class itself, because Awake stores this as T and the cast yields null for
/// any other T.
/// </summary>
public class AutoCreatedSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public AutoCreatedSingleton() { }

    public AutoCreatedSingleton(System.UIntPtr dummy) : base(dummy) { }

    public static T Instance
    {
        get
        {
            // The null test uses Unity's overloaded equality, so a destroyed instance also counts
            // as missing and is rebuilt.
            if (ms_instance == null)
            {
                CreateInstance();
            }

            return ms_instance;
        }
    }

    protected virtual void Awake()
    {
        // The first T to wake takes the slot; a later one is only logged and stays alive, unlike
        // in MonoSingleton.
        if (ms_instance == null)
        {
            ms_instance = this as T;
        }
        else if (ms_instance != this)
        {
            Debug.LogError("Duplicate autosingleton, " + typeof(T));
        }
    }

    /// <summary>
    /// AddComponent runs T's Awake at once, and that Awake stores ms_instance; the object is named
    /// after the type plus "Singleton".
    /// </summary>
    public static void CreateInstance()
    {
        if (ms_instance == default(T))
        {
            string gameObjectName = typeof(T).ToString() + "Singleton";
            GameObject gameManagerObject = new GameObject(gameObjectName);
            UnityEngine.Object.DontDestroyOnLoad(gameManagerObject);
            if (Application.isEditor)
            {
                // Keeps the object out of saved scenes while running in the editor.
                gameManagerObject.hideFlags = HideFlags.DontSave;
            }

            gameManagerObject.AddComponent<T>();
        }
    }

    public static bool Exists()
    {
        return ms_instance != default(T);
    }

    /// <summary>
    /// After this, the next Instance access creates a new object.
    /// </summary>
    public static void StaticDestroy()
    {
        if (ms_instance != default(T))
        {
            UnityEngine.Object.Destroy(ms_instance.gameObject);
            ms_instance = null;
        }
    }

    public virtual void OnApplicationQuit()
    {
        // In the editor the object is destroyed at once on quit.
        if (Application.isEditor)
        {
            // to force the object to destroy itself.
            UnityEngine.Object.DestroyImmediate(this.gameObject);
        }
    }

    private static T ms_instance = null;
}

// MonoSingleton
// USE ONLY FOR COMPONENTS THAT ARE SUPPOSED TO BE IN EDITOR SCENE

public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected virtual void Awake()
    {
        if (ms_instance == default(T))
        {
            ms_instance = this as T;
        }
        else
        {
            // Only the newcomer's GameObject is destroyed, along with any other components on it.
            Debug.LogError("Multiple singletons: " + typeof(T).ToString() + " "
                + this.name + ".  Destroying \"" + this.gameObject.name + "\", not \""
                + ms_instance.name + '\"');
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Never creates anything: it is null until a scene object wakes, and null again after that
    /// object is destroyed.
    /// </summary>
    public static T Instance
    {
        get { return ms_instance; }
    }

    public static bool Exists()
    {
        return ms_instance != default(T);
    }

    public static void StaticDestroy()
    {
        if (ms_instance != default(T))
        {
            Destroy(ms_instance.gameObject);
            ms_instance = null;
        }
    }

    /// <summary>
    /// Runs for a destroyed duplicate too, which leaves the live instance in place.
    /// </summary>
    private void OnDestroy()
    {
        if (ReferenceEquals(ms_instance, this))
        {
            ms_instance = null;
        }
    }

    private static T ms_instance = null;
}

/// <summary>
/// Instance is null until CreateInstance, and each CreateInstance call replaces any earlier
/// instance.
/// </summary>
public class Singleton<T> where T : class, new()
{
    public Singleton() { }

    public Singleton(System.UIntPtr dummy) { }

    public static void CreateInstance()
    {
        ms_instance = new T();
    }

    public static T Instance
    {
        get { return ms_instance; }
    }

    public static bool Exists()
    {
        return ms_instance != null;
    }

    public static void StaticDestroy()
    {
        ms_instance = null;
    }

    private static T ms_instance = null;
}

/// <summary>
/// The prefab must sit in a Resources folder under T's type name and carry a T component.
/// </summary>
public class SingletonResource<T> : MonoBehaviour where T : MonoBehaviour
{
    private static GameObject m_resourcePrefab = null;

    public static T Instance
    {
        get
        {
            if (ms_instance == null)
            {
                CreateInstance();
            }

            return ms_instance;
        }
    }

    public static void CreateInstance()
    {
        if (ms_instance != null)
        {
            return;
        }

        // FindObjectsOfTypeAll also returns prefab assets and inactive objects, not just scene
        // instances.
        UnityEngine.Object[] instances = Resources.FindObjectsOfTypeAll(typeof(T));

        foreach (UnityEngine.Object obj in instances)
        {
            UnityEngine.Debug.Log(obj.name);
        }

        if (instances.Length > 1)
        {
            // The last object found is used as it is; in the editor two are allowed without
            // logging an error.
            if (!Application.isEditor || instances.Length > 2)
            {
                UnityEngine.Debug.LogError("BIG BAD ERROR: more than one instance of " + typeof(T).ToString() + " exists");
            }
            ms_instance = instances[instances.Length - 1] as T;
            return;
        }
        else if (instances.Length == 1)
        {
            Debug.Log("resource already exists in memory");
            m_resourcePrefab = instances[0] as UnityEngine.GameObject;
        }

        Debug.Log("loading from disk");
        m_resourcePrefab = Resources.Load(typeof(T).ToString()) as GameObject;

        // On failure ms_instance stays null, so each later Instance access tries again and logs
        // again.
        if (m_resourcePrefab == null)
        {
            UnityEngine.Debug.LogError("BIG BAD ERROR: couldn't instantiate " + typeof(T).ToString());
            return;
        }

        GameObject goNewInstance = Instantiate(m_resourcePrefab) as GameObject;

        if (goNewInstance != null)
        {
            DontDestroyOnLoad(goNewInstance);
            // This is null if the prefab has no T component.
            ms_instance = goNewInstance.GetComponent(typeof(T)) as T;
        }
    }

    public static bool Exists()
    {
        return ms_instance != default(T);
    }

    public static void StaticDestroy()
    {
        if (ms_instance != default(T))
        {
            UnityEngine.Object.Destroy(ms_instance.gameObject);
            ms_instance = null;
            // The cached prefab is dropped as well, so the next CreateInstance loads it again.
            m_resourcePrefab = null;
        }
    }

    private void OnApplicationQuit()
    {
        // In the editor the object is destroyed at once on quit.
        if (Application.isEditor)
        {
            DestroyImmediate(this.gameObject);
        }
    }

    private static T ms_instance = null;
}
