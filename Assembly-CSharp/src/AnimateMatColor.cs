/*
 * Fades a colour property on this object's material, or on every child renderer's material, from
 * m_from to m_to after an optional delay. Restart starts a countdown and saves the current
 * colours. Update runs the countdown and sets the blend each frame. At zero it repeats, bounces
 * back, or stops and can put the saved colours back.
 */
using UnityEngine;

public class AnimateMatColor : MonoBehaviour
{
    public Color m_from = Color.white;
    public Color m_to = Color.white;
    public string m_colorChannel = "_Color";
    public float m_animTime;
    private float m_currTime;
    public float m_delayTime;
    public bool m_bApplyToChildren;
    public bool m_bReturnToOriginal;
    private Color[] m_origColors;
    Renderer[] m_renderers;
    private bool m_bReverse = false;
    public eLoopType m_loop;
    public enum eLoopType
    {
        None = 0,
        Repeat,
        PingPong
    }

	// Use this for initialization
	void Start () 
    {
        Restart();
	}

    public void Restart()
    {
        // The timer counts down from delay plus duration, and any value above m_animTime is the
        // delay, when no colour is set; for example, animTime 2 and delay 1 start at 3, so nothing
        // changes for the first second.
        m_currTime = m_animTime + m_delayTime;
        if (!m_bApplyToChildren)
        {
            if (renderer.material.HasProperty(m_colorChannel))
            {
                m_origColors = new Color[1];
                m_origColors[0] = renderer.material.GetColor(m_colorChannel);
            }
        }
        else
        {
            m_renderers = GetComponentsInChildren<Renderer>();
            m_origColors = new Color[m_renderers.Length];
            for(int i = 0; i < m_renderers.Length; i++)
            {
                if (m_renderers[i].material.HasProperty(m_colorChannel))
                {
                    m_origColors[i] = m_renderers[i].material.GetColor(m_colorChannel);
                }
            }
        }
    }

    // Update is called once per frame
    void Update () 
    {
        if (m_currTime > 0.0f)
        {
            // In the reverse half of a ping-pong the timer climbs back toward m_animTime, so the
            // blend runs from m_to back toward m_from.
            if (m_bReverse)
                m_currTime += Time.deltaTime;
            else
                m_currTime -= Time.deltaTime;

            if (m_currTime <= 0.0f)
            {
                if (m_loop == eLoopType.Repeat)
                {
                    // Repeat goes straight back to the full duration and skips the delay.
                    m_currTime = m_animTime;
                    return;
                }
                else if (m_loop == eLoopType.PingPong)
                {
                    // The overshoot below zero is mirrored to a small positive value so the timer
                    // stays above zero and Update keeps running; an exact zero is moved to 0.1 for
                    // the same reason.
                    if (m_currTime == 0.0f)
                        m_currTime = 0.1f;
                    else
                        m_currTime = -m_currTime;
                    m_bReverse = true;
                    return;
                }
                m_currTime = 0.0f; //so that this doesn't recurr
                enabled = false;

                if(m_bReturnToOriginal)
                {
                    if(m_bApplyToChildren)
                    {
                        for(int i = 0; i < m_renderers.Length; i++)
                        {
                            if(m_renderers[i] != null)
                                m_renderers[i].material.SetColor(m_colorChannel, m_origColors[i]);
                        }
                    }
                    else if(renderer != null)
                    {
                        renderer.material.SetColor(m_colorChannel, m_origColors[0]);
                    }
                }
            }
            else if (m_bReverse && m_currTime > m_animTime)
            {
                m_bReverse = false;
            }
            else if (m_currTime <= m_animTime)
            {
                // The ratio m_currTime / m_animTime falls from 1 to 0, so Lerp(m_to, m_from,
                // ratio) moves from m_from to m_to; with animTime 2 and 1.5 seconds left, the
                // ratio is 0.75.
                if (m_bApplyToChildren)
                {
                    foreach (Renderer r in m_renderers)
                    {
                        if (r != null)
                            r.material.SetColor(m_colorChannel, Color.Lerp(m_to, m_from, m_currTime / m_animTime));
                    }
                }
                else if (renderer != null)
                {
                    renderer.material.SetColor(m_colorChannel, Color.Lerp(m_to, m_from, m_currTime / m_animTime));
                }
            }
        }

    }
}
