/*
 * Completes a tutorial step once an added piece raises the number of spanned rivers above the
 * count taken at setup. The baseline is recorded after the BlockManager appears and before
 * PieceAdded is subscribed, so rivers already spanned do not count.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Backdoor/Tutorial/OnRiverFordedTutorial")]
public class OnRiverFordedTutorial : TutorialBasic
{
	int riversToSpan;
	int lastSpannedRivers;

	protected override void OnEnable()
	{
		base.OnEnable();
		StartCoroutine(WaitBlockManager());
	}

	protected IEnumerator WaitBlockManager()
	{
		while(!MonoSingleton<BlockManager>.Exists())
			yield return 0;

		riversToSpan = MonoSingleton<BlockManager>.Instance.CountRiversToSpan();
		lastSpannedRivers = MonoSingleton<BlockManager>.Instance.CountRiversSpanned(riversToSpan);
		MonoSingleton<BlockManager>.Instance.m_pieceAddedCallback += PieceAdded;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if(MonoSingleton<BlockManager>.Exists())
			MonoSingleton<BlockManager>.Instance.m_pieceAddedCallback -= PieceAdded;
	}

	public void PieceAdded(BlockPiece p)
	{
		int spannedRivers = MonoSingleton<BlockManager>.Instance.CountRiversSpanned(riversToSpan);
		if(spannedRivers > lastSpannedRivers)
			CompleteTutorial();
	}
}
