using UnityEngine;

/// <summary>
/// A level's fail condition: it counts down an allowance (time, lost pieces or broken blocks)
/// shown on the HUD, and the level is lost when it runs out. What is left of it at a win is
/// scored. A bought continue adds m_failBoostAmount to it.
/// </summary>
[RequireComponent(typeof(JALVANEXResetable))]
public class FailBase : MonoBehaviour, JALVANEXNotifyReset
{
    public int m_amount;

    public int m_failBoostAmount;

    private bool m_hasTakenFirstMove;

    public bool HasTakenFirstMove
    {
        get { return m_hasTakenFirstMove; }
    }

    protected InGameContext HUD
    {
        get { return MonoSingleton<InGameViewModel>.Instance.Context; }
    }

    protected virtual void Start()
    {
        BlockManager bm = MonoSingleton<BlockManager>.Instance;
        bm.FailCond = this;
        bm.m_pieceGrabbedCallback += OnPlayerMove;
        bm.m_pieceAddedCallback += OnPlayerMove;
        OnReset();
    }

    public virtual void OnReset()
    {
        m_hasTakenFirstMove = false;
    }

    /// <summary>
    /// A piece taken or set by the player; the throne and the level's own stones are not moves.
    /// The first move costs a life, which a win gives back.
    /// </summary>
    private void OnPlayerMove(BlockPiece p)
    {
        if (!(p is ThronePiece) && p.m_blocks != null)
        {
            if (!m_hasTakenFirstMove)
            {
                AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.LoseLife();
            }
            m_hasTakenFirstMove = true;
        }
    }

    /// <summary>Adds the bought allowance; the level then resumes.</summary>
    public virtual void ApplyFailBoost()
    {
    }

    /// <summary>Ends the level as lost, once, whatever the cause.</summary>
    public static void ExternalLose()
    {
        BlockManager bm = MonoSingleton<BlockManager>.Instance;
        if (bm.m_state != BlockManager.eState.PLAYING)
        {
            return;
        }
        bm.m_state = BlockManager.eState.LOST;
        // Slow motion stops as at a win (lost, it gives its charge back); a grid boost still
        // aiming is put away.
        if (SlowMo.s_cancelSlowMo != null)
        {
            SlowMo.s_cancelSlowMo();
        }
        SingletonResource<BoostRegistry>.Instance.ClearInGameBoostActivation(true);
        if (MonoSingleton<ViewModel>.Exists() && MonoSingleton<ViewModel>.Instance.Context.m_LevelFailedDelegate != null)
        {
            MonoSingleton<ViewModel>.Instance.Context.m_LevelFailedDelegate();
        }
    }
}
