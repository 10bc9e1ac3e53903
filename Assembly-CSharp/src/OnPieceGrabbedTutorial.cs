/*
 * Completes the tutorial when a matching piece is grabbed. The subscription to the block manager's
 * grab callback is deferred until the manager exists and is removed on disable.
 */
using System.Collections;
using UnityEngine;

public class OnPieceGrabbedTutorial : TutorialBasic
{
    public BlockPiece m_type;
    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(WaitBlockManager());
    }

    IEnumerator WaitBlockManager()
    {
        while (!MonoSingleton<BlockManager>.Exists())
        {
            yield return null;
        }
        MonoSingleton<BlockManager>.Instance.m_pieceGrabbedCallback += OnPieceGrabbed;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (MonoSingleton<BlockManager>.Exists())
        {
            MonoSingleton<BlockManager>.Instance.m_pieceGrabbedCallback -= OnPieceGrabbed;
        }
    }

    public void OnPieceGrabbed(BlockPiece p)
    {
        // A null m_type accepts any piece; otherwise the grabbed piece must have the same sprite
        // name as m_type.
        if(m_type == null || m_type.GetSpriteName() == p.GetSpriteName())
        {
            CompleteTutorial();
        }
    }
}
