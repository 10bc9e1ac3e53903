/*
 * Runs a conveyor of block pieces that spawn at the right edge of the board, above the line, and
 * glide in a straight path toward a stop point near the left edge. Start fixes the spawn and stop
 * points and the end point in block coordinates. The deferred reset then spawns the first piece
 * and derives the travel direction from its position. Each frame, Update moves piece i toward its
 * own queue slot, i minimum spacings back from the end point, and adds a new piece once the newest
 * one has moved far enough from the start. Grabbing a piece compacts the list, so the pieces
 * behind it move up a slot.
 */
using UnityEngine;

public class BlockAssemlyLine : BlockFloatingPieceBase
{
	public float m_floatSpeed = 5f;

	public int m_blockSpacing = 10;

	public int m_blockMinSpacing = 5;

	public int m_blockStartSpacing = 2;

	public int m_maxBlocks = 5;
	
	public Transform m_stopPoint;

	public Transform m_spawnPoint;

	public bool m_bPrepopulate = false;

	private Vector3 m_endPoint;

	private Vector3 m_startPoint;

	private Vector3 m_travelVec;

	private bool m_bIsSpawning = false;
	

	protected override void Start()
	{
		var blockVec = MonoSingleton<BlockManager>.Instance.GetLinePosition();
		blockVec.y += 70f;//We want it to spawn outside of the area so it looks cool

		var vec = m_spawnPoint.position;
		vec.x = MonoSingleton<BlockManager>.Instance.m_bottomRight.position.x;
		vec.y = MonoSingleton<BlockManager>.Instance.Block2WorldCoordinates(blockVec).y;
		m_spawnPoint.position = vec;

		vec = m_stopPoint.position;
		vec.x = MonoSingleton<BlockManager>.Instance.m_topLeft.position.x;
		vec.y = MonoSingleton<BlockManager>.Instance.Block2WorldCoordinates(blockVec).y;
		m_stopPoint.position = vec;

		//Transform local line positions to block coordinates because that is what the block space system uses
		m_endPoint = MonoSingleton<BlockManager>.Instance.World2BlockCoordinates(m_stopPoint.position);
		// Shifts the end point right, back toward the spawn side, by m_blockStartSpacing blocks.
		// For example, 2 blocks of size 16 adds 32, so the head of the queue stops short of the
		// stop point.
		m_endPoint.x += m_blockStartSpacing*MonoSingleton<BlockManager>.Instance.m_blockSize;
		m_endPoint.y = blockVec.y;
		
		// base.Start schedules the reset that reads m_endPoint, so the points are set before it.
		base.Start();
	}

	public override void OnResetAfterWait()
	{
		base.OnResetAfterWait();
		
		SpawnNewPiece();
		
		// The first piece's spawn position becomes the start of the path. Its z is copied from the
		// end point so the travel vector has no depth component.
		m_startPoint = m_blockPieces[0].transform.localPosition;
		m_startPoint.z = m_endPoint.z;
		
		m_travelVec = m_endPoint - m_startPoint;
		var dist = m_travelVec.magnitude;
		m_travelVec.Normalize();
		
		m_bIsSpawning = true;
		
		if( m_bPrepopulate )
		{
			var spacing = m_blockMinSpacing*MonoSingleton<BlockManager>.Instance.m_blockSize;
			// Places as many pieces as whole minimum spacings fit on the path. A path of 95 with
			// spacing 20 places 4 pieces, at 0, 20, 40 and 60 back from the end point.
			var numPlaced = (int)(dist/spacing);
			for( var i=0; i<numPlaced; i++ )
			{
				var distBack = spacing*i;
				var timedEnd = m_endPoint - m_travelVec*distBack;

				// Slot 0 reuses the piece spawned above, so only the later slots need a new one.
				if( i > 0 )
				{
					SpawnNewPiece();
				}
				
				var activePiece = m_blockPieces[i];
				if( activePiece != null )
				{
					activePiece.transform.localPosition = timedEnd;
				}
			}
		}
	}

	protected void SpawnNewPiece()
	{
		var newP = MonoSingleton<BlockManager>.Instance.SpawnPiece(null);
		
		var bp = newP.GetComponent<BlockPiece>();
		
		// Builds the world-space bounding box of the piece's non-null blocks, so that its center,
		// not the piece's pivot, lands on the spawn point.
		var min = new Vector3(float.MaxValue, float.MaxValue, 0);
		var max = new Vector3(float.MinValue, float.MinValue, 0);
		
		for( var i=0; i<bp.m_blocks.Length; i++ )
		{
			var block = bp.GetBlockAt(i);
			if( block != null )
			{
				var curPos = block.transform.position;
				if( curPos.x < min.x )
				{
					min.x = curPos.x;
				}
				if( curPos.y < min.y )
				{
					min.y = curPos.y;
				}
				if( curPos.x > max.x )
				{
					max.x = curPos.x;
				}
				if( curPos.y > max.y )
				{
					max.y = curPos.y;
				}
			}
		}
		
		var centerOffset = bp.transform.position-Vector3.Lerp(min, max, 0.5f);
		// This z offset cancels the spawn point's z in the next line, so the piece keeps its own
		// depth and only x and y move.
		centerOffset.z = (bp.transform.position.z-m_spawnPoint.position.z);
		bp.transform.position = m_spawnPoint.position+centerOffset;
		
		m_blockPieces.Add(bp);
	}

	public override void StopSpawning()
	{
		base.StopSpawning();

		m_bIsSpawning = false;
	}

	protected void Update()
	{
		if( m_bIsSpawning && m_blockPieces.Count > 0 )
		{
			var minSpacingPos = m_blockMinSpacing*MonoSingleton<BlockManager>.Instance.m_blockSize;

			for( var i=0; i<m_blockPieces.Count; i++ )
			{
				// Grabbed pieces leave null slots that still count toward i here, so the pieces
				// behind keep their places until TryGrabPiece compacts the list.
				var distBack = minSpacingPos*i;
				var timedEnd = m_endPoint - m_travelVec*distBack;
				var activePiece = m_blockPieces[i];
				if( activePiece != null )
				{
					var curPos = activePiece.transform.localPosition;
					var travelRatio = Time.deltaTime*m_floatSpeed;
					var travelAmt = m_travelVec*travelRatio;
					var dist = timedEnd - curPos;
					if( Vector3.Dot(travelAmt, dist)<=0.0f ) continue; //don't overshoot my end point
					
					curPos += travelAmt;
					
					activePiece.transform.localPosition = curPos;
				}
			}
			
			var lastPiece = m_blockPieces[m_blockPieces.Count-1];

			var spacing = m_blockSpacing*MonoSingleton<BlockManager>.Instance.m_blockSize;
			// A new piece comes when the newest one was grabbed or has moved more than
			// m_blockSpacing blocks from the start. Squared lengths are compared, so a spacing of
			// 20 means a squared distance over 400.
			if( lastPiece == null || (lastPiece.transform.localPosition-m_startPoint).sqrMagnitude > spacing*spacing )
			{
				SpawnNewPiece();
			}
		}
	}

	public override BlockPiece TryGrabPiece(Vector3 xformedClick, float sqrRad, bool ghostOnly)
	{
		var grabP = base.TryGrabPiece(xformedClick, sqrRad, ghostOnly);
		if( grabP != null )
		{
			// Removing the null left by the grab shifts later pieces to lower indices, so Update
			// pulls each one a slot closer to the end point.
			m_blockPieces.RemoveNulls();
			if( m_blockPieces.Count == 0 )
			{
				SpawnNewPiece();
				var myPos = grabP.AdjLocalPosition;
				// With the line empty, a fresh piece is placed m_blockSpacing blocks behind the
				// grabbed piece along the travel direction, so the queue restarts near where it
				// was.
				myPos -= m_travelVec*m_blockSpacing*
					MonoSingleton<BlockManager>.Instance.m_blockSize;
				m_blockPieces[0].AdjLocalPosition = myPos;
			}
		}

		return( grabP );
	}

	public override string ToReportString()
	{
		// Appends the speed and m_maxBlocks as extra comma-separated fields.
		return base.ToReportString()+","+m_floatSpeed+","+m_maxBlocks;
	}
}
