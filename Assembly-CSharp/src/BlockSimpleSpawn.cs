/*
 * Spawns a piece every m_spawnDelay seconds and sends it straight to the grid. A roulette piece is
 * instead polled each frame until it yields a piece. A change to m_spawnDelay at runtime is picked
 * up at the next spawn, which restarts the schedule.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Serialization;

[RequireComponent(typeof(JALVANEXResetable))]
public class BlockSimpleSpawn : BlockDeliveryBase
{
	protected float m_cachedDelay = 0;
	public float m_spawnDelay = 3f;
	
	public override void OnResetAfterWait()
	{
		base.OnResetAfterWait();
		
		CancelInvoke();
		// The first spawn happens at once. m_cachedDelay records the delay in use so that Spawn
		// can detect a change.
		InvokeRepeating("Spawn", 0f, m_spawnDelay);
		m_cachedDelay = m_spawnDelay;
	}

	virtual protected void Spawn()
	{
		var targetMgr = MonoSingleton<BlockManager>.Instance;
		var newP = targetMgr.SpawnPiece(null);

		CheckRandomBlock(newP);
		//If we checked it, it might not be instaniated for a bit,
		//but we need to not respawn
		
		
		if( m_cachedDelay != m_spawnDelay )
		{
			//Just recall to reset the timing
			OnResetAfterWait();
		}
	}

	private IEnumerator WaitForValidRandom( RandomBlockRoulette rr )
	{
		BlockPiece block = null;
		while( block == null ) 
		{
			yield return 1;
			block = rr.GrabPieceFromDelivery();
		}
		
		block.ActivatePiece();
		block.MoveToGrid();
	}

	protected bool CheckRandomBlock( GameObject piece )
	{				
		var r = piece.GetComponentInChildren<RandomBlockRoulette>();
		if( r != null )
		{
			// Returns true so callers know the piece will reach the grid later, from the coroutine
			// rather than here.
			StartCoroutine(WaitForValidRandom(r));
			return( true );
		}
		
		var newP = piece.GetComponent<BlockPiece>();
		newP.ActivatePiece();
		newP.MoveToGrid();
		return( false );
	}
	
	public override void StopSpawning()
	{
		CancelInvoke();
	}
	
	public override string ToReportString()
	{
		return base.ToReportString()+","+m_spawnDelay;
	}
}
