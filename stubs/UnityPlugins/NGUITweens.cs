// Stand-in for NGUI 2.x's tweens: a tween moves its value from `from` to `to` over its duration in
// real time (time scale is ignored), after its delay; at the end it stops, calls onFinished and
// sends callWhenFinished to its eventReceiver. Played backwards it runs from `to` to `from`.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public delegate void OnFinished(UITweener tween);

    public float delay;
    public float duration = 1f;
    public GameObject eventReceiver;
    public string callWhenFinished;
    public OnFinished onFinished;

    private bool m_started;
    private float m_startTime;
    private float m_factor;
    private bool m_forward = true;

    /// <summary>How far the tween is, 0 at `from` to 1 at `to`.</summary>
    public float tweenFactor
    {
        get { return m_factor; }
    }

    public void Play(bool forward)
    {
        m_forward = forward;
        enabled = true;
    }

    /// <summary>Turns the tween round; one that has not left `from` plays forward.</summary>
    internal void Toggle()
    {
        Play(m_factor > 0f ? !m_forward : true);
    }

    protected abstract void OnUpdate(float factor);

    private void Update()
    {
        float now = Time.realtimeSinceStartup;
        if (!m_started)
        {
            m_started = true;
            m_startTime = now + delay;
        }
        if (now < m_startTime)
        {
            return;
        }
        float step = duration > 0f ? Time.unscaledDeltaTime / duration : 1f;
        m_factor = Mathf.Clamp01(m_factor + (m_forward ? step : -step));
        OnUpdate(m_factor);
        if (m_forward ? m_factor < 1f : m_factor > 0f)
        {
            return;
        }
        enabled = false;
        if (onFinished != null)
        {
            onFinished(this);
        }
        if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
        {
            eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>The object's tween of this kind (added if it has none), reset to play forward over the duration.</summary>
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent<T>();
        }
        comp.m_started = false;
        comp.m_factor = 0f;
        comp.m_forward = true;
        comp.duration = duration;
        comp.eventReceiver = null;
        comp.callWhenFinished = null;
        comp.onFinished = null;
        comp.enabled = true;
        return comp;
    }

    /// <summary>A tween of no duration jumps to its end at once.</summary>
    protected void FinishIfInstant()
    {
        if (duration <= 0f)
        {
            m_factor = 1f;
            OnUpdate(1f);
            enabled = false;
        }
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = from * (1f - factor) + to * factor;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = go.transform.localPosition;
        comp.to = pos;
        comp.FinishIfInstant();
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor)
    {
        transform.localScale = from * (1f - factor) + to * factor;
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = go.transform.localScale;
        comp.to = scale;
        comp.FinishIfInstant();
        return comp;
    }
}

/// <summary>Fades the alpha of the widget on its object, or else of the first widget below it.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget == null)
        {
            widget = GetComponentInChildren<UIWidget>();
        }
        if (widget != null)
        {
            Color c = widget.color;
            c.a = from * (1f - factor) + to * factor;
            widget.color = c;
        }
    }
}
