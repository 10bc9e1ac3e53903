/*
 * Counts how often a fixed arrangement of pieces, a construct, appears on the board. The construct
 * is three parallel lists: a prefab, a grid offset and a rotation per member. CheckGoal gets
 * placed pieces from BlockManager, indexed by grid hash and grouped by block ID. It then anchors
 * on each piece of the rarest member type, and CheckMatch looks for every other member at its
 * offset relative to that anchor. Each success becomes a FullMatch holding the sorted grid hashes
 * of its pieces. The number of matches becomes current progress, and listeners hear of each
 * change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoalMatchConstruct : Goal
{
	/// <summary>
	/// Called by CheckGoal with the goal, the old count and the new count, only when the count
	/// changes and before CurrentVal is updated.
	/// </summary>
	public static Action<GoalMatchConstruct, int, int> s_onGoalMatchConstructUpdate;

	public int m_score;

	/// <summary>
	/// Index i here, in m_pieceOffsets and in m_pieceRotations describes the same member, so the
	/// three lists must stay the same length and order.
	/// </summary>
	public List<BlockPiece> m_piecePrefabs;

	public List<Vector2> m_pieceOffsets;

	/// <summary>
	/// Compared exactly against the piece's z angle rounded to whole degrees, as found by
	/// BlockManager.
	/// </summary>
	public List<int> m_pieceRotations;

	public GoalMatchConstruct()
	{
	}

	public override bool CheckGoal()
	{
		Dictionary<string, List<PieceMatch>> matchDict;
		Dictionary<int, PieceMatch> pieceLocations;
		MonoSingleton<BlockManager>.Instance.GetSpecialPieceLocations(out pieceLocations, out matchDict);
		HashSet<FullMatch> constructs = GetConstructs(matchDict, pieceLocations);
		// A null result means some member type has no placed pieces at all, which counts as zero
		// constructs.
		int count = ((constructs != null) ? constructs.Count : 0);
		if (m_context.CurrentVal != count)
		{
			if (s_onGoalMatchConstructUpdate != null)
			{
				s_onGoalMatchConstructUpdate(this, m_context.CurrentVal, count);
			}
			m_context.CurrentVal = count;
		}
		return m_context.IsComplete;
	}

	public HashSet<FullMatch> GetConstructsForPiece(Dictionary<string, List<PieceMatch>> matchDict, Dictionary<int, PieceMatch> pieceLocations, BlockPiece p)
	{
		// A piece can fill more than one slot when the construct uses its type more than once, so
		// each matching slot is tried as the anchor.
		List<int> indices = new List<int>();
		for (int i = 0; i < m_piecePrefabs.Count; i++)
		{
			if (p.BlockStringID == m_piecePrefabs[i].BlockStringID)
			{
				indices.Add(i);
			}
		}
		if (indices.Count == 0)
		{
			return null;
		}
		// Used only as a gate: the construct needs every member type on the board before any match
		// is possible.
		GetMinIdForMatchConstruct(matchDict, out var minIndex, out var minID);
		if (minIndex < 0)
		{
			return null;
		}
		PieceMatch pieceMatch = default(PieceMatch);
		pieceMatch.piece = p;
		pieceMatch.blockPieceID = p.BlockStringID;
		// eulerAngles gives 0 to 360, so a piece turned -90 degrees is read as 270.
		pieceMatch.rotation = Mathf.RoundToInt(p.transform.localRotation.eulerAngles.z);
		MonoSingleton<BlockManager>.Instance.ClampToGrid(p.AdjLocalPosition, out pieceMatch.gridX, out pieceMatch.gridY);
		HashSet<FullMatch> result = new HashSet<FullMatch>();
		List<int> hashes = new List<int>();
		for (int j = 0; j < indices.Count; j++)
		{
			// On success the list is handed to the FullMatch and a new one is started; on failure
			// it is cleared, because CheckMatch adds hashes even when it fails.
			if (CheckMatch(pieceMatch, pieceLocations, indices[j], ref hashes))
			{
				// Sorting makes the same construct give the same hash list whichever member was
				// the anchor, which the element-by-element FullMatch equality needs.
				hashes.Sort();
				FullMatch item = default(FullMatch);
				item.pieceHashes = hashes;
				result.Add(item);
				hashes = new List<int>();
			}
			else
			{
				hashes.Clear();
			}
		}
		return result;
	}

	public HashSet<FullMatch> GetConstructs(Dictionary<string, List<PieceMatch>> matchDict, Dictionary<int, PieceMatch> pieceLocations)
	{
		GetMinIdForMatchConstruct(matchDict, out var minIndex, out var minID);
		if (minIndex < 0)
		{
			return null;
		}
		// Anchoring on the type with the fewest placed pieces keeps the number of CheckMatch calls
		// lowest.
		List<PieceMatch> candidates = matchDict[minID];
		HashSet<FullMatch> result = new HashSet<FullMatch>();
		List<int> hashes = new List<int>();
		for (int i = 0; i < candidates.Count; i++)
		{
			if (CheckMatch(candidates[i], pieceLocations, minIndex, ref hashes))
			{
				hashes.Sort();
				FullMatch item = default(FullMatch);
				item.pieceHashes = hashes;
				result.Add(item);
				hashes = new List<int>();
			}
			else
			{
				hashes.Clear();
			}
		}
		return result;
	}

	private bool CheckMatch(PieceMatch pm, Dictionary<int, PieceMatch> pieceLocations, int index, ref List<int> fullMatchPieces)
	{
		// Each member's expected cell is its offset minus the anchor's offset plus the anchor's
		// cell. With offsets (0,0), (1,0) and (0,1) and anchor index 1 at (5,3), member 0 is
		// sought at (4,3) and member 2 at (4,4).
		Vector2 origin = m_pieceOffsets[index];
		bool matched = true;
		// The anchor's hash goes in first, so a full match lists every member's cell.
		fullMatchPieces.Add(pm.GetGridHash());
		for (int i = 0; i < m_pieceOffsets.Count; i++)
		{
			if (i == index)
			{
				continue;
			}
			Vector2 target = m_pieceOffsets[i] - origin + new Vector2(pm.gridX, pm.gridY);
			// A member matches only if a piece sits on that cell with the same block ID and
			// exactly the listed rotation; the first miss ends the search.
			if (pieceLocations.TryGetValue(PieceMatch.GetGridHash(Mathf.RoundToInt(target.x), Mathf.RoundToInt(target.y)), out var found) && found.blockPieceID == m_piecePrefabs[i].BlockStringID && found.rotation == m_pieceRotations[i])
			{
				fullMatchPieces.Add(found.GetGridHash());
				continue;
			}
			matched = false;
			break;
		}
		return matched;
	}

	public void GetMinIdForMatchConstruct(Dictionary<string, List<PieceMatch>> matches, out int minIndex, out string minID)
	{
		// If any member type is missing from matches, the result resets to -1 and an empty ID and
		// the loop stops. An empty prefab list also leaves -1.
		int minCount = int.MaxValue;
		minIndex = -1;
		minID = string.Empty;
		for (int i = 0; i < m_piecePrefabs.Count; i++)
		{
			string blockStringID = m_piecePrefabs[i].BlockStringID;
			if (matches.TryGetValue(blockStringID, out var list))
			{
				if (list.Count < minCount)
				{
					minCount = list.Count;
					minID = blockStringID;
					minIndex = i;
				}
				continue;
			}
			minIndex = -1;
			minID = string.Empty;
			break;
		}
	}

	protected override void SetGoalType()
	{
		m_context.GoalType_InCode = GoalContext.eGoalType.MATCH_CONSTRUCT;
	}

	protected override void Start()
	{
		base.Start();
		// Runs after the base Start, so the construct collection is built once the goal is set up.
		m_context.BuildConstructCollection(this);
	}

	public GoalMatchConstruct(UIntPtr dummy)
		: base(dummy)
	{
	}

	public override void Unity_Deserialize()
	{
		m_target = UnityEngine.Serialization.SerializedStateReader.Instance.ReadInt32();
		m_name = new LocalizedString();
		m_name.Unity_Deserialize();
		// The stream order is target, name, score, then three count-prefixed lists of prefabs,
		// offsets and rotations.
		m_score = UnityEngine.Serialization.SerializedStateReader.Instance.ReadInt32();
		int count = UnityEngine.Serialization.SerializedStateReader.Instance.ReadInt32();
		m_piecePrefabs = new List<BlockPiece>(count);
		for (int i = 0; i < count; i++)
		{
			m_piecePrefabs.Add(UnityEngine.Serialization.SerializedStateReader.Instance.ReadUnityEngineObject() as BlockPiece);
		}
		count = UnityEngine.Serialization.SerializedStateReader.Instance.ReadInt32();
		m_pieceOffsets = new List<Vector2>(count);
		for (int j = 0; j < count; j++)
		{
			Vector2 offset = new Vector2();
			offset.Unity_Deserialize();
			m_pieceOffsets.Add(offset);
		}
		count = UnityEngine.Serialization.SerializedStateReader.Instance.ReadInt32();
		m_pieceRotations = new List<int>(count);
		for (int k = 0; k < count; k++)
		{
			m_pieceRotations.Add(UnityEngine.Serialization.SerializedStateReader.Instance.ReadInt32());
		}
	}

	/// <summary>
	/// One placed piece: its grid cell, rotation in whole degrees, block ID and the piece itself.
	/// </summary>
	public struct PieceMatch
	{
		public int gridX;

		public int gridY;

		public int rotation;

		public string blockPieceID;

		public BlockPiece piece;

		public int GetGridHash()
		{
			return GetGridHash(gridX, gridY);
		}

		public override string ToString()
		{
			return string.Concat(blockPieceID, ": (", gridX, ",", gridY, ") @", rotation);
		}

		/// <summary>
		/// Hash is y * gridSizeX + x, e.g. (4,3) on a 10-wide grid is 34. It is distinct for every
		/// cell with x from 0 to width - 1.
		/// </summary>
		public static int GetGridHash(int x, int y)
		{
			int gridSizeX = MonoSingleton<BlockManager>.Instance.m_gridSizeX;
			return y * gridSizeX + x;
		}
	}

	/// <summary>
	/// A found construct as the sorted grid hashes of its pieces.
	/// </summary>
	public struct FullMatch
	{
		public List<int> pieceHashes;

		public override bool Equals(object obj)
		{
			if (!(obj is FullMatch))
			{
				return false;
			}
			FullMatch a = (FullMatch)obj;
			return Equals(this, a);
		}

		/// <summary>
		/// Two null lists are equal, one null is not, and lists of different length are not.
		/// Otherwise the hashes are compared position by position, which is why the lists are
		/// sorted first.
		/// </summary>
		public static bool Equals(FullMatch a, FullMatch b)
		{
			if (a.pieceHashes == null && b.pieceHashes == null)
			{
				return true;
			}
			if ((a.pieceHashes == null) ^ (b.pieceHashes == null))
			{
				return false;
			}
			if (a.pieceHashes != null && b.pieceHashes != null && a.pieceHashes.Count != b.pieceHashes.Count)
			{
				return false;
			}
			for (int i = 0; i < a.pieceHashes.Count; i++)
			{
				if (a.pieceHashes[i] != b.pieceHashes[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
