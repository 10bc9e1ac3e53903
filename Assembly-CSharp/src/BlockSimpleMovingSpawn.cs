/*
 * Spawns pieces on the same timer as BlockSimpleSpawn, but drops each one at a random x where the
 * piece's rotated rectangle still fits between the board's left and right edges. Roulette pieces
 * are moved to the middle of that range instead.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(JALVANEXResetable))]
public class BlockSimpleMovingSpawn : BlockSimpleSpawn
{
	protected override void Spawn()
	{
		var targetMgr = MonoSingleton<BlockManager>.Instance;
		var newP = targetMgr.SpawnPiece(null);
		
		//Randomize the x direction
		var bp = newP.GetComponent<BlockPiece>();
		var flat = newP.transform.rotation;
		var min = (Vector2)(flat*(Vector3)(new Vector2(bp.m_pieceRect.xMin, bp.m_pieceRect.yMin)));
		var max = (Vector2)(flat*(Vector3)(new Vector2(bp.m_pieceRect.xMax, bp.m_pieceRect.yMax)));
		
		int minX = Mathf.RoundToInt(Mathf.Min(min.x, max.x));
		int maxX = Mathf.RoundToInt(Mathf.Max(min.x, max.x))-1;
		
		var p = newP.transform.localPosition;
		// With block size 1 and a rotated x span of -1 to 2, minX is -1 and maxX is 1, giving the
		// range LeftX+1.5 to RightX-1.5.
		p.x = Random.Range(targetMgr.LeftX-targetMgr.m_blockSize*(minX-0.5f), targetMgr.RightX-targetMgr.m_blockSize*(maxX+0.5f));
		newP.transform.localPosition = p;
		
		if( CheckRandomBlock(newP) )
		{
			//See if we can fit it now
			p.x = Mathf.Lerp(targetMgr.LeftX-targetMgr.m_blockSize*(minX-0.5f), targetMgr.RightX-targetMgr.m_blockSize*(maxX+0.5f), 0.5f);
			newP.transform.localPosition = p;
		}

		if( m_cachedDelay != m_spawnDelay )
		{
			//Just recall to reset the timing
			OnResetAfterWait();
		}
	}
}
