using UnityEngine;

public class UVScrollSine : MonoBehaviour 
{
	public float m_xScrollRate;
	public float m_yScrollRate;
	
	public float m_xScrollAmount;
	public float m_yScrollAmount;

	private Material m_mat;

	private float m_xScrollAccum;
	private float m_yScrollAccum;

	private string m_texChannel = "_MainTex";

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		// The accumulators advance once a frame, so every material sways alike.
		m_xScrollAccum += m_xScrollRate * Time.deltaTime;
		m_yScrollAccum += m_yScrollRate * Time.deltaTime;
		foreach( Material mat in renderer.materials )
		{
			Vector2 texOffset = mat.GetTextureOffset(m_texChannel);

			// Offsets swing between -amount and +amount, replacing the previous offset rather than
			// adding to it.
			texOffset.x = Mathf.Sin( m_xScrollAccum ) * m_xScrollAmount;
			texOffset.y = Mathf.Sin( m_yScrollAccum ) * m_yScrollAmount;
		
			mat.SetTextureOffset( m_texChannel, texOffset);
		}
	}
}
