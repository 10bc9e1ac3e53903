/*
 * Each frame, moves this object to keep the offset it had from m_object at Awake, one axis at a
 * time.
 */
using UnityEngine;

public class CustomAttach : MonoBehaviour
{
	public Transform m_object;
	private Vector3 m_startOffset;		//Starting difference between parent and child

	public bool m_bFollowX = true;
	public bool m_bFollowY = true;
	public bool m_bFollowZ = true;
	
	void Awake()
	{
		m_startOffset = transform.position - m_object.transform.position;	
	}								

	void LateUpdate ()
	{
		Vector3 nextPos = m_object.transform.position + m_startOffset;
		
		Vector3 currPos = transform.position;
		
		// An axis that isn't followed keeps its current value, so the offset on that axis is
		// ignored.
		if( false == m_bFollowX )
			nextPos.x = currPos.x;
		if( false == m_bFollowY )
			nextPos.y = currPos.y;
		if( false == m_bFollowZ )
			nextPos.z = currPos.z;

		transform.position = nextPos;		
	}
}
