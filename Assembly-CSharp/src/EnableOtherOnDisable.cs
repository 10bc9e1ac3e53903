/*
 * When this is disabled, activates m_otherGameObject and enables m_otherMonoBehaviour, skipping
 * either one if it is unassigned.
 */
using UnityEngine;

public class EnableOtherOnDisable : MonoBehaviour
{
	public GameObject  m_otherGameObject;
	public MonoBehaviour m_otherMonoBehaviour;
	
	void OnDisable()
	{
		if(m_otherGameObject)
		{
			m_otherGameObject.SetActive(true);
		}
		if(m_otherMonoBehaviour)
		{
			m_otherMonoBehaviour.enabled = true;
		}
	}
}
