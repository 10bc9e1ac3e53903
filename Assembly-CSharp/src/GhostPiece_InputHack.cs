using UnityEngine;

[System.Serializable]
// since we don't cancel the touch/mouse button presses, the GhostPiece "steals" the touch.
// here we pass the press/drag on to the drag input so it can grab the piece
public class GhostPiece_InputHack : MonoBehaviour
{
	Input_DragPiece dragPiece;
	
	// these inelegant hacks are required since this can be invoked before Input_DragPiece.Start()
	void	TryGrabGhost	()
	{
		// The lookup is cached once found but retried on every event while Input_DragPiece does
		// not yet exist.
		if( dragPiece == null )
			dragPiece = GameObject.FindObjectOfType( typeof( Input_DragPiece ) ) as Input_DragPiece;
		
		
		if( dragPiece != null ) 
			dragPiece.ExternalAttemptGrab();

	}
	
	/// <summary>
	/// Both press and release forward a grab attempt, since isDown is not checked.
	/// </summary>
	void	OnPress	( bool isDown )
	{
		TryGrabGhost();
	}
	
	void	OnDrag	( Vector2 delta )
	{
		TryGrabGhost();
	}
}
