/*
 * Completes a tutorial step when the player releases a block piece at the pose of the marker
 * object m_objPos. OnEnable records the marker's local position and Z angle. A coroutine then
 * waits until the BlockManager singleton exists and subscribes to its piece-released callback, and
 * OnDisable unsubscribes. Each release is tested by the static CheckPiecePosition.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Backdoor/Tutorial/OnPieceReleasedTutorial")]
public class OnPieceReleasedTutorial : TutorialBasic, ICheckPiecePosition
{
	public enum RotationAllowance { ALLOW_EXACT, ALLOW_180, ALLOW_ANY };

	public GameObject m_objPos;
	public RotationAllowance m_rotationAllowance;

	private Vector3 m_localPos;
	private float m_rotation;

	protected override void OnEnable()
	{
		base.OnEnable();
		// The target is read once per enable, so moving the marker afterwards does not change the
		// check.
		m_localPos = m_objPos.transform.localPosition;
		m_rotation = m_objPos.transform.localRotation.eulerAngles.z;
		StartCoroutine(WaitBlockManager());
	}

	IEnumerator WaitBlockManager()
	{
		while(!MonoSingleton<BlockManager>.Exists())
			yield return 0;
		MonoSingleton<BlockManager>.Instance.m_pieceReleasedCallback += OnPieceReleased;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if(MonoSingleton<BlockManager>.Exists())
			MonoSingleton<BlockManager>.Instance.m_pieceReleasedCallback -= OnPieceReleased;
	}

	public void OnPieceReleased(BlockPiece p)
	{
		if(CheckPiecePosition(p))
			CompleteTutorial();
	}

	public bool CheckPiecePosition(BlockPiece p)
	{
		return CheckPiecePosition(p, m_localPos, m_rotationAllowance, m_rotation);
	}

	public static bool CheckPiecePosition(BlockPiece p, Vector3 testPos, RotationAllowance allowance, float rotation)
	{
		if(p != null)
		{
			Vector3 diff = p.transform.localPosition - testPos;
			diff.z = 0f;
			// Only X and Y count: a squared distance under 1 means closer than one unit, e.g. an
			// offset of (0.6, 0.7) gives 0.85 and passes.
			if(diff.sqrMagnitude < 1f)
			{
				switch(allowance)
				{
				case RotationAllowance.ALLOW_EXACT:
					// Angles wrap, so a piece reading 359.5 matches a target of 0.
					float exactdiff = Mathf.Abs(rotation - p.transform.localRotation.eulerAngles.z);
					if(exactdiff < 1f || exactdiff > 359f)
						return true;
					break;
				case RotationAllowance.ALLOW_180:
					// Accepts either facing, e.g. a target of 90 also accepts 270, since |90-270|
					// % 180 = 0, and a target of 0 also accepts 359.5, since 359.5 % 180 = 179.5.
					float rotdiff = Mathf.Abs(rotation - p.transform.localRotation.eulerAngles.z) % 180f;
					if(rotdiff < 1f || rotdiff > 179f)
						return true;
					break;
				case RotationAllowance.ALLOW_ANY:
					return true;
				}
			}
		}
		// A null piece, a piece too far away, or a rotation outside the allowed tolerance all end
		// here.
		return false;
	}
}
