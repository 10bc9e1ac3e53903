using UnityEngine;

/// <summary>
/// Ghost block boost.
/// Sets a certain block to have 'ghost' properties (can pass through
/// crumbling blocks).
/// </summary>
public class GhostBlockBoost : BlockBoost
{
	/// <summary>
	/// Sets the boost type.
	/// </summary>
	protected override void SetBoostType ()
	{
		// Tags the ghost boost, which lets the piece pass crumbling blocks.
		m_context.BoostType_InCode = BoostContext.eBoostType.BLOCK_GHOST;	
	}
}
