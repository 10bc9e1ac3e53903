/*
 * Four in-game boosts, each overriding SetBoostType to tag its context and ApplyBoostEffect to
 * act. Reinforce and Shield set the BoostType of blocks at the context's grid position, and
 * Reinforce covers several offset squares. Scaffolding works out a vertical column of empty
 * squares each frame in GridUpdate and, when applied, fills that column with scaffold blocks
 * joined into one piece. SlowMo runs coroutines that slow time for m_duration, play ticks over the
 * last three seconds, and can be cancelled through a shared static delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Reinforce : InGameGridBoost {
	public float m_bonusWeightMultiplier = 2.0f;

	protected override void ApplyBoostEffect() {
		Instantiate(m_sfxActivate);
		for (int i = 0; i < m_affectedSquares.Length; i++) {
			// Offsets are relative to the context's grid square and rounded; offset (1.0, -1.0) at
			// grid (3,5) targets (4,4).
			var x = m_context.GridX + Mathf.RoundToInt(m_affectedSquares[i].x);
			var y = m_context.GridY + Mathf.RoundToInt(m_affectedSquares[i].y);
			var b = MonoSingleton<BlockManager>.Instance.GetBlockAt(x, y);
			if (b != null) {
				ReinforceBlock(b);
			}
		}
		// Weights are recalculated once, after every affected block has been changed.
		MonoSingleton<BlockManager>.Instance.RecalcWeights(false);
	}

	protected override void SetBoostType() {
		m_context.BoostType_InCode = BoostContext.eBoostType.REINFORCE;
	}

	private void ReinforceBlock(Block b) {
		// Blocks with BLOCK_SUPPORT keep that type and are never overwritten.
		if (b.BoostType == BoostContext.eBoostType.BLOCK_SUPPORT)
			return;
		
		var boostTypeCode = GetBoostType();
		// The achievement counts only cracked blocks that did not already have this boost type, so
		// reapplying to the same block adds nothing.
		if (b.BoostType != boostTypeCode && b.m_gridInfo.IsCracked) {
			UC_GameInfo.achievement_PositiveReinforcement.Add(1);
		}
		b.BoostType = boostTypeCode;
	}
}
public class Scaffolding : InGameGridBoost {
	public string[] m_blockSpriteNames;
	public ScaffoldBlock m_scaffoldBlockPrefab;

	/// <summary>
	/// A value of -1 means no usable column; GridUpdate writes these and both CanApply and
	/// ApplyBoostEffect read them.
	/// </summary>
	private int m_curX, m_curMinY, m_curMaxY;

	public override bool CanApply() {
		return m_curMaxY != -1 && m_curMinY != -1 && m_curX != -1;
	}
	
	protected override void ApplyBoostEffect() {
		if (m_curMaxY == -1 || m_curMinY == -1 || m_curX == -1)
			return;
		
		Instantiate(m_sfxActivate);
		List<Block> blocks = new List<Block>();
		for (int y = m_curMinY; y <= m_curMaxY; y++) {
			// One scaffold block per row from m_curMinY to m_curMaxY inclusive.
			ScaffoldBlock scaffoldBlock = (Instantiate(m_scaffoldBlockPrefab) as ScaffoldBlock);
			blocks.Add(scaffoldBlock);
			scaffoldBlock.ActivateBlock();
			scaffoldBlock.transform.parent = MonoSingleton<BlockManager>.Instance.m_playPanel.cachedTransform;
			scaffoldBlock.transform.localPosition = MonoSingleton<BlockManager>.Instance.GetLocalGridPos(m_curX, y);
			scaffoldBlock.m_gridInfo.m_gridX = m_curX;
			scaffoldBlock.m_gridInfo.m_gridY = y;
			scaffoldBlock.m_sprite.spriteName = m_blockSpriteNames[UnityEngine.Random.Range(0, m_blockSpriteNames.Length)];
            // The existing block is stored before ClearSquare empties the square.
            scaffoldBlock.m_prevBlock = MonoSingleton<BlockManager>.Instance.GetBlockAt(m_curX, y);
            MonoSingleton<BlockManager>.Instance.ClearSquare(m_curX, y);
			MonoSingleton<BlockManager>.Instance.SetSquare(scaffoldBlock);
		}
		
		BlockPiece blockPiece;
		// All scaffold blocks in the column are grouped into a single piece.
		MonoSingleton<BlockManager>.Instance.CreateCodeSpawnedPiece("Scaffolding", blocks, out blockPiece);
		
		MonoSingleton<BlockManager>.Instance.RecalcWeights(false);
		MonoSingleton<BlockManager>.Instance.ReCheckScore();
	}

	protected override void SetBoostType() {
		m_context.BoostType_InCode = BoostContext.eBoostType.SCAFFOLDING;
	}

	public override IEnumerator GridUpdate() {
		// Resetting m_curX to -1 makes the first frame always count as a change, so the column and
		// visuals are computed at once.
		int curY = -1;
		m_curX = -1;
		while(true) {
			var touchPos = AutoCreatedSingleton<InputPoller>.Instance.mousePosition;
			BlockManager bm = MonoSingleton<BlockManager>.Instance;
			touchPos.z = bm.m_topLeft.position.z;
			var gridPos = bm.Screen2BlockCoordinates(touchPos);
			int gridX;
			int gridY;
			gridPos = bm.ClampToGrid(gridPos, out gridX, out gridY);
			// The visual is pinned to row 8, so only its X follows the pointer; the child names
			// below are row offsets from row 8.
			gridPos.y = bm.GetLocalGridPos(0,8).y;
			m_context.SetGridXY(gridX, gridY);
			if (gridX != m_curX || gridY != curY) {
				VisualHolder.transform.position = bm.Block2WorldCoordinates(gridPos);
				m_curX = gridX;
				curY = gridY;
				m_curMinY = m_curMaxY = -1;
				HashSet<string> gridNames = new HashSet<string>();
				var squares = GetGridSquares(m_curX, curY);
				for (int i = 0; i < squares.Count; i++) {
					int squareY = Mathf.RoundToInt(squares[i].y);
					if (m_curMinY == -1 || m_curMinY > squareY)
						m_curMinY = squareY;
					if (m_curMaxY == -1 || m_curMaxY < squareY)
						m_curMaxY = squareY;
					
					// A square at row 10 enables the child named "Grid 0,2".
					gridNames.Add("Grid 0,"+ (squareY - 8));
				}
				var count = VisualHolder.transform.childCount;
				for (int i = 0; i < count; i++) {
					var ch = VisualHolder.transform.GetChild(i);
					ch.gameObject.SetActive(gridNames.Contains(ch.name));
				}
			}
			yield return 0;
		}
	}
	
	/// <summary>
	/// Returns squares only when (x,y) is empty. It searches increasing y for the first non-water
	/// block, collects squares from y up to that block, then collects decreasing y until the next
	/// non-water block. If either bounding block belongs to an unlocked piece, or no block is found
	/// above, the result is empty. Example: with blocks at y=8 and y=2 in locked pieces, (2,5)
	/// yields rows 5,6,7,4,3.
	/// </summary>
	public static List<Vector2> GetGridSquares(int x, int y) {
		var retOffsets = new List<Vector2>();
		var b = MonoSingleton<BlockManager>.Instance.GetBlockAt(x, y);
		if (b == null) {
			int pieceTop = -1;
			for (int offy = 1; y + offy < MonoSingleton<BlockManager>.Instance.GridSizeY; offy++) {
				b = MonoSingleton<BlockManager>.Instance.GetBlockAt(x, y + offy);
				if (b != null && b.m_type.m_type != BlockType.eBlockType.WATER) {
					if (b.m_owningPiece != null && !b.m_owningPiece.IsLocked)
						return retOffsets;
						
					pieceTop = y + offy;
					break;
				}
			}
			if (pieceTop >= 0) {
				for (int offy = 0; y + offy < pieceTop; offy++) {
					retOffsets.Add(new Vector3(x, y + offy));
				}
				for (int offy = 1; y - offy >= 0; offy++) {
					b = MonoSingleton<BlockManager>.Instance.GetBlockAt(x, y - offy);
					if (b != null && b.m_type.m_type != BlockType.eBlockType.WATER) {
						if (b.m_owningPiece != null && !b.m_owningPiece.IsLocked)
							retOffsets = new List<Vector2>();
						break;
					} else {
						retOffsets.Add(new Vector3(x, y - offy));	
					}
				}
			}
		}
		return retOffsets;
	}
}
public class Shield : InGameGridBoost {
	protected override void ApplyBoostEffect() {
		Instantiate(m_sfxActivate);
		var b = MonoSingleton<BlockManager>.Instance.GetBlockAt(m_context.GridX, m_context.GridY);
		if (b != null) {
			b.BoostType = GetBoostType();
		}
	}

	protected override void SetBoostType() {
		m_context.BoostType_InCode = BoostContext.eBoostType.SHIELD;
	}
}
public class SlowMo : InGameBoost {
	public float m_slowFactor = 0.3f;
	public float m_duration = 10.0f;
	private bool m_canCancelSlowMo;
	/// <summary>
	/// Each SlowMo instance subscribes in Start and unsubscribes in OnDestroy, so invoking this
	/// deactivates every live instance.
	/// </summary>
	public static Action s_cancelSlowMo;

	public GameObject m_sfxEnd;
	public GameObject m_sfxTick;

	void Start() {
		s_cancelSlowMo += DeactivateInGameBoost;
	}

	void OnDestroy() {
		s_cancelSlowMo -= DeactivateInGameBoost;
	}

	public override bool CanApply() {
		return m_context.P_IsActivated == false; // Don't reactivate.
	}

	public bool CanDeactivateSlowMo() {
		return m_context.P_IsActivated && m_canCancelSlowMo;
	}

	public override void DeactivateInGameBoost() {
		if (m_context.P_IsActivated) {
			if (MonoSingleton<BlockManager>.Instance.m_state == BlockManager.eState.LOST)
				Charges++;
			// This also stops EnterSlowMo and WaitAllowCancelSlowMo, so no ticks, end sound or
			// late cancel permission follow.
			StopAllCoroutines();
			JALVANEXTime.ResumeFromSlowMo();
			m_canCancelSlowMo = false;
		}
		base.DeactivateInGameBoost();
	}

	public void DeactivateInGameBoostPlayEndSound() {
		if (m_context.P_IsActivated)
			Instantiate(m_sfxEnd);
		DeactivateInGameBoost();
	}

	protected override void ApplyBoostEffect() {
		StartCoroutine(EnterSlowMo());
	}

	IEnumerator EnterSlowMo() {
		Instantiate(m_sfxActivate);
		m_context.P_IsActivated = true;
		StartCoroutine(WaitAllowCancelSlowMo());
		// The last three seconds are spent on ticks, so with m_duration of 3 or less the boost is
		// marked active and inactive again immediately, without slowing time.
		if (m_duration > 3) { // Avoid waiting negative times
			StartCoroutine(JALVANEXTime.SlowMo(m_slowFactor, 2, m_duration, false));
			yield return StartCoroutine(Delay(m_duration - 3));
			Instantiate(m_sfxTick);
			yield return StartCoroutine(Delay(1));
			Instantiate(m_sfxTick);
			yield return StartCoroutine(Delay(1));
			Instantiate(m_sfxTick);
			yield return StartCoroutine(Delay(1));
			Instantiate(m_sfxEnd);
		}
		m_canCancelSlowMo = false;
		m_context.P_IsActivated = false;
	}

	IEnumerator WaitAllowCancelSlowMo() {
		// Cancelling becomes possible only one second after activation.
		yield return StartCoroutine(JALVANEXMiscTools.Delay(1));
		m_canCancelSlowMo = true;
	}

	/// <summary>
	/// Adds RealDeltaTimeCapped each frame instead of scaled time, and nothing while paused. A
	/// value of zero or below ends after no frames.
	/// </summary>
	IEnumerator Delay(float seconds) { // SlowMo Time
		var durationAccumulator = 0.0f;
		while (durationAccumulator < seconds) {
			yield return 0;        
			if (JALVANEXTime.IsPaused() == false) {
				durationAccumulator += JALVANEXTime.RealDeltaTimeCapped(10f);
			}
		}
	}
	
	protected override void SetBoostType() {
		m_context.BoostType_InCode = BoostContext.eBoostType.SLOW_MO;
	}
}
