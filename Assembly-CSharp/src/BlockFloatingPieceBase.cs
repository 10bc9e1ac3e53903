/*
 * Keeps delivered pieces in a list that subclasses fill and move, and lets a click take the
 * nearest one. A taken piece leaves a null slot, so the other pieces keep their indices.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class BlockFloatingPieceBase : BlockDeliveryBase
{
	protected List<BlockPiece> m_blockPieces = new List<BlockPiece>();

	public override void OnResetAfterWait()
	{
		base.OnResetAfterWait();

		m_blockPieces.Clear();
	}

	public override BlockPiece TryGrabPiece(Vector3 xformedClick, float sqrRad, bool ghostOnly)
	{
		BlockPiece foundP = null;
		int foundIndex = -1;
		var foundDistSq = float.MaxValue;
		for( var i=0; i<m_blockPieces.Count; i++ )
		{
			var p = m_blockPieces[i];
			if( p != null )
			{
				var candidateDist = (xformedClick - p.transform.localPosition).sqrMagnitude;
				// Squared distances are compared against the squared radius. On a tie the earlier
				// piece is kept, because the test is strict.
				if( candidateDist <= sqrRad && candidateDist < foundDistSq )
				{
					foundP = p;
					foundDistSq = candidateDist;
					foundIndex = i;
				}
			}
		}
		if( foundP != null )
		{
			// In ghost-only mode the nearest piece must carry the ghost boost. Otherwise nothing
			// is taken, even if a farther ghost piece is in range.
			if( ghostOnly && foundP.m_connectedBoost != BoostContext.eBoostType.BLOCK_GHOST )
			{
				return null;
			}

			m_blockPieces[foundIndex] = null;

			var r = foundP.GetComponentInChildren<RandomBlockRoulette>();
			if( r != null )
			{
				HandleRoulettePiece(foundP);
				// A roulette piece hands over whatever piece it has produced so far; while that is
				// null, the grab returns null.
				foundP = r.GrabPieceFromDelivery();
				if( foundP == null )
				{
					return( null );
				}
			}
			
			foundP.ActivatePiece();
			MonoSingleton<BlockManager>.Instance.GrabPiece( foundP, false );
		}
		
		return( foundP );
	}

	public virtual void HandleRoulettePiece( BlockPiece bp )
	{
	}

	public override void StopSpawning()
	{
		for( var i=0; i<m_blockPieces.Count; i++ )
		{
			if( m_blockPieces[i] != null )
			{
				m_blockPieces[i].DestroyMe(0f);
			}
		}
		m_blockPieces.Clear();
	}
}
