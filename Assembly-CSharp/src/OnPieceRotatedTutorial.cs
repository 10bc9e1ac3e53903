using UnityEngine;
using System.Collections;

[AddComponentMenu("Backdoor/Tutorial/OnPieceRotatedTutorial")]
public class OnPieceRotatedTutorial : TutorialBasic
{
	public GameObject m_objPos;

	float rotation;

	protected override void OnEnable()
	{
		base.OnEnable();
		// The target angle is read from the marker on each enable.
		rotation = m_objPos.transform.localRotation.eulerAngles.z;
		StartCoroutine(WaitBlockManager());
	}

	IEnumerator WaitBlockManager()
	{
		while(!MonoSingleton<BlockManager>.Exists())
			yield return 0;
		MonoSingleton<BlockManager>.Instance.m_pieceRotatedCallback += OnPieceRotated;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if(MonoSingleton<BlockManager>.Exists())
			MonoSingleton<BlockManager>.Instance.m_pieceRotatedCallback -= OnPieceRotated;
	}

	public void OnPieceRotated(BlockPiece p)
	{
		if(p != null)
		{
			// Only the Z angle is checked, to within one degree either way round the circle (a
			// piece reading 359.5 matches a target of 0), and the piece's position is ignored.
			float rotdiff = Mathf.Abs(rotation - p.transform.localRotation.eulerAngles.z);
			if(rotdiff < 1f || rotdiff > 359f)
				CompleteTutorial();
		}
	}
}
