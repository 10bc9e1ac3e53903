/// <summary>
/// Goal met when the castle holds the target number of blocks.
/// </summary>
public class GoalBlockCount : Goal
{
	public override bool CheckGoal()
	{
		m_context.CurrentVal = MonoSingleton<BlockManager>.Instance.CountBlocks();
		return m_context.IsComplete;
	}

	protected override void SetGoalType()
	{
		m_context.GoalType_InCode = GoalContext.eGoalType.BLOCK_COUNT;
	}
}
