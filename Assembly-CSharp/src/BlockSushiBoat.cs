/*
 * Runs a loop of m_numBlocksRotating pieces, spaced m_blockSpacing blocks apart, that scroll left
 * above the line. When the front slot has moved one spacing past its start, it is moved to the
 * back; a slot emptied by a grab is refilled with a new piece at that moment. m_item0X tracks
 * where the front slot should be, whether or not it still holds a piece.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BlockSushiBoat : BlockFloatingPieceBase
{
	public Transform m_startLoc;

	public float m_floatSpeed = 5f;

	public int m_blockSpacing = 10;

	public int m_numBlocksRotating = 5;

	private bool m_bIsSpawning = true;

	protected float m_leftmostX=0;
	protected float m_item0X=0;

	public override void OnResetAfterWait()
	{
		base.OnResetAfterWait();
		
		var spacing = m_blockSpacing*MonoSingleton<BlockManager>.Instance.m_blockSize;
		for( var i=0; i<m_numBlocksRotating; i++ ) 
		{
			var newP = GetNewPiece();
			
			var pos = newP.AdjLocalPosition;
			pos.x += spacing * i;
			newP.AdjLocalPosition = pos;
			
			if( i == 0 )
			{
				// The wrap threshold sits one spacing to the left of the first piece's starting x.
				m_leftmostX = newP.AdjLocalPosition.x - spacing;
				m_item0X = newP.AdjLocalPosition.x;
			}
			
			m_blockPieces.Add(newP);
		}
		
		m_bIsSpawning = true;
	}

	protected BlockPiece GetNewPiece()
	{
		var newP = MonoSingleton<BlockManager>.Instance.SpawnPiece(null);
		
		Vector3 newLocalPos = MonoSingleton<BlockManager>.Instance.World2BlockCoordinates(m_startLoc.position);
		// Pieces appear at the start transform's x but 70 block units above the line.
		newLocalPos.y = MonoSingleton<BlockManager>.Instance.GetLinePosition().y + 70f;
		
		newLocalPos = MonoSingleton<BlockManager>.Instance.Block2WorldCoordinates(newLocalPos);

		var bp = newP.GetComponent<BlockPiece>();
		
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
		centerOffset.z = (bp.transform.position.z-newLocalPos.z);
		bp.transform.position = newLocalPos+centerOffset;

		return( bp );
	}
	
	protected virtual void Update()
	{
		if( m_bIsSpawning && m_blockPieces.Count > 0 )
		{
			for( var i=0; i<m_blockPieces.Count; i++ )
			{
				var bp = m_blockPieces[i];
				if( bp != null )
				{
					var v = bp.AdjLocalPosition;
					v.x -= Time.deltaTime*m_floatSpeed;
					bp.AdjLocalPosition = v;
				}
			}
			
			m_item0X -= Time.deltaTime*m_floatSpeed;
			var spacing = m_blockSpacing*MonoSingleton<BlockManager>.Instance.m_blockSize;
			// Example with 5 pieces, spacing 20 and the front starting at 100: the threshold is
			// 80. When the front passes it, item0X returns to about 100, and the recycled piece
			// goes to item0X plus 4 spacings, about 180, one spacing behind the last piece.
			if( m_item0X < m_leftmostX )
			{
				var newPiece = m_blockPieces[0];
				if( newPiece == null )
				{
					newPiece = GetNewPiece();
				}

				m_blockPieces.RemoveAt(0);
				m_item0X += spacing;
				
				var v = newPiece.AdjLocalPosition;
				v.x = m_item0X + spacing*m_blockPieces.Count; 
				newPiece.AdjLocalPosition = v;
				
				m_blockPieces.Add(newPiece);
			}
		}
	}

	public override void StopSpawning()
	{
		base.StopSpawning();
		m_bIsSpawning = false;
	}

	public override string ToReportString()
	{
		return base.ToReportString()+","+m_floatSpeed+","+m_numBlocksRotating;
	}
}
