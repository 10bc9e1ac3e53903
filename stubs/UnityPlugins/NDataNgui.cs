// Stand-in for NData's NGUI-side components: a root context holds an EZData context for the
// objects below it; a binding reads its Path off the nearest root context above it each frame and
// shows the value (text on a label, visibility), or on a click calls the context method its path
// names.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public class NguiRootContext : MonoBehaviour
{
    private EZData.Context m_context;

    public EZData.Context Context
    {
        get { return m_context; }
    }

    public void SetContext(EZData.Context context)
    {
        m_context = context;
    }
}

/// <summary>The part the bindings share: a path resolved from the nearest root context in the object's parents.</summary>
public abstract class NguiBinding : MonoBehaviour
{
    public string Path;

    /// <summary>The nearest root context's context, or null when there is none yet.</summary>
    protected EZData.Context FindContext()
    {
        NguiRootContext root = gameObject.GetComponentInParent<NguiRootContext>();
        return root != null ? root.Context : null;
    }

    /// <summary>The value at Path (a property gives its value); false when there is no context or path.</summary>
    protected bool TryGetValue(out object value)
    {
        value = null;
        EZData.Context context = FindContext();
        if (context == null || string.IsNullOrEmpty(Path))
        {
            return false;
        }
        value = context.ResolvePath(Path);
        if (value is EZData.IProperty)
        {
            value = ((EZData.IProperty)value).Value;
        }
        return true;
    }
}

/// <summary>Puts the bound value's text on the UILabel of its object.</summary>
public class NguiTextBinding : NguiBinding
{
    private void Update()
    {
        object value;
        UILabel label = GetComponent<UILabel>();
        if (label != null && TryGetValue(out value))
        {
            label.text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }
    }
}

/// <summary>
/// Shows its object's widgets, colliders and children while the bound value holds: true, a
/// non-empty string, a non-zero number or any other object.
/// </summary>
public class NguiVisibilityBinding : NguiBinding
{
    private void Update()
    {
        object value;
        if (!TryGetValue(out value))
        {
            return;
        }
        bool visible = IsTrue(value);
        foreach (UIWidget widget in GetComponents<UIWidget>())
        {
            widget.enabled = visible;
        }
        foreach (Collider c in GetComponents<Collider>())
        {
            c.enabled = visible;
        }
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetVisible(visible);
        }
    }

    private static bool IsTrue(object value)
    {
        if (value == null)
        {
            return false;
        }
        if (value is bool)
        {
            return (bool)value;
        }
        if (value is string)
        {
            return ((string)value).Length > 0;
        }
        if (value is IConvertible && value.GetType().IsPrimitive)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0.0;
        }
        return true;
    }
}

/// <summary>On a click, calls the method its path names (e.g. "GateInfo.GateCollection.SelectedItem.UnlockGateFriends") on the context before it.</summary>
public class NguiCommandBinding : NguiBinding
{
    private void OnClick()
    {
        EZData.Context context = FindContext();
        if (context == null || string.IsNullOrEmpty(Path))
        {
            return;
        }
        int dot = Path.LastIndexOf('.');
        object target = dot < 0 ? context : context.ResolvePath(Path.Substring(0, dot));
        if (target is EZData.IProperty)
        {
            target = ((EZData.IProperty)target).Value;
        }
        string name = Path.Substring(dot + 1);
        MethodInfo method = target == null ? null : target.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
        if (method == null)
        {
            Debug.LogWarning("NguiCommandBinding: no command " + Path + " on " + name);
            return;
        }
        method.Invoke(target, null);
    }
}

public static class NguiUtils
{
    /// <summary>The first component on the object or its parents that is a T (an interface, say).</summary>
    public static T GetComponentInParentsAs<T>(GameObject go) where T : class
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            Component c = t.gameObject.GetComponent(typeof(T));
            if (c != null)
            {
                return c as T;
            }
        }
        return null;
    }

    public static void SetVisible(this GameObject go, bool visible)
    {
        if (go.activeSelf != visible)
        {
            go.SetActive(visible);
        }
    }
}
