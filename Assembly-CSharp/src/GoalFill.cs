/*
 * Turns a list of grid cells into a fill goal and tracks how many of them are filled. AddArea sets
 * the target to the number of cells and builds a "CastleFill" root under the play panel. Under
 * that root it puts an inside marker on each cell and border pieces along the area's outline.
 * CheckGoal looks up the same cells in BlockManager's set of filled hashes, hides the markers of
 * filled cells and stores the filled count as current progress. Both methods key a cell as x + y *
 * m_gridSizeX, so markers and filled hashes line up. Serialization stores the target and then the
 * name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoalFill : Goal
{
	/// <summary>
	/// Target cells in grid units; AddArea replaces this list and CheckGoal walks it on every
	/// check.
	/// </summary>
	private List<Vector2> m_fillTargetArea = new List<Vector2>();

	/// <summary>
	/// Inside markers keyed x + y * m_gridSizeX, e.g. cell (3,2) on a 10-wide grid is key 23. An
	/// area that lists one cell twice makes Add throw on the repeated key.
	/// </summary>
	private Dictionary<int, GameObject> m_fillInside = new Dictionary<int, GameObject>();

	/// <summary>
	/// Border pieces are children of m_fillRoot, so destroying the root removes them with it.
	/// </summary>
	private List<GameObject> m_fillBorder = new List<GameObject>();

	public GoalFill()
	{
	}

	private GameObject m_fillRoot;

	/// <summary>
	/// Takes the list itself, not a copy, and sorts it in place below, so the caller's list is
	/// reordered. Each call makes a new "CastleFill" root in place of the last one.
	/// </summary>
	public void AddArea(List<Vector2> area)
	{
		// Unity's Destroy also takes the old markers and borders under the root, so repeated calls
		// don't stack visuals.
		if (m_fillRoot != null)
		{
			UnityEngine.Object.Destroy(m_fillRoot);
		}
		m_fillTargetArea = area;
		// The target is the number of cells, so full progress means every listed cell counts as
		// filled in CheckGoal.
		m_context.TargetVal = m_fillTargetArea.Count;
		m_fillInside.Clear();
		m_fillBorder.Clear();
		GameObject fillRoot = new GameObject("CastleFill");
		m_fillRoot = fillRoot;
		fillRoot.transform.parent = MonoSingleton<BlockManager>.Instance.m_playPanel.transform;
		fillRoot.transform.localPosition = Vector3.back * 20f;
		fillRoot.transform.localScale = Vector3.one;
		fillRoot.layer = LayerMask.NameToLayer("Play");
		fillRoot.AddComponent<UIPanel>();
		if (MonoSingleton<BlockManager>.Instance.m_goalFillInsidePrefab != null)
		{
			for (int i = 0; i < area.Count; i++)
			{
				// Cell centre in panel space: LeftX + (x + 0.5) * blockSize. With LeftX -200 and
				// blockSize 40, x = 3 gives -200 + 3.5 * 40 = -60.
				Vector3 localPosition = new Vector3(MonoSingleton<BlockManager>.Instance.LeftX + (area[i].x + 0.5f) * MonoSingleton<BlockManager>.Instance.m_blockSize, MonoSingleton<BlockManager>.Instance.BottomY + (area[i].y + 0.5f) * MonoSingleton<BlockManager>.Instance.m_blockSize);
				GameObject inside = UnityEngine.Object.Instantiate(MonoSingleton<BlockManager>.Instance.m_goalFillInsidePrefab, Vector3.zero, Quaternion.identity) as GameObject;
				inside.transform.parent = fillRoot.transform;
				inside.transform.localPosition = localPosition;
				inside.transform.localScale = new Vector3(35f, 35f, 1f);
				int key = Mathf.RoundToInt(area[i].x) + Mathf.RoundToInt(area[i].y) * MonoSingleton<BlockManager>.Instance.m_gridSizeX;
				m_fillInside.Add(key, inside);
			}
		}
		// With no border prefab this returns before the sorts, so the caller's list keeps its
		// order in that case.
		if (MonoSingleton<BlockManager>.Instance.m_goalFillBorderPrefab == null)
		{
			return;
		}
		// Orders by x, then by y, so each column's cells are consecutive in rising y. A vertical
		// run breaks wherever the next cell is not directly above.
		area.Sort((Vector2 lhs, Vector2 rhs) => (lhs.x.CompareTo(rhs.x) == 0) ? lhs.y.CompareTo(rhs.y) : lhs.x.CompareTo(rhs.x));
		int prevX = -1;
		int prevY = -1;
		int nextX = -1;
		int nextY = -1;
		for (int j = 0; j < area.Count; j++)
		{
			bool linkedPrev;
			int curX;
			int curY;
			if (j > 0)
			{
				// The current cell is last iteration's "next", which was area[j] rounded.
				curX = nextX;
				curY = nextY;
				// The previous cell is linked only when it sits directly below in the same column.
				linkedPrev = curY == prevY + 1 && curX == prevX;
			}
			else
			{
				curX = Mathf.RoundToInt(area[j].x);
				curY = Mathf.RoundToInt(area[j].y);
				linkedPrev = false;
			}
			bool linkedNext;
			if (j < area.Count - 1)
			{
				nextX = Mathf.RoundToInt(area[j + 1].x);
				nextY = Mathf.RoundToInt(area[j + 1].y);
				linkedNext = curY + 1 == nextY && curX == nextX;
			}
			else
			{
				linkedNext = false;
			}
			// A cell gets a top piece when nothing is directly above it and a bottom piece when
			// nothing is directly below. For column x = 2 with cells y = 4, 5, 7: y = 4 gets a
			// bottom piece, y = 5 a top piece, and y = 7 both.
			if (!linkedNext || !linkedPrev)
			{
				Vector3 borderPosition = new Vector3(MonoSingleton<BlockManager>.Instance.LeftX + (area[j].x + 0.5f) * MonoSingleton<BlockManager>.Instance.m_blockSize, MonoSingleton<BlockManager>.Instance.BottomY + (area[j].y + 0.5f) * MonoSingleton<BlockManager>.Instance.m_blockSize, -5f);
				if (!linkedNext)
				{
					GameObject topBorder = UnityEngine.Object.Instantiate(MonoSingleton<BlockManager>.Instance.m_goalFillBorderPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					topBorder.transform.parent = fillRoot.transform;
					topBorder.transform.localPosition = borderPosition;
					topBorder.transform.localScale = Vector3.one;
					m_fillBorder.Add(topBorder);
				}
				if (!linkedPrev)
				{
					// Turning the same prefab 180 degrees makes it face the opposite side from the
					// top piece.
					GameObject bottomBorder = UnityEngine.Object.Instantiate(MonoSingleton<BlockManager>.Instance.m_goalFillBorderPrefab, Vector3.zero, Quaternion.Euler(0f, 0f, 180f)) as GameObject;
					bottomBorder.transform.parent = fillRoot.transform;
					bottomBorder.transform.localPosition = borderPosition;
					bottomBorder.transform.localScale = Vector3.one;
					m_fillBorder.Add(bottomBorder);
				}
			}
			prevX = Mathf.RoundToInt(area[j].x);
			prevY = Mathf.RoundToInt(area[j].y);
		}
		// Re-sorts by y, then by x, so each row's cells are consecutive in rising x. The
		// horizontal pass then repeats the same edge test along rows.
		area.Sort((Vector2 lhs, Vector2 rhs) => (lhs.y.CompareTo(rhs.y) == 0) ? lhs.x.CompareTo(rhs.x) : lhs.y.CompareTo(rhs.y));
		for (int k = 0; k < area.Count; k++)
		{
			bool linkedPrev;
			int curX;
			int curY;
			if (k > 0)
			{
				curX = nextX;
				curY = nextY;
				// Linked only when the previous cell is immediately to the left in the same row.
				linkedPrev = curY == prevY && curX == prevX + 1;
			}
			else
			{
				curX = Mathf.RoundToInt(area[k].x);
				curY = Mathf.RoundToInt(area[k].y);
				linkedPrev = false;
			}
			bool linkedNext;
			if (k < area.Count - 1)
			{
				nextX = Mathf.RoundToInt(area[k + 1].x);
				nextY = Mathf.RoundToInt(area[k + 1].y);
				linkedNext = curX + 1 == nextX && curY == nextY;
			}
			else
			{
				linkedNext = false;
			}
			if (!linkedNext || !linkedPrev)
			{
				Vector3 borderPosition = new Vector3(MonoSingleton<BlockManager>.Instance.LeftX + (area[k].x + 0.5f) * MonoSingleton<BlockManager>.Instance.m_blockSize, MonoSingleton<BlockManager>.Instance.BottomY + (area[k].y + 0.5f) * MonoSingleton<BlockManager>.Instance.m_blockSize, -5f);
				if (!linkedNext)
				{
					// The same prefab is turned 270 degrees for this side and 90 degrees for the
					// opposite one, so one asset covers all four edges.
					GameObject rightBorder = UnityEngine.Object.Instantiate(MonoSingleton<BlockManager>.Instance.m_goalFillBorderPrefab, Vector3.zero, Quaternion.Euler(0f, 0f, 270f)) as GameObject;
					rightBorder.transform.parent = fillRoot.transform;
					rightBorder.transform.localPosition = borderPosition;
					rightBorder.transform.localScale = Vector3.one;
					m_fillBorder.Add(rightBorder);
				}
				if (!linkedPrev)
				{
					GameObject leftBorder = UnityEngine.Object.Instantiate(MonoSingleton<BlockManager>.Instance.m_goalFillBorderPrefab, Vector3.zero, Quaternion.Euler(0f, 0f, 90f)) as GameObject;
					leftBorder.transform.parent = fillRoot.transform;
					leftBorder.transform.localPosition = borderPosition;
					leftBorder.transform.localScale = Vector3.one;
					m_fillBorder.Add(leftBorder);
				}
			}
			prevX = Mathf.RoundToInt(area[k].x);
			prevY = Mathf.RoundToInt(area[k].y);
		}
	}

	public override bool CheckGoal()
	{
		HashSet<int> filled = MonoSingleton<BlockManager>.Instance.CastleFilledHashes();
		int filledCount = 0;
		for (int i = 0; i < m_fillTargetArea.Count; i++)
		{
			// The key must match both the filled-hash formula and the m_fillInside keys, or
			// markers would not hide.
			int key = Mathf.RoundToInt(m_fillTargetArea[i].x) + Mathf.RoundToInt(m_fillTargetArea[i].y) * MonoSingleton<BlockManager>.Instance.m_gridSizeX;
			bool isFilled = filled.Contains(key);
			if (isFilled)
			{
				filledCount++;
			}
			GameObject inside;
			if (m_fillInside.TryGetValue(key, out inside))
			{
				// Markers are shown again if a cell stops counting as filled, because this runs on
				// every check.
				inside.SetActive(!isFilled);
			}
		}
		m_context.CurrentVal = filledCount;
		return m_context.IsComplete;
	}

	protected override void SetGoalType()
	{
		m_context.GoalType_InCode = GoalContext.eGoalType.FILL;
	}

	public GoalFill(UIntPtr dummy)
		: base(dummy)
	{
	}

	public override void Unity_Serialize()
	{
		UnityEngine.Serialization.SerializedStateWriter.Instance.WriteInt32(m_target);
		// A null name is replaced before writing, so the stream always holds a name entry after
		// the target.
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
		// Reads in the same order Unity_Serialize writes: target, then name.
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
