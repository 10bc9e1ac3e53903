using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class FadeOutMaterial : MonoBehaviour
{
	public Renderer m_overrideRenderer;
	public float m_time;
	public bool m_bAlsoSetInactive = false;
	public bool m_bResetOnEnable = false;

	private float m_timer = 0.0f;
	private Color m_baseColor;
	private Renderer m_renderer;

	private bool m_bRan;

	// Use this for initialization
	public void Awake() 
	{
		m_renderer = m_overrideRenderer != null ? m_overrideRenderer :GetComponentInChildren<Renderer>() ;
		m_baseColor = m_renderer.sharedMaterial.color;
	}

	private void Start()
	{
		Reset();
	}

	public void Reset()
	{
		m_timer = m_time;
		m_renderer.enabled = true;
	}

	private void OnEnable()
	{
		Reset();
	}

	void OnDestroy()
	{
		if ( m_bRan )
		{
			DestroyImmediate( m_renderer.material );
		}
	}
	
	// Update is called once per frame
	void Update() 
	{
		if ( m_timer > 0.0f )
		{
			Renderer r = m_renderer;
			if ( r != null )
			{
				m_timer -= Time.deltaTime;
				if ( m_timer > 0 )
				{
					float fVal = m_timer / m_time;
					Color baseColor = m_baseColor;
					baseColor.a *= fVal;

					r.material.color = baseColor;
					m_bRan = true;
				}
				else
				{
					if ( m_bAlsoSetInactive )
					{
						gameObject.SetActive( false );
					}
					else
					{
						enabled = false;
					}
					
					r.enabled = false;
				}
			}
		}
	}
}
