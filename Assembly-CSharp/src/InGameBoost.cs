/*
 * Boost used during play, with an applicability test and a deactivation that clears activation.
 */
using UnityEngine;

public abstract class InGameBoost : Boost {
	public GameObject 		m_sfxActivate;
	
	public abstract bool CanApply();

	public virtual void DeactivateInGameBoost() {
		m_context.P_IsActivated = false;
	}
}
