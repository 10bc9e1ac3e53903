using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Curve animation from the start pose toward fixed targets. Curve values are clamped to 0..1, so
/// each curve only blends between the initial and target values.
/// </summary>
[RequireComponent(typeof(JALVANEXResetable))]
public class AnimateCurveXF : MonoBehaviour, JALVANEXNotifyReset 
{
    [HideInInspector] public bool m_usePosition = true;
    public Vector3 m_targetPosition;
    [HideInInspector] public bool m_useScale = true;
    public Vector3 m_targetLocalScale = Vector3.one;
    [HideInInspector] public AnimationCurve m_positionCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    [HideInInspector] public AnimationCurve m_scaleCurve = new AnimationCurve(new Keyframe(0f, 0f));
    [HideInInspector] public AnimationCurve m_colorCurve = new AnimationCurve(new Keyframe(0f, 0f));
    public float m_animTime = 1f;
    public int m_numLoopTimes = 0;
    public bool m_destroyOnComplete = false;
    [HideInInspector] public bool m_useColor = true;
    public Color m_targetColor;
    private Vector3 m_initialPosition;
    private bool m_initialEnabledState;
    private Vector3 m_initialLocalScale = Vector3.one;
    private Color m_initialColor;
    private float m_time      = 0f;
    private Transform m_myTransform;
    private Rigidbody m_rb;
    
    private Material m_material;
    public bool m_useRealDeltaTime;

    /// <summary>
    /// Restores the enabled state captured in Start and rewinds time, so the object can play again
    /// from its first pose.
    /// </summary>
    public void OnReset()
    {
        enabled = m_initialEnabledState;
        m_time = 0f;
    }

    protected virtual Material materialLocation { get { return (renderer == null) ? null : renderer.material; } }

    void Start()
    {
        m_rb = rigidbody;
        m_myTransform = transform;
        // Cached once in Start; with a renderer this goes through renderer.material, which gives
        // this object its own material.
        m_material = materialLocation;
        if (m_material != null && !m_material.HasProperty("_Color"))
            m_material = null; // workaround - unity vertex lit shader doesn't have _Color property
        m_initialEnabledState = enabled;
        m_time = 0f;
        m_initialPosition = m_myTransform.position;
        m_initialLocalScale = m_myTransform.localScale;
        // Taken only after m_material is settled, so an object with no usable _Color records white
        // and colour is then switched off.
        m_initialColor = color;
        if (m_material == null)
            m_useColor = false;
    }

    protected Color color
    {
        get
        {
            return (m_material != null) ? m_material.color : Color.white;
        }
        set
        {
            // m_material can be null only when m_useColor is false, since Start clears the flag in
            // that case.
            if (m_useColor)
                m_material.color = value;
        }
    }

    protected Vector3 position
    {
        set
        {
            if (m_usePosition)
            {
                // Bodies with a Rigidbody move through MovePosition so physics sees the motion;
                // this is why those objects animate in FixedUpdate.
                if (m_rb != null)
                    m_rb.MovePosition(value);
                else
                    m_myTransform.position = value;
            }
        }
    }

    protected Vector3 localScale
    {
        set
        {
            if (m_useScale)
                m_myTransform.localScale = value;
        }
    }

    void Update()
    {
        // apply time
        if (m_useRealDeltaTime)
            m_time += JALVANEXTime.RealDeltaTime;
        else
            m_time += Time.deltaTime;

        // Finishes once time passes loops * animTime, e.g. 3 loops of 1s end after 3s. Zero or
        // negative loops run forever.
        if (m_numLoopTimes > 0 && m_time > m_animTime * m_numLoopTimes)
        {
            // final step - apply all 3 specified curves and then deactivate (if not destroying) or destroy
            float endTime = ((m_numLoopTimes % 2 > 0) ? 1 : 2) - 1e-07f; // take off a little to land just before the end to avoid any issues at 1
            position = Vector3.Lerp(m_initialPosition, m_targetPosition, Mathf.Clamp01(m_positionCurve.Evaluate(endTime)));
            localScale = Vector3.Lerp(m_initialLocalScale, m_targetLocalScale, Mathf.Clamp01(m_scaleCurve.Evaluate(endTime)));
            color = Color.Lerp(m_initialColor, m_targetColor, Mathf.Clamp01(m_colorCurve.Evaluate(endTime)));
            if (m_destroyOnComplete)
                JALVANEXResetable.Remove(gameObject);
            else
                enabled = false;
            return;
        }
        // Objects with a Rigidbody animate in FixedUpdate instead, so only the completion check
        // above runs here for them.
        if (m_rb == null)
        {
            // determine how far along the animation we are
            if (m_numLoopTimes <= 0)
            {
                // subtract off full animation times until we are in range to keep the curve values in y range from 0 to 1
                while (m_time > 2 * m_animTime)
                    m_time -= 2 * m_animTime;
            }
            //value stored in anim time variable is total time the animation should take.
            float curveTime = m_time / m_animTime;
            localScale = Vector3.Lerp(m_initialLocalScale, m_targetLocalScale, Mathf.Clamp01(m_scaleCurve.Evaluate(curveTime)));
            color = Color.Lerp(m_initialColor, m_targetColor, Mathf.Clamp01(m_colorCurve.Evaluate(curveTime)));
            position = Vector3.Lerp(m_initialPosition, m_targetPosition, Mathf.Clamp01(m_positionCurve.Evaluate(curveTime)));
        }
        
    }

    void FixedUpdate()
    {
        if (m_rb != null)
        {
            // The completion step still comes from Update; this only stops sampling once the loops
            // are done.
            if (m_numLoopTimes <= 0 || m_time < m_animTime * m_numLoopTimes)
            {
                // determine how far along the animation we are
                if (m_numLoopTimes <= 0)
                {
                    // subtract off full animation times until we are in range to keep the curve values in y range from 0 to 1
                    while (m_time > 2 * m_animTime)
                        m_time -= 2 * m_animTime;
                }
                //value stored in anim time variable is total time the animation should take.
                float curveTime = m_time / m_animTime;
                localScale = Vector3.Lerp(m_initialLocalScale, m_targetLocalScale, Mathf.Clamp01(m_scaleCurve.Evaluate(curveTime)));
                color = Color.Lerp(m_initialColor, m_targetColor, Mathf.Clamp01(m_colorCurve.Evaluate(curveTime)));
                position = Vector3.Lerp(m_initialPosition, m_targetPosition, Mathf.Clamp01(m_positionCurve.Evaluate(curveTime)));
            }
        }
    }
}
