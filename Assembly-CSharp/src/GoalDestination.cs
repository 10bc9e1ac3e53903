/*
 * Tracks destination cells and the crown objects placed on them. CheckGoal counts how many
 * destinations hold a castle-part block right now and writes that count into the goal's context,
 * which decides completion.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Goal met when the castle reaches every destination cell of the level; each destination shows
/// a crown until the level is won.
/// </summary>
public class GoalDestination : Goal
{
	private readonly List<Vector2> m_destinations = new List<Vector2>();

	private readonly List<GameObject> m_crowns = new List<GameObject>();

	public void ResetDestinations()
	{
		for (int i = 0; i < m_crowns.Count; i++)
		{
			Destroy(m_crowns[i]);
		}
		m_crowns.Clear();
		m_destinations.Clear();
		m_context.TargetVal = 0;
	}

	public void AddDest(int x, int y, Vector3 localPos)
	{
		m_destinations.Add(new Vector2(x, y));
		m_context.TargetVal = m_destinations.Count;
		BlockManager bm = MonoSingleton<BlockManager>.Instance;
		// A crown is made only when the prefab is set, so m_crowns can be shorter than
		// m_destinations and their indices are not paired.
		if (bm.m_goalDestPrefab != null)
		{
			GameObject crown = Instantiate(bm.m_goalDestPrefab) as GameObject;
			crown.transform.parent = bm.m_playPanel.transform;
			crown.transform.localPosition = localPos;
			crown.transform.localScale = Vector3.one;
			m_crowns.Add(crown);
		}
	}

	public void HideCrowns()
	{
		for (int i = 0; i < m_crowns.Count; i++)
		{
			m_crowns[i].SetActive(false);
		}
	}

	public override bool CheckGoal()
	{
		int reached = 0;
		for (int i = 0; i < m_destinations.Count; i++)
		{
			// Cells are stored as float vectors and cast back to int. With 3 destinations of which
			// 2 hold castle parts, CurrentVal becomes 2 and the goal is not met.
			Block b = MonoSingleton<BlockManager>.Instance.GetBlockAt((int)m_destinations[i].x, (int)m_destinations[i].y);
			if (b != null && b.IsCastlePart)
			{
				reached++;
			}
		}
		m_context.CurrentVal = reached;
		return m_context.IsComplete;
	}

	protected override void SetGoalType()
	{
		m_context.GoalType_InCode = GoalContext.eGoalType.DESTINATION;
	}
}
