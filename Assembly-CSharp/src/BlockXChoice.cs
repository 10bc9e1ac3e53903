/*
 * Shows m_numChoices pieces side by side above the line for the player to pick from. Start
 * computes the fixed spots before the base triggers the reset that fills them. A grab leads to a
 * fresh set only after every choice has been taken, and then only after a short delay.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BlockXChoice : BlockFloatingPieceBase
{
	public Transform m_centerLoc;
	
	public int m_numChoices = 3;
	
	public int m_blockSpacing = 10;
	
	protected Vector3[] m_spots;

	protected float kNewPieceDelay = 0.8f;

	public override void OnResetAfterWait()
	{
		base.OnResetAfterWait();

		MakeNewPieces();
	}

	private void MakeNewPieces()
	{
		m_blockPieces.Clear();

		for( var i=0; i<m_numChoices; i++ ) 
		{
			var newP = MonoSingleton<BlockManager>.Instance.SpawnPiece(null);
			
			var bp = newP.GetComponent<BlockPiece>();
			
			var min = new Vector3(float.MaxValue, float.MaxValue, 0);
			var max = new Vector3(float.MinValue, float.MinValue, 0);
			
			for( var j=0; j<bp.m_blocks.Length; j++ )
			{
				var block = bp.GetBlockAt(j);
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
			// The z offset cancels the spot's z, so each piece keeps its own depth while its block
			// bounds are centered on the spot.
			centerOffset.z = (bp.transform.position.z-MonoSingleton<BlockManager>.Instance.Block2WorldCoordinates(m_spots[i]).z);
			bp.transform.position = MonoSingleton<BlockManager>.Instance.Block2WorldCoordinates(m_spots[i])+centerOffset;

			m_blockPieces.Add(bp);
		}
	}

	protected override void Start()
	{
		
		m_spots = new Vector3[m_numChoices];
		var center = m_centerLoc.localPosition;
		var pieceSeparation = m_blockSpacing*MonoSingleton<BlockManager>.Instance.m_blockSize;
		// Spots are centered on m_centerLoc: 3 choices 20 apart span 40, giving x offsets of -20,
		// 0 and +20.
		var totalDistanceSpan = pieceSeparation*(m_numChoices-1);
		for( var i=0; i<m_numChoices; i++ )
		{
			m_spots[i] = center;

			m_spots[i].x = center.x-totalDistanceSpan/2f  + i*pieceSeparation;//NOTE - this moves things out of bounds if we have too many pieces
			m_spots[i].y = MonoSingleton<BlockManager>.Instance.GetLinePosition().y + 70f;
		}

		base.Start();
	}

	public override BlockPiece TryGrabPiece(Vector3 xformedClick, float sqrRad, bool ghostOnly)
	{
		var foundP = base.TryGrabPiece(xformedClick, sqrRad, ghostOnly);
		if( foundP != null )
		{
			//Null out all pending delivery pieces
			for( var i=0; i<m_blockPieces.Count; i++ )
			{
				var p = m_blockPieces[i];
				if( p == foundP )
				{
					Debug.LogError("This should not happen.  grabbed piece still in the list?!");
					m_blockPieces[i] = null;
				}
				else if( p != null )
				{
					return( foundP ); //everyone has to be null
				}
			}

			// Reached only once every slot is null, so this leaves the list empty before the
			// delayed refill.
			m_blockPieces.RemoveNulls();

			//Delay the drop in so we don't immediately hit someone - maybe need to make this in the base someplace?
			Invoke("DelayedNewPieces", kNewPieceDelay);
		}
		
		return( foundP );
	}

	virtual protected void DelayedNewPieces()
	{
		m_blockPieces.Clear();
		MakeNewPieces();
	}
	
	override public void StopSpawning()
	{
		base.StopSpawning();
		// Also cancels a pending DelayedNewPieces, so no new set arrives after spawning stops.
		CancelInvoke();
	}

	public override string ToReportString()
	{
		// Appends the choice count as an extra report field.
		return base.ToReportString()+","+m_numChoices;
	}
}
