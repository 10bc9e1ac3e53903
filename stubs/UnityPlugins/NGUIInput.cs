// Stand-in for NGUI 2.x's event side: UICamera reads the screen's touches each frame and sends
// OnPress, OnDrag and OnClick to the object whose box collider the touch lands on (or to
// fallThrough); a checkbox flips on a click; a button tween turns its target's tweens round; a
// button message calls its target's method by name.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>Touches that hit no collider go to this object.</summary>
    public static GameObject fallThrough;

    /// <summary>A touch starts dragging once it has moved this far in pixels, and is then no click.</summary>
    private const float DragThreshold = 40f;

    private static readonly List<UICamera> ms_cameras = new List<UICamera>();
    private static readonly Dictionary<int, TouchState> ms_touches = new Dictionary<int, TouchState>();
    private static int ms_lastFrame = -1;

    private class TouchState
    {
        public GameObject pressed;
        public Vector2 lastPos;
        public Vector2 totalDelta;
        public bool dragging;
    }

    private void Awake()
    {
        ms_cameras.Add(this);
    }

    private void OnDestroy()
    {
        ms_cameras.Remove(this);
    }

    /// <summary>The first UI camera to update in a frame handles that frame's touches for all of them.</summary>
    private void Update()
    {
        if (ms_lastFrame == Time.frameCount)
        {
            return;
        }
        ms_lastFrame = Time.frameCount;
        foreach (Touch touch in Input.touches)
        {
            ProcessTouch(touch);
        }
    }

    /// <summary>
    /// Down: OnPress(true) to the object hit (kept for the whole touch). Moves: once the touch has
    /// gone past the drag threshold, OnDrag(delta). Up: OnPress(false), then OnClick unless it
    /// dragged. A cancelled touch gets no click.
    /// </summary>
    private static void ProcessTouch(Touch touch)
    {
        TouchState state;
        ms_touches.TryGetValue(touch.fingerId, out state);
        if (touch.phase == TouchPhase.Began)
        {
            state = null;
        }
        if (state == null && touch.phase != TouchPhase.Canceled)
        {
            // A touch first seen here began now, even if it also moved or ended within the frame.
            state = new TouchState { pressed = Raycast(touch.position), lastPos = touch.position };
            ms_touches[touch.fingerId] = state;
            Notify(state.pressed, "OnPress", true);
        }
        if (state == null)
        {
            return;
        }
        Vector2 delta = touch.position - state.lastPos;
        state.lastPos = touch.position;
        if (delta.sqrMagnitude > 0f)
        {
            state.totalDelta += delta;
            if (!state.dragging && state.totalDelta.magnitude > DragThreshold)
            {
                state.dragging = true;
                delta = state.totalDelta;
            }
            if (state.dragging)
            {
                Notify(state.pressed, "OnDrag", delta);
            }
        }
        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
            ms_touches.Remove(touch.fingerId);
            Notify(state.pressed, "OnPress", false);
            if (touch.phase == TouchPhase.Ended && !state.dragging)
            {
                Notify(state.pressed, "OnClick", null);
            }
        }
    }

    private static void Notify(GameObject go, string message, object value)
    {
        if (go != null && go.activeInHierarchy)
        {
            go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// The object under a screen point: through each UI camera, highest depth first, the ray is
    /// tested against the box colliders of active objects on the camera's layers, in each box's own
    /// space; the nearest hit wins, and of hits at the same distance the one with the deepest
    /// widget. A hit outside its panel's clip range does not count. Nothing hit gives fallThrough.
    /// </summary>
    private static GameObject Raycast(Vector2 screenPos)
    {
        BoxCollider[] boxes = FindObjectsOfType<BoxCollider>();
        foreach (UICamera ui in ms_cameras.Where(c => c != null && c.enabled && c.gameObject.activeInHierarchy).OrderByDescending(c => c.CameraDepth()))
        {
            Camera cam = ui.GetComponent<Camera>();
            if (cam == null || !cam.enabled || !cam.pixelRect.Contains(screenPos))
            {
                continue;
            }
            Vector3 origin = cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, cam.nearClipPlane));
            Vector3 dir = (cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, cam.nearClipPlane + 1f)) - origin).normalized;
            GameObject best = null;
            float bestDistance = float.MaxValue;
            int bestDepth = int.MinValue;
            foreach (BoxCollider box in boxes)
            {
                float distance;
                if (!box.enabled || (cam.cullingMask & (1 << box.gameObject.layer)) == 0 || !HitBox(box, origin, dir, out distance))
                {
                    continue;
                }
                UIPanel panel = box.gameObject.GetComponentInParent<UIPanel>();
                if (panel != null && !panel.IsVisible(origin + dir * distance))
                {
                    continue;
                }
                int depth = WidgetDepth(box.gameObject);
                if (distance < bestDistance - 0.001f || (distance <= bestDistance + 0.001f && depth > bestDepth))
                {
                    best = box.gameObject;
                    bestDistance = distance;
                    bestDepth = depth;
                }
            }
            if (best != null)
            {
                return best;
            }
        }
        return fallThrough;
    }

    private float CameraDepth()
    {
        Camera cam = GetComponent<Camera>();
        return cam != null ? cam.depth : float.MinValue;
    }

    /// <summary>Where along the ray it meets the box (slab test in the box's own space).</summary>
    private static bool HitBox(BoxCollider box, Vector3 origin, Vector3 dir, out float distance)
    {
        Transform t = box.transform;
        Vector3 o = t.InverseTransformPoint(origin);
        Vector3 d = t.InverseTransformPoint(origin + dir) - o;
        Vector3 min = box.center - box.size * 0.5f;
        Vector3 max = box.center + box.size * 0.5f;
        float near = 0f;
        float far = float.MaxValue;
        distance = 0f;
        for (int axis = 0; axis < 3; axis++)
        {
            float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
            float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
            float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
            float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
            if (Mathf.Abs(da) < 1e-6f)
            {
                if (oa < lo || oa > hi)
                {
                    return false;
                }
                continue;
            }
            float t1 = (lo - oa) / da;
            float t2 = (hi - oa) / da;
            near = Mathf.Max(near, Mathf.Min(t1, t2));
            far = Mathf.Min(far, Mathf.Max(t1, t2));
            if (near > far + 1e-5f)
            {
                return false;
            }
        }
        distance = near;
        return true;
    }

    /// <summary>The deepest widget on the object or below it.</summary>
    private static int WidgetDepth(GameObject go)
    {
        int depth = int.MinValue;
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>())
        {
            depth = Mathf.Max(depth, w.depth);
        }
        return depth;
    }
}

public class UICheckbox : MonoBehaviour
{
    /// <summary>Shown (alpha 1) when checked, hidden (alpha 0) when not.</summary>
    public UISprite checkSprite;

    [SerializeField] private bool mChecked = true;

    public bool isChecked
    {
        get { return mChecked; }
        set
        {
            mChecked = value;
            ShowState();
        }
    }

    private void Start()
    {
        ShowState();
    }

    private void OnClick()
    {
        isChecked = !isChecked;
    }

    private void ShowState()
    {
        if (checkSprite != null)
        {
            Color c = checkSprite.color;
            c.a = mChecked ? 1f : 0f;
            checkSprite.color = c;
        }
    }
}

/// <summary>On a click, turns round each tween on its target (itself when none is set).</summary>
public class UIButtonTween : MonoBehaviour
{
    public GameObject tweenTarget;

    private void OnClick()
    {
        GameObject target = tweenTarget != null ? tweenTarget : gameObject;
        foreach (UITweener tween in target.GetComponents<UITweener>())
        {
            tween.Toggle();
        }
    }
}

/// <summary>
/// A button: on a click it sends functionName to its target (itself when none is set), with the
/// button's object as the argument.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    private void OnClick()
    {
        GameObject receiver = target != null ? target : gameObject;
        receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
