/*
 * Uses the number of a given special piece on the board as goal progress. CheckGoal asks
 * BlockManager to count pieces of m_piecePrefab. SetGoalType also takes the goal's sprite name
 * from that prefab, so the prefab must be set by then. Serialization writes the target, the name
 * and then the prefab reference. RemapPPtrs swaps that reference for its replacement instance.
 */
using System;

public class GoalPieceCount : Goal
{
	public SpecialPiece m_piecePrefab;

	public GoalPieceCount()
	{
	}

	public override bool CheckGoal()
	{
		m_context.CurrentVal = MonoSingleton<BlockManager>.Instance.CountSpecialPiece(m_piecePrefab);
		return m_context.IsComplete;
	}

	protected override void SetGoalType()
	{
		m_context.GoalType_InCode = GoalContext.eGoalType.PIECE_COUNT;
		m_context.SpriteName = m_piecePrefab.GetSpriteName();
	}

	public GoalPieceCount(UIntPtr dummy)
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
		UnityEngine.Serialization.SerializedStateWriter.Instance.WriteUnityEngineObject(m_piecePrefab);
	}

	public override void Unity_Deserialize()
	{
		m_target = UnityEngine.Serialization.SerializedStateReader.Instance.ReadInt32();
		m_name = new LocalizedString();
		m_name.Unity_Deserialize();
		m_piecePrefab = UnityEngine.Serialization.SerializedStateReader.Instance.ReadUnityEngineObject() as SpecialPiece;
	}

	public override void Unity_RemapPPtrs()
	{
		if (m_name != null)
		{
			m_name.Unity_RemapPPtrs();
		}
		if (m_piecePrefab != null)
		{
			m_piecePrefab = UnityEngine.Serialization.PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(m_piecePrefab) as SpecialPiece;
		}
	}
}
