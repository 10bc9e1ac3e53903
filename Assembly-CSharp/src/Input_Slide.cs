/*
 * Each frame it holds the falling piece, then turns pointer input into piece commands. While the
 * primary button is held, the touch is mapped to block coordinates, clamped to the grid and
 * compared with the grabbed piece, giving a one-step horizontal move. The secondary button's press
 * queues a rotation, and the middle button queues a drop on every frame it stays held.
 */
using UnityEngine;

[System.Serializable]
public class Input_Slide : MonoBehaviour {

	void Update () {
		MonoSingleton<BlockManager>.Instance.HoldFallingPiece();
		if(AutoCreatedSingleton<InputPoller>.Instance.GetMouseButton(0)) {	
			ProcessTouch(AutoCreatedSingleton<InputPoller>.Instance.mousePosition);
		}
		//alternate input for rotate
		if (AutoCreatedSingleton<InputPoller>.Instance.GetMouseButtonDown(1))
		{
			AutoCreatedSingleton<InputManager>.Instance.AddRot();
		}
		if(AutoCreatedSingleton<InputPoller>.Instance.GetMouseButton(2)) {	
			AutoCreatedSingleton<InputManager>.Instance.AddDrop();
		}
	}
	// processes the touch and accounts for offset
	void ProcessTouch(Vector3 touchPos)
	{
		// get current position within board in block coordinates
		Vector3 mousePos = MonoSingleton<BlockManager>.Instance.Screen2BlockCoordinates(touchPos);
		int x, y;
		mousePos = MonoSingleton<BlockManager>.Instance.ClampToGrid(mousePos, out x, out y);
		Vector3 blockPos;
		if(MonoSingleton<BlockManager>.Instance.GetGrabbedPos(out blockPos)) // moving a piece
		{
			Vector3 delta = mousePos-blockPos;			
			// Half a block is the move threshold: with m_blockSize 32, w is 16, so a delta.x of 20
			// moves one step right, while 10 moves nothing.
			float w = MonoSingleton<BlockManager>.Instance.m_blockSize/2;
			if(delta.x > w)// 1 right
			{
				AutoCreatedSingleton<InputManager>.Instance.AddMoveNoRepeat(1,0);
			}
			else if(delta.x < -w) // 1 left
			{
				AutoCreatedSingleton<InputManager>.Instance.AddMoveNoRepeat(-1,0);
			}
		}
	}

}
