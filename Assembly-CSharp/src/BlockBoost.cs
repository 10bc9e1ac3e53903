using UnityEngine;

/// <summary>
/// Block boost is the base class for all boosts that affect a block or blockpiece's behavior.
/// </summary>
public abstract class BlockBoost : Boost
{
	public BlockPiece m_block;
	public GameObject m_placeSfx;
	
	/// <summary>
	/// Signals the board that this block has got a boost.
	/// </summary>
	protected override void ApplyBoostEffect ()
	{
		// The piece is registered with the board as boosted. The derived class decides which kind
		// of boost.
		BlockManager.Instance.AddBoostPiece(m_block);	
	}
}
