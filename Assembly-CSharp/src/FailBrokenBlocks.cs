/*
 * Loses the level once the castle's count of destroyed blocks reaches an allowance, and keeps the
 * HUD's remaining count current each frame while play is running.
 */
using UnityEngine;

/// <summary>
/// The level is lost when m_amount blocks of the castle have broken off.
/// </summary>
public class FailBrokenBlocks : FailBase
{
    private int m_allowance;

    public override void OnReset()
    {
        base.OnReset();
        m_allowance = m_amount;
        HUD.FailCondition_InCode = InGameContext.eFailCondition.BROKEN_BLOCKS;
        HUD.BrokenBlockCount = m_allowance;
    }

    void Update()
    {
        BlockManager bm = MonoSingleton<BlockManager>.Instance;
        if (bm.m_state != BlockManager.eState.PLAYING)
        {
            return;
        }
        int left = m_allowance - bm.DestroyedBlocks;
        HUD.BrokenBlockCount = Mathf.Max(0, left);
        if (left <= 0)
        {
            ExternalLose();
        }
    }

    public override void ApplyFailBoost()
    {
        // A boost restarts the allowance from the blocks destroyed so far. With 7 destroyed and a
        // boost of 3, the allowance becomes 10 and the HUD shows 3.
        m_allowance = MonoSingleton<BlockManager>.Instance.DestroyedBlocks + m_failBoostAmount;
        HUD.BrokenBlockCount = m_failBoostAmount;
    }
}
