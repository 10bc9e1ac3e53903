/*
 * Tracks castle height as goal progress. CheckGoal copies BlockManager's castle height into the
 * context and returns the context's completion flag. Serialization stores the target, then the
 * name, writing a fresh name when none is set.
 */
using System;

public class GoalHeight : Goal
{
	public GoalHeight()
	{
	}

	public override bool CheckGoal()
	{
		m_context.CurrentVal = MonoSingleton<BlockManager>.Instance.CastleHeight();
		return m_context.IsComplete;
	}

	protected override void SetGoalType()
	{
		m_context.GoalType_InCode = GoalContext.eGoalType.HEIGHT;
	}

	public GoalHeight(UIntPtr dummy)
		: base(dummy)
	{
	}

	public override void Unity_Serialize()
	{
		UnityEngine.Serialization.SerializedStateWriter.Instance.WriteInt32(m_target);
		if (m_name == null)
		{
			m_name = new LocalizedString();
			m_name.Unity_Serialize();
		}
		else
		{
			m_name.Unity_Serialize();
		}
	}

	public override void Unity_Deserialize()
	{
		m_target = UnityEngine.Serialization.SerializedStateReader.Instance.ReadInt32();
		m_name = new LocalizedString();
		m_name.Unity_Deserialize();
	}

	public override void Unity_RemapPPtrs()
	{
		if (m_name != null)
		{
			m_name.Unity_RemapPPtrs();
		}
	}
}
