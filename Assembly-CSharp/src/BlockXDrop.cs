/*
 * Works like BlockXChoice, but every m_allDropTime seconds any choices still waiting are released
 * onto the board, and a new set follows after a delay. Each refill restarts the drop timer, so the
 * next drop comes a full period later.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BlockXDrop : BlockXChoice
{
	public float m_allDropTime = 5f;
	
	public override void OnResetAfterWait()
	{
		base.OnResetAfterWait();

		if( IsInvoking() ) //We already have our timer set
		{
			CancelInvoke();
		}
		InvokeRepeating("DropRepeating", m_allDropTime, m_allDropTime);
	}

	private void DropRepeating()
	{
		for( var i=0; i<m_blockPieces.Count; i++ )
		{
			var bp = m_blockPieces[i];
			if( bp != null )
			{
				bp.ActivatePiece();
			}
		}
		m_blockPieces.Clear();
		Invoke("DelayedNewPieces", kNewPieceDelay);
	}

	override protected void DelayedNewPieces()
	{
		base.DelayedNewPieces();
		CancelInvoke();
		InvokeRepeating("DropRepeating", m_allDropTime, m_allDropTime);
	}
}
