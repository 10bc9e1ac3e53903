/*
 * Plays a sprite-sheet animation on many renderers at once by rewriting the UVs of each registered
 * quad mesh. Awake allocates four parallel arrays, and it must run before AddRenderer uses them.
 * AddRenderer registers each renderer only once and stores its mesh, texture tiling and starting
 * frame at the same index. GrowArray enlarges all four arrays together. Update moves each visible
 * renderer forward one frame per period; renderers that are not visible keep their frame.
 * ClearRenderers resets the count and the registry but leaves old entries in the arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiRendererFlipbook : MonoBehaviour
{
	/// <summary>
	/// Frames are read row by row across the grid; the last m_numBlankFrames cells are never shown.
	/// </summary>
	public int 			m_numRows = 4;
	public int 			m_numColumns = 4;
	public int 			m_numBlankFrames = 0;
	public float		m_frameRate = 30.0f;
	public bool			m_bRandomizeStart = true;
	public bool			m_bPlaying = true;

	public int			m_initialRendererCount = 100;
	private Renderer[]	m_renderers;
	private Mesh[]		m_meshes;
	private Vector2[]	m_tiling;
	Dictionary<Renderer,bool> m_registeredRenderers = new Dictionary<Renderer,bool>();

	private int[]		m_frameIdxs;
	private int			m_numRenderers;
	private float		m_timer = 0;

	void Awake()
	{
		m_renderers = new Renderer[m_initialRendererCount];
		m_meshes = new Mesh[m_initialRendererCount];
		m_frameIdxs = new int[m_initialRendererCount];
		m_tiling = new Vector2[m_initialRendererCount];
	}
	
	public void ClearRenderers()
	{
		m_numRenderers = 0;
		m_registeredRenderers.Clear();
	}

	public void AddRenderer( Renderer r )
	{
		if ( m_registeredRenderers.ContainsKey(r))
		{
			return;
		}

		m_registeredRenderers[r] = true;
		
		// When every slot is used, all arrays grow by m_initialRendererCount, for example 100 to
		// 200.
		if ( m_numRenderers >= m_renderers.Length )
		{
			GrowArray();
		}
		
		m_renderers[m_numRenderers] = r;
		m_tiling[m_numRenderers] = r.sharedMaterial.mainTextureScale;

		MeshFilter mf = r.GetComponent<MeshFilter>();
		if ( mf != null )
		{
			// mf.mesh gives this renderer its own mesh copy, so the UV rewrites do not reach other
			// objects that share the mesh asset.
			m_meshes[m_numRenderers] = mf.mesh;
		}

		if ( m_bRandomizeStart )
		{
			// Example: a 4x4 grid with 2 blank frames gives 14 frames; the integer Random.Range
			// excludes its upper bound, so the start frame is 0 to 13.
			int maxFrames = m_numRows * m_numColumns - m_numBlankFrames;
			m_frameIdxs[m_numRenderers] = UnityEngine.Random.Range( 0, maxFrames );
		}
		else
		{
			m_frameIdxs[m_numRenderers] = 0;
		}

		++m_numRenderers;
	}

	public void GrowArray()
	{
		int newSize = m_renderers.Length + m_initialRendererCount;
		int[] newFrameIdxs = new int[newSize];
		Renderer[] newRenderers = new Renderer[newSize];
		Mesh[] newMeshes = new Mesh[newSize];
		Vector2[] newTiling = new Vector2[newSize];

		m_frameIdxs.CopyTo(newFrameIdxs,0);
		m_renderers.CopyTo(newRenderers,0);
		m_meshes.CopyTo(newMeshes,0);
		m_tiling.CopyTo(newTiling,0);

		m_frameIdxs = newFrameIdxs;
		m_renderers = newRenderers;
		m_meshes = newMeshes;
		m_tiling = newTiling;
	}

	// Use this for initialization
	void Start() 
	{
		m_timer = 1.0f / m_frameRate;
	}	

	// Update is called once per frame
	void Update() 
	{
		if ( m_bPlaying )
		{
			m_timer -= Time.deltaTime;
			// Only one frame is stepped per tick, however much time has passed, and any overshoot
			// is dropped when the timer resets.
			if ( m_timer <= 0 )
			{
				int maxFrames = m_numRows * m_numColumns - m_numBlankFrames;
				float width = 1.0f / (float)m_numColumns ;
				float height = 1.0f / (float)m_numRows;

				for ( int i = 0; i < m_numRenderers; ++i )
				{
					if ( m_renderers[i].isVisible )
					{
						// The frame wraps around: with 14 frames, frame 13 goes to 0.
						int curFrame = ( m_frameIdxs[i]+1) % maxFrames;

						// Example: frame 6 with 4 columns, 4 rows and tiling 1 gives column 2, row
						// 1, so x is 0.5 and y is 0.25. Dividing by the tiling cancels the
						// material's texture scale.
						float curX = (float)( curFrame % m_numColumns) / (float)m_numColumns / m_tiling[i].x;
						float curY = (float)( curFrame / m_numColumns ) / (float)m_numRows / m_tiling[i].y;
						// The vertex order is (min,min), (max,max), (max,min), (min,max), so the
						// mesh needs four vertices in that order.
						Vector2[] newUvs = new Vector2[4];
						newUvs[0].x = curX;
						newUvs[0].y = curY;
						newUvs[1].x = curX + width/ m_tiling[i].x;
						newUvs[1].y = curY + height/ m_tiling[i].y;
						newUvs[2].x = newUvs[1].x;
						newUvs[2].y = curY;
						newUvs[3].x = curX;
						newUvs[3].y = newUvs[1].y;
						
						m_meshes[i].uv = newUvs;
						
						m_frameIdxs[i] = curFrame;
					}			
				}

				m_timer = 1.0f / m_frameRate;					
			}
		}
	}
}
