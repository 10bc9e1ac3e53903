/*
 * Completes the tutorial after numComplete pieces have been added since the last enable. Enabling
 * resets the count and polls each frame until the block manager exists, then subscribes. Disabling
 * unsubscribes only if the manager still exists.
 */
using System.Collections;
using UnityEngine;

public class OnPieceAddedTutorial : TutorialBasic
{
    int counter = 0;
    public int numComplete;

    protected override void OnEnable()
    {
        base.OnEnable();
        counter = 0;
        StartCoroutine(WaitBlockManager());
    }

    protected IEnumerator WaitBlockManager()
    {
        while(!MonoSingleton<BlockManager>.Exists())
        {
            yield return null;
        }
        MonoSingleton<BlockManager>.Instance.m_pieceAddedCallback += PieceAdded;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (MonoSingleton<BlockManager>.Exists())
        {
            MonoSingleton<BlockManager>.Instance.m_pieceAddedCallback -= PieceAdded;
        }
    }

    public void PieceAdded(BlockPiece p)
    {
        counter++;
        // The counter keeps rising, so every later piece also passes this test; with numComplete
        // at 0 or 1 the first piece completes.
        if(counter >= numComplete)
        {
            CompleteTutorial();
        }
    }
}
