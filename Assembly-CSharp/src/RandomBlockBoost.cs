using UnityEngine;

/// <summary>
/// Randoms Block Boost, picks a random block to be destroyed.
/// </summary>
public class RandomBlockBoost : BlockBoost
{
	/// <summary>
	/// Sets the boost type.
	/// </summary>
	protected override void SetBoostType ()
	{
		// Tags the random destroy boost for the board.
		m_context.BoostType_InCode = BoostContext.eBoostType.BLOCK_RANDOM;	
	}
}
