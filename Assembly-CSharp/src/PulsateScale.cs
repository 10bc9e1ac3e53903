/*
 * Scales the object up and down around the scale it had at Awake, following a cosine of
 * accumulated game time or real time. OnDisable puts the base scale back.
 */
using UnityEngine;

public class PulsateScale : MonoBehaviour
{
    public float m_scaleAmount = 0.1f;
    public float m_pulsateSpeed = 8.0f;
    public bool m_bRealTime = false;

    public enum ePulseDirection
    {
        BOTH,
        GROW,
        SHRINK
    }
    public ePulseDirection m_pulseDirection = ePulseDirection.BOTH;

    private float m_pulseTimer = 0.0f;
    private Vector3 m_baseScale;

	private float m_lastTime = 0.0f;
    
	void Awake()
	{
		m_baseScale = this.transform.localScale;
		m_lastTime = JALVANEXTime.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Takes the current scale as the new base, so a call made mid-pulse captures the pulsed size.
	/// </summary>
	public void ResetBaseScale()
	{
		m_baseScale = this.transform.localScale;
	}
	
	void OnDisable()
	{
		this.transform.localScale = m_baseScale;
	}
	
	// Update is called once per frame
	void Update()
	{
	    if (m_bRealTime)
		{
			m_pulseTimer += JALVANEXTime.realtimeSinceStartup - m_lastTime;
			m_lastTime = JALVANEXTime.realtimeSinceStartup;
		}
	    else
		{
			    m_pulseTimer += Time.deltaTime;
		}
	
	    // With m_scaleAmount at 0.1 this ranges from 0.9 to 1.1; GROW shifts the range to 1.0–1.2
	    // and SHRINK to 0.8–1.0.
	    float scale = Mathf.Cos(m_pulseTimer * m_pulsateSpeed) * m_scaleAmount + 1.0f;
	
	    switch (m_pulseDirection)
	    {
	        case ePulseDirection.GROW:
	            scale += m_scaleAmount;
	            break;
	        case ePulseDirection.SHRINK:
	            scale -= m_scaleAmount;
	            break;
	    }
	    this.transform.localScale = m_baseScale * scale;
	}
}
