/*
 * Boost aimed at a grid cell. While it is shown, a coroutine follows the pointer, clamps it to the
 * block grid, stores the cell in the context and moves an overlay with one square per affected
 * offset. When the press is released over the grid collider, an activated boost is applied and
 * then deactivated if a piece's block lies under any offset; deactivation stops the tracking and
 * hides the cursor. The overlay holder is created the first time it is needed. An outside handler
 * can subscribe to activation and unlock changes to drive pulsing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class InGameGridBoost : InGameBoost
{
	public  GameObject 		m_sfxSelect;
	public  Collider 		m_gridCollider;
	/// <summary>
	/// Cell offsets from the targeted cell; components are rounded to integers before use.
	/// </summary>
	public  Vector2[] 		m_affectedSquares;
	
	
	private GameObject 		m_visualHolder;
	public  GameObject 		m_squareOverlay;
	
	private bool 			m_updatingGrid;

	#region bindings
	public void RegisterPulsing(EZData.NotifyPropertyChanged onChange){
		m_context.P_IsActivatedProperty.OnChange += onChange;
		m_context.P_IsUnlockedProperty.OnChange += onChange;
	}

	/// <summary>
	/// Removes a handler added by RegisterPulsing and does nothing when the context or its
	/// properties are missing.
	/// </summary>
	public void UnRegisterPulsing(EZData.NotifyPropertyChanged onChange){
		if (m_context != null)
		{
			if (m_context.P_IsActivatedProperty != null)
			{
				m_context.P_IsActivatedProperty.OnChange -= onChange;
			}
			if (m_context.P_IsUnlockedProperty != null)
			{
				m_context.P_IsUnlockedProperty.OnChange -= onChange;
			}
		}
	}
	#endregion bindings

	
	#region Grid checking
	/// <summary>
	/// True as soon as any offset cell holds a block that belongs to a piece, e.g. target (4,2)
	/// with offset (1,0) checks (5,2).
	/// </summary>
	public override bool CanApply() {
		for (int i = 0; i < m_affectedSquares.Length; i++) {
			int x = m_context.GridX + Mathf.RoundToInt(m_affectedSquares[i].x);
			int y = m_context.GridY + Mathf.RoundToInt(m_affectedSquares[i].y);
			
			Block block = MonoSingleton<BlockManager>.Instance.GetBlockAt(x,y);
			//If there's a block - can be applied
			if (block != null && block.m_owningPiece != null) {
				return true;
			}
		}
		
		return false;
	}
	#endregion
	
	#region UI methods
	public override void UI_ShowBoost()
	{
		base.UI_ShowBoost();
		
		m_gridCollider.enabled 	= true;
		
		//On PC grid updates on hover
		if (Input.mousePresent) {
			UpdateGrid			= true;
		}
		
		Instantiate(m_sfxSelect);
	}
	
	public override void UI_HideBoost()
	{
		base.UI_HideBoost();
		
		m_gridCollider.enabled 	= false;
		
		if (Input.mousePresent) {
			UpdateGrid 			= false;
		}
	}

	/// <summary>
	/// Acts only when the value changes: true starts GridUpdate by name and shows the holder, false
	/// stops it by the same name and hides the holder.
	/// </summary>
	public bool UpdateGrid{
		get {
			return m_updatingGrid;
		}
		set {
			if (value != m_updatingGrid) {
				m_updatingGrid	= value;
				if (value) {
					StartCoroutine("GridUpdate");
					VisualHolder.SetActive(true);
				}
				else {
					StopCoroutine("GridUpdate");
					VisualHolder.SetActive(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Runs once per frame; the pointer's z is set to the z of the grid's top-left corner before
	/// the screen point is converted and clamped to a cell.
	/// </summary>
	public virtual IEnumerator GridUpdate() {
		while(true) {
			Vector3 touchPos	= InputPoller.Instance.mousePosition;
			
			BlockManager bm		= MonoSingleton<BlockManager>.Instance;
			
			touchPos.z			= bm.m_topLeft.position.z;
			Vector3 point		= bm.Screen2BlockCoordinates(touchPos);
			
			int gridX;
			int gridY;
			point				= bm.ClampToGrid(point, out gridX, out gridY);
			m_context.SetGridXY(gridX, gridY);
			
			VisualHolder.transform.position = bm.Block2WorldCoordinates(point);
			yield 				return 0;
		}
	}
	#endregion
	
	#region grid touch
	/// <summary>
	/// A finger lifted from the grid collider places the boost on the cell under the cursor, when
	/// a grid tutorial (if one waits) takes that cell and the boost has something there to act on;
	/// the cursor then goes away.
	/// </summary>
	void OnPress(bool isDown) {
		bool isTutorial;
		// Because of short-circuit order, isTutorial is set by the tutorial check, and CanApply is
		// skipped when that check rejects the cell.
		if (!isDown && IsActivated && InGameGridBoostTutorial.CheckWaitClick(m_context.GridX, m_context.GridY, out isTutorial) && CanApply()) {
			ApplyBoost(isTutorial);
			// Clearing activation after use means a further release does nothing until the boost
			// is activated again.
			DeactivateInGameBoost();
		}
	}
	#endregion
	
	#region overlay creation
	/// <summary>
	/// The holder is assigned before CreateOverlay runs, so CreateOverlay's own reads of
	/// VisualHolder get this same object.
	/// </summary>
	protected GameObject VisualHolder {
		get {
			if (m_visualHolder == null) {
				m_visualHolder = new GameObject("GridVisual");
				m_visualHolder.transform.parent 		= MonoSingleton<BlockManager>.Instance.m_playPanel.cachedTransform;
				m_visualHolder.transform.localScale 	= Vector3.one;
				
				CreateOverlay();
			}
			return m_visualHolder;
		}
	}
	
	private void CreateOverlay() {
		for (int i = 0; i < m_affectedSquares.Length; i++) {
			GameObject go 					= Instantiate(m_squareOverlay) as GameObject;
			go.name 						= "Grid " + Mathf.RoundToInt(m_affectedSquares[i].x) + "," + Mathf.RoundToInt(m_affectedSquares[i].y);
			
			go.transform.parent 			= VisualHolder.transform;
			// Offsets scale by block size, e.g. offset (1,-1) with block size 40 sits at (40,-40),
			// and then moves 20 units along negative z.
			go.transform.localPosition 		= m_affectedSquares[i] * MonoSingleton<BlockManager>.Instance.m_blockSize;
			go.transform.localPosition	   -= Vector3.forward * 20;
			
			go.transform.localScale 		= new Vector3(MonoSingleton<BlockManager>.Instance.m_blockSize,MonoSingleton<BlockManager>.Instance.m_blockSize,1);
		}
	}
	#endregion overlay creation

	public override void DeactivateInGameBoost() {
		base.DeactivateInGameBoost();
		
		// UI_HideBoost is called only when tracking was running.
		if (UpdateGrid) {
			UpdateGrid	= false;
			UI_HideBoost();
		}
	}
}
