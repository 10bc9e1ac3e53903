using UnityEngine;

/// <summary>
/// Destroys a piece when it is wet.
/// </summary>
public class DestroyPieceEntered : MonoBehaviour
{
	public GameObject m_splashFX;
	
	/// <summary>
	/// Destroys the specified piece.
	/// </summary>
	public void OnPieceEntered(BlockPiece bp)
	{
		if (m_splashFX != null)
		{
			GameObject.Instantiate(m_splashFX, bp.transform.position, Quaternion.identity);
		}
		
		// A piece that is already crumbling is skipped, so it is neither counted nor destroyed
		// twice.
		if (!bp.IsCrumbling)
		{
			FailBase l_failBase = BlockManager.Instance.FailCond;
			// Only a FailPieceCount condition counts lost pieces.
			if(l_failBase is FailPieceCount)
			{
			  (l_failBase as FailPieceCount).AddPiece(bp);
			}
			bp.CrumbleWhole(false);
			bp.PhysCrumble(0f);
			// Colliders are disabled at once and the piece is destroyed after one second.
			bp.DisableKillCollidersAndDestroy(1f);
		}
	}
}
