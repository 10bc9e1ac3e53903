using UnityEngine;

[System.Serializable]
public class GhostPiece : BlockPiece
{
	public float finalZ;
	public int[] finalDepth;
	
	private bool hasMovedPiece;
	public float minAlpha = 0.5f;
	public float pulseSpeed = 6.0f;
	
	public override void	Start	()
	{
		base.Start();
		
		// finalZ and finalDepth capture the resting z and sprite depths so OnDisable can undo the
		// per-frame changes Update makes before the pooled ghost is reused.
		finalZ = transform.localPosition.z;
		finalDepth = new int[m_blockInst.Length];
		
		for( int i = 0; i < m_blockInst.Length; ++i )
		{
			Block b = m_blockInst[i];
			if( b != null )
				finalDepth[i] = b.m_sprite.depth;
		}
	}
	
	// sloppy, but hopefully this resets the ghost for the next time it is activated
	// Neede because ghost pieces are pooled
	private void	OnDisable	()
	{
		// reset the actual ghost piece
		Vector3 p = transform.localPosition;
		// Update pushes z to finalZ - 30 every frame; restoring finalZ here keeps a reused ghost
		// from starting with an offset that would compound.
		transform.localPosition = new Vector3( p.x, p.y, finalZ );
		
		for( int i = 0; i < m_blockInst.Length; ++i )
		{
			Block b = m_blockInst[i];
			if( b != null )
			{
				Color c = b.m_sprite.color;
				b.m_sprite.color = new Color( c.r, c.g, c.b, 1.0f );

				// Update sets depth to finalDepth + 1 each frame, so depth is restored from the
				// cached value rather than decremented.
				b.m_sprite.depth = finalDepth[i];
			}
		}
	}
	
	public void MovedPiece()
	{
		// Once moved, the automatic drop in Update stops for this ghost; nothing clears
		// hasMovedPiece again.
		m_lastMovedTimeStamp = Time.timeSinceLevelLoad;
		hasMovedPiece = true;
	}

	public override void CrumbleWhole(bool physCrumble=true)
	{
		base.CrumbleWhole(physCrumble);
		enabled = false;
	}

	protected override void Update()
	{
		// attempt to move the piece down
		if( !hasMovedPiece && m_state != eBlockState.LOCKED )
		{
			BlockManager bm = BlockManager.Instance;
			
			Vector3 pos = AdjLocalPosition;
			
			float fDropSpeed = bm.m_mode == BlockManager.MoveMode.DRAG ? Singleton<GameConfig>.Instance.m_startingDropSpeedDrag : Singleton<GameConfig>.Instance.m_startingDropSpeedOther;
			float movement = fDropSpeed * Time.deltaTime * bm.AccelerateDropFactor;
			float halfBlock = bm.m_blockSize / 2.0f;
			
			// Outside DRAG mode the ghost only advances while the accumulated counter stays below
			// one block; once a step would reach a full block it stops. In DRAG mode it always
			// keeps moving.
			if( movement + m_counter < bm.m_blockSize ||
				bm.m_mode == BlockManager.MoveMode.DRAG )
			{	
				m_counter += movement; 
			
				while( movement > 0.0f )
				{
					// Movement is applied in steps of at most half a block so a large frame delta
					// cannot skip over a grid row. For example a blockSize of 32 and movement of
					// 40 gives steps of 16, 16 and 8.
					float m = Mathf.Min( halfBlock, movement );
					movement -= m;
					
					pos.y -= m;
				
					int cx, cy;
					bm.ClampToGrid( pos, out cx, out cy );

				// for endless games, the player's ghost piece can fall below the bottom of the current grid.
				// so check and if it does then teleport it to a row where it'll obviously be invalid
					if( cy <= -2 )
					{
						// note I'm lazy here and assuming the grid X won't exist near where we currently are 
						pos.y = bm.GetLocalGridPos( 0,23 ).y;
					}
					// Position is written after every step, so the grid check on the next step
					// starts from the updated spot.
					AdjLocalPosition = pos;
				}
			}			
		}
		
		// A locked piece is never flagged unsafe; otherwise this is true whenever any block
		// lands on an occupied or invalid square.
		IsUnsafePlacement = m_state != eBlockState.LOCKED && !UpdateBlockPositions();
		
		// update block opacity
		for(int i = 0; i < m_blockInst.Length; ++i )
		{
			Block b = m_blockInst[i];
			if( b != null )
			{
				Color c = IsUnsafePlacement ? Color.red : Color.white;
				
				// Alpha pulses between minAlpha and 1: the cosine term maps to 0..1, so with
				// minAlpha 0.5 the alpha swings from 0.5 to 1.0.
				b.m_sprite.color = new Color(c.r,c.g,c.b,Mathf.Lerp(minAlpha,1.0f,(Mathf.Cos(Time.realtimeSinceStartup * pulseSpeed) + 1.0f) / 2.0f));
	
				// move depth in front of other normal blocks
				b.m_sprite.depth = finalDepth[i] + 1;
			}
		}
		

		// move in front of all other pieces
		Vector3 lp = transform.localPosition;
		// Set from finalZ each frame rather than offset from the current z, so the -30 never
		// accumulates.
		transform.localPosition = new Vector3( lp.x, lp.y, finalZ - 30.0f  );
		
		

	}
	
	public bool	UpdateBlockPositions	()
	{
		if( ( m_blockInst == null || m_blockInst.Length == 0 ) )
			CreateBlocks();
		
		
		MoveToGrid();
	
		BlockManager manager = BlockManager.Instance;
	
		int ox;
		int oy;
	
		// Assumes index 0 exists; CreateBlocks above is relied on to fill an empty or null array.
		Block root = m_blockInst[0];
	
		Vector3 rootpos = root.GetRotatedPos();
		manager.ClampToGrid( rootpos, out root.m_gridInfo.m_gridX, out root.m_gridInfo.m_gridY );
		
		Block placedBlock;
		bool isPlacementSafe = manager.CheckGridSquare( this, root.m_gridInfo.m_gridX, root.m_gridInfo.m_gridY, out placedBlock );
		
		Vector2 o = GetRotationOffsetInBlocks;
		m_blocks[0].GetRotatedXY( o, transform.rotation , out ox, out oy );
		
		for( int i = 1; i < m_blocks.Length ; ++i )
		{
			Block block = m_blockInst[i];
			m_blocks[i].GetRotatedXY( o, transform.rotation , out block.m_gridInfo.m_gridX, out block.m_gridInfo.m_gridY );
			// Each block's rotated cell is shifted by the root's rotated offset so all cells are
			// relative to the root's clamped grid cell.
			block.m_gridInfo.m_gridX += ( root.m_gridInfo.m_gridX - ox );
			block.m_gridInfo.m_gridY += ( root.m_gridInfo.m_gridY - oy );
			
			// Every block is still given grid coordinates even after one check fails, because
			// those coordinates are stored on the blocks.
			isPlacementSafe = isPlacementSafe && manager.CheckGridSquare( this, block.m_gridInfo.m_gridX, block.m_gridInfo.m_gridY, out placedBlock );
		}
		
		return isPlacementSafe;
	}

	public override void MoveToGrid()
	{
		Block root = m_blockInst[0];
		Vector3 rootpos = root.GetRotatedPos();
		
		Rect bounds = new Rect();
		int xid, yid;
		
		// Bounds start at the root cell and grow to cover every rotated block, all in grid cells.
		BlockManager.Instance.ClampToGrid( rootpos, out xid, out yid );
		Vector2 o = GetRotationOffsetInBlocks;
				
		int ox;
		int oy;
		m_blocks[0].GetRotatedXY( o, transform.rotation , out ox, out oy );
		
		bounds.yMin =  bounds.yMax = yid;
		
		bounds.xMax = bounds.xMin = xid;
		int bx, by;
		for( int i = 1; i < m_blocks.Length ; ++i )
		{
			m_blocks[i].GetRotatedXY( o, transform.rotation ,out bx, out by );
			bx += ( xid - ox );
			by += ( yid - oy );
			
			bounds.yMin = Mathf.Min( by, bounds.yMin );
			bounds.yMax = Mathf.Max (by, bounds.yMax );
			
			bounds.xMin = Mathf.Min( bx, bounds.xMin );
			bounds.xMax = Mathf.Max( bx, bounds.xMax );
			
			
		}
		
		// If the piece hangs off the left edge, it is shifted right by the number of columns it
		// overhangs; off the right edge, left by as many.
		if( bounds.xMin < 0 )
			AdjLocalPosition +=  Vector3.right * BlockManager.Instance.m_blockSize * -bounds.xMin;
		else if( bounds.xMax >= BlockManager.Instance.m_gridSizeX )
			AdjLocalPosition +=  Vector3.right * BlockManager.Instance.m_blockSize * ( BlockManager.Instance.m_gridSizeX - 1 - bounds.xMax );
	}
	
	

}
