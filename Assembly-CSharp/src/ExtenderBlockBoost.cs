using UnityEngine;

/// <summary>
/// Extender block boost.
/// Extends a block to a certain cap.
/// </summary>
public class ExtenderBlockBoost : BlockBoost
{
	/// <summary>
	/// Sets the boost type.
	/// </summary>
	protected override void SetBoostType ()
	{
		// Tags this boost as an extender. The shared base registers the piece.
		m_context.BoostType_InCode = BoostContext.eBoostType.BLOCK_EXTENDER;	
	}
}
