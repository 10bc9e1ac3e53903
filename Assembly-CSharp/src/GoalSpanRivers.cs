/*
 * Uses the number of rivers spanned as goal progress, measured against a target that BlockManager
 * counts. Start launches CountRivers, which waits one frame and then sets the target to the number
 * of rivers to span. CheckGoal passes the current target into the span count. Serialization stores
 * the target, then the name.
 */
using System;
using System.Collections;

public class GoalSpanRivers : Goal
{
	public GoalSpanRivers()
	{
	}

	public override bool CheckGoal()
	{
		m_context.CurrentVal = MonoSingleton<BlockManager>.Instance.CountRiversSpanned(m_context.TargetVal);
		return m_context.IsComplete;
	}

	protected override void SetGoalType()
	{
		m_context.GoalType_InCode = GoalContext.eGoalType.SPAN_RIVERS;
	}

	protected override void Start()
	{
		base.Start();
		StartCoroutine(CountRivers());
	}

	private IEnumerator CountRivers()
	{
		// The wait happens before BlockManager is asked for the river count.
		yield return 0;
		m_context.TargetVal = MonoSingleton<BlockManager>.Instance.CountRiversToSpan();
	}

	public GoalSpanRivers(UIntPtr dummy)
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
