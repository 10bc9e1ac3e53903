/*
 * Turns keyboard keys and joystick and click messages into move, rotate and drop requests on
 * InputManager, holding the falling piece at the start of each Update.
 */
using UnityEngine;

public class Input_VirtualStick : MonoBehaviour
{
	/// <summary>
	/// Set by any nonzero stick axis and cleared in LateUpdate, so a click rotates only when no
	/// stick motion came earlier in the same frame.
	/// </summary>
	bool bMoved = false;

	void Update ()
	{
		MonoSingleton<BlockManager>.Instance.HoldFallingPiece();
		InputManager inputMgr = AutoCreatedSingleton<InputManager>.Instance;

		if (Input.GetKey(KeyCode.LeftArrow))
			inputMgr.AddMove(-1);
		else if (Input.GetKey(KeyCode.RightArrow))
			inputMgr.AddMove(1);

		if (Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.UpArrow))
			inputMgr.AddRot();

		if (Input.GetKey(KeyCode.DownArrow))
			inputMgr.AddDrop();
	}

	void LateUpdate()
	{
		bMoved = false;
	}

	void OnJoystick(Vector2 delta)
	{
		if (delta.x != 0)
		{
			int intDelta = Mathf.RoundToInt(delta.x);

			if (intDelta != 0)
				AutoCreatedSingleton<InputManager>.Instance.AddMove(Mathf.Clamp(intDelta, -1, 1));

			bMoved = true;
		}
		if (delta.y != 0)
		{
			int intDelta = Mathf.Clamp(Mathf.RoundToInt(delta.y), -1, 1);
			if (intDelta < 0)
				AutoCreatedSingleton<InputManager>.Instance.AddDrop();
			bMoved = true;
		}
	}

	void OnClick()
	{
		if (!bMoved)
		{
			AutoCreatedSingleton<InputManager>.Instance.AddRot();
		}
	}
}
