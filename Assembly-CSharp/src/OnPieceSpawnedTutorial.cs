/*
 * Completes a tutorial step when the BlockManager spawns a piece of the configured kind. It
 * subscribes once the manager singleton exists and unsubscribes on disable.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Backdoor/Tutorial/OnPieceSpawnedTutorial")]
public class OnPieceSpawnedTutorial : TutorialBasic
{
	public BlockPiece m_type;

	protected override void OnEnable()
	{
		base.OnEnable();
		StartCoroutine(WaitBlockManager());
	}

	IEnumerator WaitBlockManager()
	{
		while(!MonoSingleton<BlockManager>.Exists())
			yield return 0;
		MonoSingleton<BlockManager>.Instance.m_pieceSpawnedCallback += OnPieceSpawned;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if(MonoSingleton<BlockManager>.Exists())
			MonoSingleton<BlockManager>.Instance.m_pieceSpawnedCallback -= OnPieceSpawned;
	}

	public void OnPieceSpawned(BlockPiece p)
	{
		// A null m_type accepts any spawn, even a null piece; otherwise pieces match by sprite
		// name.
		if(m_type == null || (p != null && m_type.GetSpriteName() == p.GetSpriteName()))
			CompleteTutorial();
	}
}
