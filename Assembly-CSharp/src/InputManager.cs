/*
 * Collects piece-manipulation requests that other code adds during a frame, then acts on them once
 * in Update and clears them. Each frame at most one kind of movement runs, in the order float
 * move, repeating step move, then non-repeating step move. Rotation fires once per held request,
 * and drop speeds up the fall for as long as it is requested. Start also creates the InputPoller
 * singleton if it does not exist yet.
 */
using UnityEngine;

[System.Serializable]
public class InputManager : AutoCreatedSingleton<InputManager>
{

	/// <summary>
	/// While positive, every Update passes this value to BlockManager.TryAttachPiece.
	/// </summary>
	public float m_CheckForAttachTime;
	float m_keyRepeatTimer;
	/// <summary>
	/// Rotation is edge-triggered: this is cleared after one rotation and set again only on a frame
	/// with no rotate request.
	/// </summary>
	bool m_bCanRotate;

	// desktop key buffers
	int m_externalMoveX, m_externalMoveY;
	int m_externalMoveNoKeyRepeatX,m_externalMoveNoKeyRepeatY;
	bool m_externalRot,m_externalDrop;
	float m_externalFloatMoveX,m_externalFloatMoveY;

	void	Start			()
    {
		m_bCanRotate = true;
		
		if( !InputPoller.Exists() )
			InputPoller.CreateInstance();
	}
	
    // *** PUBLIC INTERFACE METHODS

	// External requests
    public void	AddMove		( int x, int y=0 )  { m_externalMoveX += x; m_externalMoveY += y; }
	public void	AddMoveNoRepeat	( int x, int y=0 )  { m_externalMoveNoKeyRepeatX += x; m_externalMoveNoKeyRepeatY += y; }
	public void	AddFloatMove( float x, float y =0f ) { m_externalFloatMoveX += x; m_externalFloatMoveY += y; }
    public void AddRot      () { m_externalRot = true; }
    public void AddDrop     () { m_externalDrop = true; }

    // *** UPDATE METHODS
	void	FloatMove	( float x, float y )
	{
        BlockManager.Instance.TryMovePiece( x, y );
	}

	// actually action the piece manipulation request
	void	Move		( int x, int y, bool keyRepeat=true )
	{
		if( !keyRepeat )
		{
            BlockManager.Instance.TryMovePiece( x, y );
		}
		else if( m_keyRepeatTimer <= 0.0f )
		{
            BlockManager.Instance.TryMovePiece( x, y );
			// With a repeat rate of 10 the timer becomes 0.1, so a held step request moves the
			// piece about every 0.1 seconds.
			m_keyRepeatTimer = 1.0f / Singleton<GameConfig>.Instance.m_keyRepeatRate;
		}
	}
	
	// Process all input and pass it to whatever can deal with it
	void	Update		()
	{
        // update repeat time for directional keys
        if( m_keyRepeatTimer > 0 ) m_keyRepeatTimer -= Time.deltaTime;
		
		// Only the first non-empty buffer is acted on; any others are thrown away by the reset
		// below.
		if( m_externalFloatMoveX != 0.0f || m_externalFloatMoveY != 0.0f )
		{
			FloatMove( m_externalFloatMoveX, m_externalFloatMoveY );
		}
        else if( m_externalMoveX != 0 || m_externalMoveY != 0 )
        {
            Move( m_externalMoveX, m_externalMoveY );
        }
        // non repeatable keys
		else if( m_externalMoveNoKeyRepeatX != 0 || m_externalMoveNoKeyRepeatY != 0 )
		{
            Move( m_externalMoveNoKeyRepeatX, m_externalMoveNoKeyRepeatY, false );
        } 
        else // no movement and can move means you can move in the fiture 
        {
            // Clearing the timer on an idle frame lets the next step request move at once instead
            // of waiting out the repeat delay.
            m_keyRepeatTimer = 0;
		}


		if( m_externalRot )
		{
			if( m_bCanRotate )
			{
                BlockManager.Instance.TryRotatePiece();
				m_bCanRotate = false;	
			}
		}
		else
        {
            m_bCanRotate = true;
		}

        if( m_externalDrop )
        {
            BlockManager.Instance.AccelerateDrop();
        }
					
		// Requests last one frame only, so a caller must add them again every frame it wants them
		// to persist.
		m_externalRot = false;
		m_externalMoveX = 0;
		m_externalMoveNoKeyRepeatX = 0;
		m_externalMoveY = 0;
		m_externalMoveNoKeyRepeatY = 0;
		
		m_externalFloatMoveX = m_externalFloatMoveY = 0.0f;
        m_externalDrop = false;
		
		if( m_CheckForAttachTime > 0.0f )
		{
            BlockManager.Instance.TryAttachPiece( m_CheckForAttachTime );
		}

	}
}
