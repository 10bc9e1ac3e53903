/*
 * Turns touch input into a simulated three-button mouse: the first finger acts as button 0 and
 * supplies the position, and a second finger acts as button 1. m_primaryEventID is -2 while no
 * input is tracked, -1 while real mouse input is in use, and otherwise holds the fingerId of the
 * tracked touch. Each Update first ages the button states, with PRESSED becoming HELD and RELEASED
 * becoming IDLE, so a press or release is reported for one frame only. It then reads the new touch
 * or mouse state. The getters use Unity's Input only in mouse mode or for button indexes past 2;
 * otherwise they answer from the simulated states.
 */
using UnityEngine;

[System.Serializable]
public class InputPoller : AutoCreatedSingleton<InputPoller>
{
	enum			eState							{ IDLE, PRESSED, HELD, RELEASED }
	
	int				m_primaryEventID				= -2;
	/// <summary>
	/// -1 means no second finger is being tracked.
	/// </summary>
	int				m_secondaryTouchID				= -1; 
	
	Vector3			m_simulatedMousePosition		{ get; set; }
	eState[]		m_simulatedMouseState			= new eState[3];
	
	public	bool	CurrentEventIsTouch				{ get { return m_primaryEventID >= 0; } }
	
	public	bool	GetMouseButtonDown				( int button )
	{
		return m_primaryEventID == -1 || button >= m_simulatedMouseState.Length ? 
			Input.GetMouseButtonDown( button ) :
			m_simulatedMouseState[button] == eState.PRESSED;
	}
	
	public	bool	GetMouseButton					( int button )
	{
		return m_primaryEventID == -1 || button >= m_simulatedMouseState.Length ? 
			Input.GetMouseButton( button ) :
			m_simulatedMouseState[button] == eState.HELD || m_simulatedMouseState[button] == eState.PRESSED;
	}

	public	bool	GetMouseButtonUp				( int button )
	{
		return m_primaryEventID == -1 || button >= m_simulatedMouseState.Length ? 
			Input.GetMouseButtonUp( button ) :
			m_simulatedMouseState[button] == eState.RELEASED;
	}
	
	public	Vector3	mousePosition
	{
		get
		{
			return m_primaryEventID >= 0 ? m_simulatedMousePosition : Input.mousePosition;
		}
	}
	
	void			Update							()
	{		
		for( int i = 0; i < 3; ++i )
		{
			if( m_simulatedMouseState[i] == eState.PRESSED )
			{
				m_simulatedMouseState[i] = eState.HELD;
			}
			else if( m_simulatedMouseState[i] == eState.RELEASED )
			{
				m_simulatedMouseState[i] = eState.IDLE;
				
				// When button 0's one-frame release ends during a touch, tracking goes back to
				// idle so the next touch can be taken up.
				if( i == 0 && m_primaryEventID >= 0 )
				{
					m_primaryEventID = -2;
					m_secondaryTouchID = -1;
					m_simulatedMouseState[0] = eState.IDLE;
				}
			}
		}
		
		switch( m_primaryEventID )
		{
			case -2:
			{
				// no touches are occuring
                if( Input.touchCount > 0 ) 
				{
					// If several touches begin on the same frame, the last one in the list becomes
					// the primary.
					foreach( Touch t in Input.touches )
					{
						// searching for a first touch event
						if( t.phase == TouchPhase.Began )
						{
							m_primaryEventID = t.fingerId;
							m_simulatedMouseState[0] = eState.PRESSED;
							m_simulatedMousePosition = t.position;
						}
					}
				}
				// no touches and just regular mouse input
				else
				{ 
					// Any mouse button pressed switches to mouse mode; the getters then read Input
					// directly.
					for( int i = 0; i < 3; ++i )
					{
						if( Input.GetMouseButtonDown( i ) )
						{
							m_primaryEventID = -1;
						}
					}
				}
			}
			break;
			
			case -1:
			{ // just regular mouse input
			
				// checks and clears mouse input on release
				bool anyButtonActive = false;
				// Mouse mode lasts through the frame a button is released, then goes back to idle.
				for( int i = 0; i < 3; ++i )
				{
					if( Input.GetMouseButtonUp( i ) || Input.GetMouseButton( i ) )
					{
						anyButtonActive = true;
					}
				}
				
				if( !anyButtonActive )
				{
					m_primaryEventID = -2;
				}
			}
			break;
			
			default:
			{ // first touch input
				
				int primaryIndex = -1;
				int secondaryIndex = -1;
				for( int i = 0; i < Input.touchCount; ++i )
				{
					Touch t = Input.touches[i];
				
					if( t.fingerId == m_primaryEventID )
					{
						primaryIndex = i;
					}
					else if( ( m_secondaryTouchID == -1 && t.phase == TouchPhase.Began ) || ( t.fingerId == m_secondaryTouchID ) )
					{
						secondaryIndex = i;	
					}
				}
			
				
				if( secondaryIndex >= 0 )
				{
					switch( Input.touches[secondaryIndex].phase )
					{
						case TouchPhase.Began: m_simulatedMouseState[1] = eState.PRESSED; m_secondaryTouchID = Input.touches[secondaryIndex].fingerId; break;
						case TouchPhase.Stationary: case TouchPhase.Moved: m_simulatedMouseState[1] = eState.HELD; break;
						default: 
						m_simulatedMouseState[1] = eState.RELEASED;
						m_secondaryTouchID = -1;
						break;
					}
				}
				else if( m_simulatedMouseState[1] == eState.HELD )
				{
					m_simulatedMouseState[1] = eState.RELEASED;
					m_secondaryTouchID = -1;
				}
				
				
				if( primaryIndex >= 0 )
				{
					Touch primaryTouch = Input.touches[primaryIndex];
					m_simulatedMousePosition = primaryTouch.position;
					
					switch( primaryTouch.phase )
					{
						case TouchPhase.Began: m_simulatedMouseState[0] = eState.PRESSED; break;
						case TouchPhase.Moved: case TouchPhase.Stationary: m_simulatedMouseState[0] = eState.HELD; break;
						default: 
						// An ended or cancelled primary touch gives a one-frame release if it was
						// held; otherwise tracking is dropped at once.
						if( m_simulatedMouseState[0] == eState.HELD ) m_simulatedMouseState[0] = eState.RELEASED; 
						else 
						{
							m_primaryEventID = -2; 
							m_secondaryTouchID = -1;
							m_simulatedMouseState[0] = eState.IDLE;
						}
						
						if( m_simulatedMouseState[1] == eState.HELD ) m_simulatedMouseState[1] = eState.RELEASED; 
						else 
						{
							m_simulatedMouseState[1] = eState.IDLE;
						}

						break;
					}
				}
				else
				{
					// The primary finger is missing from the touch list, so it is treated as
					// lifted and the position falls back to the mouse.
					m_simulatedMousePosition = Input.mousePosition;
					
					if( m_simulatedMouseState[0] == eState.HELD ) m_simulatedMouseState[0] = eState.RELEASED; 
					else 
					{
						m_primaryEventID = -2; 
						m_secondaryTouchID = -1;
						m_simulatedMouseState[0] = eState.IDLE;
					}
					
					if( m_simulatedMouseState[1] == eState.HELD ) m_simulatedMouseState[1] = eState.RELEASED; 
					else 
					{
						m_simulatedMouseState[1] = eState.IDLE;
					}
				}
			}
			break;
		}	
	}
}
