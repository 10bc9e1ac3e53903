/*
 * Block boost whose only specialization is the BLOCK_SUPPORT type.
 */
using UnityEngine;

public class SupportBlockBoost : BlockBoost {
	protected override void SetBoostType() {
		m_context.BoostType_InCode = BoostContext.eBoostType.BLOCK_SUPPORT;
	}
}
