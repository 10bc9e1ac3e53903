/*
 * Moves, spins and scales an object at constant per-second rates, for a limited time or without
 * end, then disables it or removes it through JALVANEXResetable. Without a rigidbody, Update moves
 * the transform directly. With one, FixedUpdate moves it through MovePosition and MoveRotation,
 * while scaling and the countdown stay in Update. OnReset restores the enabled flag and the
 * duration saved in Start.
 */
using UnityEngine;

[RequireComponent(typeof(JALVANEXResetable))]
public class AnimateXF : MonoBehaviour, JALVANEXNotifyReset 
{
    public Vector3 m_translateSpeeds;
    public Space m_translateSpace = Space.World;
    public Vector3 m_scaleSpeeds = Vector3.zero;
    public Vector3 m_rotationAxis = Vector3.up;
    public Space m_rotationSpace = Space.World;
    private Transform m_myTransform;
    public float m_rotationSpeed;
    public float m_animTime;
    public bool m_bDestroyWhenDone;
    public Rigidbody m_rb;
    
    private bool m_initialEnabledState;
    private float m_initialAnimTime;

    public void OnReset()
    {
        enabled = m_initialEnabledState;
        m_animTime = m_initialAnimTime;
    }

	// Use this for initialization
	void Start() 
    {
        // This replaces any rigidbody set in the Inspector with the one on this object, and that
        // choice picks between the Update and FixedUpdate paths.
        m_rb = rigidbody;
        m_initialEnabledState = enabled;
        m_initialAnimTime = m_animTime;
        m_myTransform = transform;
	}
	
	// Update is called once per frame
	void Update() 
    {
        if (m_rb == null)
        {
            if (m_translateSpeeds != Vector3.zero)
                m_myTransform.Translate(m_translateSpeeds * Time.deltaTime, m_translateSpace);
            if (m_rotationSpeed != 0)
                m_myTransform.Rotate(m_rotationAxis, m_rotationSpeed * Time.deltaTime, m_rotationSpace);
        }
        // Scaling runs on both paths and grows linearly; speeds (1,0,0) widen x by one unit per
        // second.
        if(m_scaleSpeeds != Vector3.zero)
            m_myTransform.localScale += m_scaleSpeeds * Time.deltaTime;
        // A duration of zero or less means the motion never ends.
        if (m_animTime > 0.0f)
        {
            m_animTime -= Time.deltaTime;
            if (m_animTime <= 0.0f)
            {
                if (m_bDestroyWhenDone)
                    JALVANEXResetable.Remove(gameObject);
                else
                    enabled = false;
            }
        }
    }

    void FixedUpdate()
    {
        if (m_rb != null)
        {
            if (m_translateSpeeds != Vector3.zero)
            {
                Vector3 translateAmt;
                // In self space the per-second offset is turned into world axes from the current
                // rotation before it is added to the current position.
                if (m_translateSpace == Space.World)
                    translateAmt = m_translateSpeeds;
                else
                    translateAmt = m_myTransform.TransformDirection(m_translateSpeeds);
                m_rb.MovePosition(m_myTransform.position + translateAmt * Time.deltaTime);
            }
            if (m_rotationSpeed != 0)
            {
                Vector3 rotationAxs;
                if (m_rotationSpace == Space.World)
                    rotationAxs = m_rotationAxis;
                else
                    rotationAxs = m_myTransform.TransformDirection(m_rotationAxis);
                Quaternion deltaRotation = Quaternion.AngleAxis(m_rotationSpeed * Time.deltaTime, rotationAxs);
                // Multiplying on the left applies the extra turn about the world axis.
                m_rb.MoveRotation(deltaRotation * m_myTransform.rotation);
            }
        }
    }
}
