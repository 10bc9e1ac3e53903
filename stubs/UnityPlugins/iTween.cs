// Stand-in for the iTween tweening package: a tween is an iTween component on the target that moves
// it (to a position, from one, or along a path), scales or rotates it over "time" (or at "speed")
// with a named easing curve, then sends its "oncomplete" message. Only the hash keys the scripts
// pass are read.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInQuad,
        easeInOutQuad,
        easeOutSine,
        easeInOutSine,
        easeInExpo,
        easeOutExpo,
        easeOutCirc,
        easeOutBack,
        elastic,
    }

    private enum Kind
    {
        Move,
        Scale,
        Rotate,
    }

    private Kind m_kind;
    private bool m_local;
    // The values passed through, from the start value to the end value.
    private Vector3[] m_points;
    private float m_time;
    private float m_elapsed;
    private EaseType m_ease;
    private bool m_ignoreTimeScale;
    private GameObject m_completeTarget;
    private string m_onComplete;
    private object m_completeParams;
    private bool m_stopped;

    /// <summary>Key/value pairs as a table; keys are matched without regard to case ("isLocal" is "islocal").</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[((string)args[i]).ToLowerInvariant()] = args[i + 1];
        }
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, args, false);
    }

    /// <summary>Puts the target at "position" at once and moves it back to where it was.</summary>
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, args, true);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, args, false);
    }

    /// <summary>Turns to the "rotation" angles, each axis the short way round.</summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Rotate, args, false);
    }

    /// <summary>
    /// Called every frame: closes on "position" by this frame's share of "time", with no curve and
    /// no component.
    /// </summary>
    public static void MoveUpdate(GameObject target, Hashtable args)
    {
        Transform t = target.transform;
        Vector3 goal = (Vector3)args["position"];
        float time = Number(args, "time", 1f);
        float step = time > 0f ? Mathf.Clamp01(Time.deltaTime / time) : 1f;
        if (Flag(args, "islocal"))
        {
            t.localPosition = Vector3.Lerp(t.localPosition, goal, step);
        }
        else
        {
            t.position = Vector3.Lerp(t.position, goal, step);
        }
    }

    /// <summary>Stops the target's tweens where they are, without their completion messages.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Halt();
        }
    }

    private static void Launch(GameObject target, Kind kind, Hashtable args, bool from)
    {
        // A new tween of a kind takes over from the one running on the target.
        foreach (iTween running in target.GetComponents<iTween>())
        {
            if (running.m_kind == kind)
            {
                running.Halt();
            }
        }
        target.AddComponent<iTween>().Setup(kind, args, from);
    }

    private static bool Flag(Hashtable args, string key)
    {
        return args.ContainsKey(key) && (bool)args[key];
    }

    private static float Number(Hashtable args, string key, float fallback)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    private void Setup(Kind kind, Hashtable args, bool from)
    {
        m_kind = kind;
        m_local = Flag(args, "islocal");
        m_time = Number(args, "time", 1f);
        m_ease = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
        m_ignoreTimeScale = Flag(args, "ignoretimescale");
        m_completeTarget = args.ContainsKey("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
        m_onComplete = args["oncomplete"] as string;
        m_completeParams = args["oncompleteparams"];

        Vector3 start = Current();
        switch (kind)
        {
            case Kind.Move:
                if (args.ContainsKey("path"))
                {
                    Vector3[] path = (Vector3[])args["path"];
                    m_points = new Vector3[path.Length + 1];
                    m_points[0] = start;
                    Array.Copy(path, 0, m_points, 1, path.Length);
                }
                else if (from)
                {
                    m_points = new[] { (Vector3)args["position"], start };
                    Apply(m_points[0]);
                }
                else
                {
                    m_points = new[] { start, (Vector3)args["position"] };
                }
                break;
            case Kind.Scale:
                m_points = new[] { start, (Vector3)args["scale"] };
                break;
            case Kind.Rotate:
                Vector3 goal = (Vector3)args["rotation"];
                m_points = new[] { start, start + new Vector3(Turn(start.x, goal.x), Turn(start.y, goal.y), Turn(start.z, goal.z)) };
                break;
        }
        if (args.ContainsKey("speed"))
        {
            m_time = Length() / Number(args, "speed", 1f);
        }
    }

    /// <summary>The signed turn from one angle to another the short way, within (-180, 180].</summary>
    private static float Turn(float from, float to)
    {
        float turn = (to - from) % 360f;
        if (turn > 180f)
        {
            turn -= 360f;
        }
        else if (turn <= -180f)
        {
            turn += 360f;
        }
        return turn;
    }

    private Vector3 Current()
    {
        Transform t = transform;
        switch (m_kind)
        {
            case Kind.Scale:
                return t.localScale;
            case Kind.Rotate:
                return m_local ? t.localRotation.eulerAngles : t.eulerAngles;
            default:
                return m_local ? t.localPosition : t.position;
        }
    }

    private void Apply(Vector3 value)
    {
        Transform t = transform;
        switch (m_kind)
        {
            case Kind.Scale:
                t.localScale = value;
                break;
            case Kind.Rotate:
                if (m_local)
                {
                    t.localRotation = Quaternion.Euler(value);
                }
                else
                {
                    t.eulerAngles = value;
                }
                break;
            default:
                if (m_local)
                {
                    t.localPosition = value;
                }
                else
                {
                    t.position = value;
                }
                break;
        }
    }

    private float Length()
    {
        float length = 0f;
        for (int i = 1; i < m_points.Length; i++)
        {
            length += Vector3.Distance(m_points[i - 1], m_points[i]);
        }
        return length;
    }

    /// <summary>
    /// The value at an eased fraction of the way. Two points are blended without a clamp, so curves
    /// that overshoot (back, elastic) carry past the end; a path is followed by distance.
    /// </summary>
    private Vector3 At(float fraction)
    {
        if (m_points.Length == 2)
        {
            return m_points[0] + (m_points[1] - m_points[0]) * fraction;
        }
        float left = Length() * Mathf.Clamp01(fraction);
        for (int i = 1; i < m_points.Length; i++)
        {
            float segment = Vector3.Distance(m_points[i - 1], m_points[i]);
            if (left <= segment && segment > 0f)
            {
                return m_points[i - 1] + (m_points[i] - m_points[i - 1]) * (left / segment);
            }
            left -= segment;
        }
        return m_points[m_points.Length - 1];
    }

    private static float Ease(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.easeInQuad:
                return t * t;
            case EaseType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EaseType.easeOutSine:
                return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine:
                return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
            case EaseType.easeInExpo:
                return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case EaseType.easeOutExpo:
                return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeOutCirc:
                return Mathf.Sqrt(1f - (1f - t) * (1f - t));
            case EaseType.easeOutBack:
                // Runs about 10% past the end before settling back.
                const float overshoot = 1.70158f;
                float u = t - 1f;
                return 1f + u * u * ((overshoot + 1f) * u + overshoot);
            case EaseType.elastic:
                // Springs past the end and rings down onto it.
                const float period = 0.3f;
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - period / 4f) * 2f * Mathf.PI / period) + 1f;
            default:
                return t;
        }
    }

    private void Update()
    {
        if (m_stopped)
        {
            return;
        }
        m_elapsed += m_ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float done = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
        Apply(done < 1f ? At(Ease(m_ease, done)) : m_points[m_points.Length - 1]);
        if (done >= 1f)
        {
            Halt();
            if (m_onComplete != null && m_completeTarget != null)
            {
                m_completeTarget.SendMessage(m_onComplete, m_completeParams);
            }
        }
    }

    private void Halt()
    {
        m_stopped = true;
        Destroy(this);
    }
}
