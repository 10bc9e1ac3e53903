using System;
using UnityEngine;

/// <summary>
/// A level goal placed in the level scene. It registers itself with the BlockManager, which checks
/// it after every placement; the level is won when every goal holds. m_context carries what the
/// HUD shows of it.
/// </summary>
public class Goal : MonoBehaviour
{
	public int m_target;

	public LocalizedString m_name;

	public GoalContext m_context = new GoalContext();

	public Goal()
	{
	}

	public Goal(UIntPtr dummy)
		: base(dummy)
	{
	}

	public GoalContext.eGoalType GoalType
	{
		get { return m_context.GoalType_InCode; }
	}

	public bool IsComplete
	{
		get { return m_context.IsComplete; }
	}

	protected virtual void Awake()
	{
		SetGoalType();
		m_context.TargetVal = m_target;
		if (m_name != null)
		{
			m_context.Name = m_name;
		}
		MonoSingleton<BlockManager>.Instance.AddGoal(this);
	}

	protected virtual void Start()
	{
	}

	/// <summary>
	/// Updates CurrentVal from the board and tells whether the goal holds.
	/// </summary>
	public virtual bool CheckGoal()
	{
		return m_context.IsComplete;
	}

	protected virtual void SetGoalType()
	{
	}
}
