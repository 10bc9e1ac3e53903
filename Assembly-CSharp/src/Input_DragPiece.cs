using UnityEngine;

public class Input_DragPiece : MonoBehaviour
{
	/* member variables *********************************************************************************************/
	public  float     m_touchRadius = 10.0f;
	private float     m_sqrRad = 100.0f;
	public  Vector3   m_lastPos;
	public  Vector3   m_offset;
	private bool      m_bPieceGrabbed;

	const float       m_holdToAttachTime = 0.7f;
	private float     m_grabStartTime = float.MinValue;
	public  float     m_tapMaxTime = 0.15f;
	public  float     m_tapMaxScreenDist = 20.0f;
	private float     m_tapSqrMaxDist;
	private Vector3   m_grabStartPos;
	private bool      m_bBeyondTapThresh;

	private bool      m_bNGUIFellthrough;


	/* protected methods ********************************************************************************************/
	private void Awake()
	{
		// Squared radii let distance tests use sqrMagnitude with no square root; a radius of 10
		// compares against 100.
		m_sqrRad = m_touchRadius * m_touchRadius;
		m_tapSqrMaxDist = m_tapMaxScreenDist * m_tapMaxScreenDist;

		// Registers this object as NGUI's fall-through target so OnPress/OnDrag fire only for
		// input no widget claimed.
		UICamera.fallThrough = this.gameObject;
		AutoCreatedSingleton<InputManager>.Instance.m_CheckForAttachTime = m_holdToAttachTime;
	}
	/* member methods ***********************************************************************************************/
	private void Update()
	{
		InputPoller inputPoller = AutoCreatedSingleton<InputPoller>.Instance;
		// A held piece is released as soon as the game pauses, so a drag never survives into the
		// pause.
		if(m_bPieceGrabbed&&MonoSingleton<InGameViewModel>.Exists()&&MonoSingleton<InGameViewModel>.Instance.Context.IsGamePaused)
		{
			MonoSingleton<BlockManager>.Instance.ReleasePiece();
			m_bPieceGrabbed = false;
		}
		if (m_bNGUIFellthrough && inputPoller.GetMouseButtonDown(0) && !m_bPieceGrabbed)
		{
			AttemptGrab();
		}
		else if (m_bPieceGrabbed) // if we're dragging a piece then pass through touch motion
		{
			// check against tap, once we've gone beyond max time/dist then it's a drag from then on
			m_bBeyondTapThresh = m_bBeyondTapThresh || Time.realtimeSinceStartup - m_grabStartTime > m_tapMaxTime 
				|| (m_grabStartPos - inputPoller.mousePosition).sqrMagnitude > m_tapSqrMaxDist;
			if(inputPoller.GetMouseButton(0)){
				// wait until we've dragged far enough to call it a drag motion
				if(m_bBeyondTapThresh){	
					// keep the touch within the camera's view
					Vector3 mousePos = inputPoller.mousePosition;
					Rect camRect = Camera.main.pixelRect;
					mousePos.x = Mathf.Clamp(mousePos.x, camRect.xMin, camRect.xMax);
					mousePos.y = Mathf.Clamp(mousePos.y, camRect.yMin, camRect.yMax);
					ProcessTouch(mousePos);
				}
			}
			else
			{
				// we're no longer pressing the mouse but we're holding a piece
				if(!m_bBeyondTapThresh) // rotate only if it wasn't a drag (only if it was a tap)
				{
					MonoSingleton<BlockManager>.Instance.TryRotatePiece();
				}
				// put it back in without rotating
				MonoSingleton<BlockManager>.Instance.ReleasePiece();
				m_bPieceGrabbed = false;
			}
		}
		// alternate input for rotate
		if (m_bNGUIFellthrough && inputPoller.GetMouseButtonDown(1))
		{
			AutoCreatedSingleton<InputManager>.Instance.AddRot();
		}
		// Reset every frame so only NGUI presses or drags that arrive after this Update count next
		// frame; a stale flag would grab on a click NGUI consumed.
		m_bNGUIFellthrough = false;
	}
	public void ExternalAttemptGrab()
	{
		if(AutoCreatedSingleton<InputPoller>.Instance.GetMouseButtonDown(0) && !m_bPieceGrabbed)
		{
			AttemptGrab(true);
		}
	}
	/* helper methods ************************************************************************************************/
	private void AttemptGrab(bool external = false) // this is where we grab blocks that are piled up
	{
		Vector3 touchPos = AutoCreatedSingleton<InputPoller>.Instance.mousePosition;
		if(Camera.main.pixelRect.Contains(touchPos))
		{
			TryGrabPiece(touchPos, external);
			if(m_bPieceGrabbed)
			{
				m_grabStartTime = Time.realtimeSinceStartup;
				m_grabStartPos = touchPos;
				m_bBeyondTapThresh = false;
			}
		}
	}
	// attempts to grab a box
	private void TryGrabPiece(Vector3 touchPos, bool ghostOnly = false)
	{
		// pre-processing
		BlockManager bm = MonoSingleton<BlockManager>.Instance;
		touchPos.z = bm.m_topLeft.position.z;
		Vector3 pos = bm.Screen2BlockCoordinates(touchPos);
		// first check the active pieces
		float sqDist = float.MaxValue;
		BlockPiece piece = bm.FindClosestActive(pos, out sqDist);
		if(piece != null)
		{
			if(sqDist <= m_sqrRad)
			{
				if(piece.m_connectedBoost == BoostContext.eBoostType.BLOCK_GHOST)
				{
					(piece as GhostPiece).MovedPiece();
					// A ghost piece is always grabbed even when only ghosts were requested.
					ghostOnly = false;
				}
				if(!ghostOnly)
				{
					bm.GrabPiece(piece);
					m_bPieceGrabbed = true;
					m_lastPos = piece.AdjLocalPosition;
					// Keeps the touch point at the same spot on the piece while dragging instead
					// of jumping to the piece's origin.
					m_offset = pos - m_lastPos;
				}
				else
					return;
				
			}
		}
		// Delivery pieces are tried only when nothing is held yet and moving is allowed.
		if(!bm.IsGrabbedPiece && bm.CanMovePieces)
		{
			BlockDeliveryBase bdb = MonoSingleton<BlockDeliveryBase>.Instance;
			BlockPiece deliveryPiece = bdb.TryGrabPiece(pos, m_sqrRad, ghostOnly);
			if(deliveryPiece != null) // found a piece
			{
				if(deliveryPiece.m_connectedBoost == BoostContext.eBoostType.BLOCK_GHOST)
				{
					(deliveryPiece as GhostPiece).MovedPiece();
				}
				else if(!deliveryPiece.UpdateGridForAllBlocks())
				{
					deliveryPiece.MoveToGrid(); // snap it back to the grid.
				}
				m_lastPos = deliveryPiece.AdjLocalPosition;
				m_offset = pos - m_lastPos;
				m_bPieceGrabbed = true;
			}
		}
	}
	// processes the touch and accounts for offset
	private void ProcessTouch(Vector3 touchPos)
	{
		// pre-processing
		BlockManager bm = MonoSingleton<BlockManager>.Instance;
		touchPos.z = bm.m_topLeft.position.z;
		// get current position within board in block coordinates
		if(bm.GetGrabbedPos(out m_lastPos)) // moving a piece
		{
			Vector3 mousePos = bm.Screen2BlockCoordinates(touchPos) - m_offset;
			int x, y;
			mousePos = bm.ClampToGrid(mousePos, out x, out y);
			// Sends the move as a delta from the held piece's current position, not an absolute
			// position.
			Vector3 delta = mousePos-m_lastPos;
			AutoCreatedSingleton<InputManager>.Instance.AddFloatMove(delta.x, delta.y);
		}
		else
		{
			m_lastPos = bm.Screen2BlockCoordinates(touchPos);
			// The manager no longer reports a held piece, so the local grab state is dropped to
			// match.
			m_bPieceGrabbed = false;
		}
	}
	private void OnPress(bool isDown)
	{
		m_bNGUIFellthrough = true;
	}
	private void OnDrag(Vector2 delta)
	{
		m_bNGUIFellthrough = true;
	}
}
