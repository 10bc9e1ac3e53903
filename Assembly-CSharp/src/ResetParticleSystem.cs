/*
 * Clears the particle system and restarts it when OnReset is called.
 */
using UnityEngine;

[RequireComponent(typeof(JALVANEXResetable))]
public class ResetParticleSystem : MonoBehaviour, JALVANEXNotifyReset
{
	public ParticleSystem m_ps;
	
	public void OnReset()
	{
		m_ps.Clear();
		m_ps.Play();
	}
}
