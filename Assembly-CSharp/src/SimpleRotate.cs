/*
 * Each frame adds m_rotateRates times the elapsed seconds to the object's local Euler angles, so
 * the rates are degrees per second per axis.
 */
using UnityEngine;

public class SimpleRotate : MonoBehaviour 
{
	public Vector3 m_rotateRates;
	public bool m_bRealtime = false;
	
	private float m_timeStamp;

	// Use this for initialization
	void Start () 
	{
		m_timeStamp = Time.realtimeSinceStartup;
	}
	
	// Update is called once per frame
	void Update () 
	{
		float deltaTime;

		if( m_bRealtime == true )
		{
			// Real-time gaps ignore Time.timeScale, so the spin continues while game time is
			// paused.
			deltaTime = Time.realtimeSinceStartup - m_timeStamp;
			m_timeStamp = Time.realtimeSinceStartup;

		}
		else
		{
			deltaTime = Time.deltaTime;
		}

		transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles + m_rotateRates *deltaTime);
	}
}
