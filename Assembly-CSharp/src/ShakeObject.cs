/*
 * Shakes its object around the position captured in Awake, moving each axis along a cosine whose
 * size fades to zero over the run. Start calls Reset, which draws random offsets for amplitude,
 * frequency and duration. Update advances the timer and offsets the transform. Once time is up,
 * Update puts the object back and disables or removes the component. Calling Reset again restarts
 * a finished shake.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class ShakeObject : MonoBehaviour 
{
	public Space m_space;
	public Vector3 m_amplitude;
	public Vector3 m_frequency;
	public Vector3 m_randAmplitude;
	public Vector3 m_randFrequency;
	public float m_duration = 2.0f;
	public float m_randDuration;
	public bool m_destroyOnComplete;
	
	protected Vector3 m_initialPosition;
	protected Vector3 m_initialAmplitude;
	protected Vector3 m_initialFrequency;
	protected float  m_initialDuration;
	protected Vector3 m_startingAmplitude;
	protected Transform  m_myTrans;
	protected float m_timer;

	void Awake()
	{
		m_myTrans = transform;
		switch(m_space)
		{
		
		case Space.Self:
			m_initialPosition = m_myTrans.localPosition;
			break;
				
		case Space.World:
			m_initialPosition = m_myTrans.position;
			break;
				
		}
			
		m_initialAmplitude = m_amplitude;
		m_initialFrequency = m_frequency;
		m_initialDuration = m_duration;
	}
	
	void Start()
	{
		Reset();
	}
	
	public void Reset()
	{
		// Random.insideUnitCircle.x lies in [-1, 1], so each axis gets up to ±m_randAmplitude
		// added, from a fresh random point per axis.
		m_amplitude = m_initialAmplitude + new Vector3(Random.insideUnitCircle.x * m_randAmplitude.x , Random.insideUnitCircle.x * m_randAmplitude.y , Random.insideUnitCircle.x * m_randAmplitude.z );
		m_startingAmplitude = m_initialAmplitude;
		m_frequency = m_initialFrequency + new Vector3(Random.insideUnitCircle.x * m_randFrequency.x, Random.insideUnitCircle.x * m_randFrequency.y, Random.insideUnitCircle.x * m_randFrequency.z);
		m_duration = m_initialDuration + m_randDuration * Random.insideUnitCircle.x;
		m_timer = 0.0f;
		enabled = true;
	}
	
	void Update () 
	{
		m_timer += Time.deltaTime;

		Vector3 position;
		if (m_timer > m_duration)
		{
			position = Vector3.zero;
			if (m_destroyOnComplete)
			{
				// Destroy takes effect at the end of the frame, so the position reset below still
				// runs. Only this component is removed.
				Destroy(this);
			}
			else
			{
				enabled = false;
			}
		}
		else
		{
			// Frequencies are in cycles per second: a frequency of 2 gives a 0.5 s period.
			position = new Vector3(m_amplitude.x * Mathf.Cos((m_timer * 2 * Mathf.PI) * m_frequency.x)
				                                 , m_amplitude.y * Mathf.Cos((m_timer * 2* Mathf.PI) * m_frequency.y)
				 								 , m_amplitude.z * Mathf.Cos((m_timer * 2 * Mathf.PI) * m_frequency.z));

			// The size is full at the start, about 0.71 of full halfway through, and 0 at
			// m_duration. It scales the unrandomised amplitude.
			m_amplitude = m_initialAmplitude * Mathf.Cos((m_timer / m_duration) * Mathf.PI/2);
		}


		switch(m_space)
		{
			
		case Space.Self:
			m_myTrans.localPosition = m_initialPosition + position;
		    break;
				
		case Space.World:
			m_myTrans.position = m_initialPosition + position;
		    break;
				
		}
		
	}
}
