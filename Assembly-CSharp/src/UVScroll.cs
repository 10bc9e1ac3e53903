/*
 * Scrolls a texture offset each frame at set rates, on the one assigned material or else on every
 * material of the object's renderer, wrapping each axis back toward zero to one.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour
{
	public float m_xScrollRate;
	public float m_yScrollRate;

	public Material m_mat;

	public string m_texChannel = "_MainTex";

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if( m_mat != null )
		{
			DoScroll(m_mat);
		}
		else if( renderer != null && renderer.materials != null )
		{
			Material[] mats = renderer.materials;

			for( int i = 0; i < mats.Length; i++ )
		    {
				if( mats[i] != null )
				{
					DoScroll( mats[i] );
	       		}
    	    }
		}
	}
	
	void DoScroll( Material mat )
	{
		Vector2 texOffset = mat.GetTextureOffset(m_texChannel);

        texOffset.x += m_xScrollRate * Time.deltaTime;
        texOffset.y += m_yScrollRate * Time.deltaTime;
	
		// Wraps by a single step, e.g. 1.05 becomes 0.05, so a frame moving more than one unit
		// still lands out of range.
		if( texOffset.x > 1f )
		{
			texOffset.x -= 1f;
		}
		else if( texOffset.x < 0f )
		{
			texOffset.x += 1f;
		}
		
		if( texOffset.y > 1f )
		{
			texOffset.y -= 1f;
		}
		else if( texOffset.y < 0f )
		{
			texOffset.y += 1f;
		}

		mat.SetTextureOffset( m_texChannel, texOffset);
	}
}
