/*
 * Once at start, sets the render queue of this object's renderer material, or of every renderer
 * under it when m_bAllChildren is set.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour 
{
	public bool m_bAllChildren = false;
	public int m_renderQueue = 2000;

	void Start() 
	{
		if( m_bAllChildren )
		{
			Renderer[] rendererArr = GetComponentsInChildren<Renderer>();
			foreach( Renderer curRenderer in rendererArr )
			{
				curRenderer.material.renderQueue = m_renderQueue;
			}		
		}
		else
		{
			renderer.material.renderQueue = m_renderQueue;	
		}
	}
}
