/// <summary>
/// The level is lost when m_amount pieces have been lost in the water.
/// </summary>
public class FailPieceCount : FailBase
{
    public override void OnReset()
    {
        base.OnReset();
        HUD.FailCondition_InCode = InGameContext.eFailCondition.PIECES;
        HUD.PieceCount = m_amount;
    }

    public void AddPiece(BlockPiece p)
    {
        if (MonoSingleton<BlockManager>.Instance.m_state != BlockManager.eState.PLAYING)
        {
            return;
        }
        HUD.PieceCount--;
        if (HUD.PieceCount <= 0)
        {
            ExternalLose();
        }
    }

    public override void ApplyFailBoost()
    {
        HUD.PieceCount += m_failBoostAmount;
    }
}
