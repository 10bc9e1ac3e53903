/*
 * Uses the current score from the in-game view model as goal progress. Start sets the target once:
 * it stops early when no level is selected, and during a quest it takes the quest's score target.
 * Otherwise it uses the level's first star value. When that value is negative, it fills all three
 * star thresholds from m_target instead, e.g. 2000 gives 2000, 2500 and 3000. Serialization stores
 * the target, then the name.
 */
using System;

public class GoalScore : Goal
{
	public GoalScore()
	{
	}

	public override bool CheckGoal()
	{
		m_context.CurrentVal = MonoSingleton<InGameViewModel>.Instance.Context.ScoreInfo.Score;
		return m_context.IsComplete;
	}

	protected override void Start()
	{
		base.Start();
		EZData.Collection<LevelContext> levelCollection = SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection;
		// Without a selected level the context keeps whatever target it already had, since
		// TargetVal is not set.
		if (!levelCollection.HasSelection)
		{
			return;
		}
		if (AutoCreatedSingleton<SocialGateManager>.Instance.m_context.IsDoingQuest)
		{
			m_target = AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GateCollection.SelectedItem.QuestCollection.SelectedItem.ScoreTarget;
		}
		else
		{
			LevelContext selectedItem = SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection.SelectedItem;
			int star = selectedItem.Star1;
			if (star < 0)
			{
				// A negative Star1 is read as unset, so this goal's target seeds the level's
				// thresholds.
				selectedItem.Star1 = m_target;
				selectedItem.Star2 = m_target + 500;
				selectedItem.Star3 = m_target + 1000;
			}
			else
			{
				m_target = star;
			}
		}
		m_context.TargetVal = m_target;
	}

	protected override void SetGoalType()
	{
		m_context.GoalType_InCode = GoalContext.eGoalType.SCORE;
	}

	public GoalScore(UIntPtr dummy)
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
