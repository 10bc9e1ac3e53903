/*
 * Highlights the grid squares that Scaffolding returns around m_gridSquare. Squares are tested
 * against a set of row-major keys, x + y * grid width.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Backdoor/Tutorial/ScaffoldBoostTutorial")]
public class ScaffoldBoostTutorial : InGameGridBoostTutorial
{
	HashSet<int> m_gridSquareHashes = new HashSet<int>();

	protected override bool CheckSquare(int gridX, int gridY)
	{
		return m_gridSquareHashes.Contains(gridX + gridY * MonoSingleton<BlockManager>.Instance.m_gridSizeX);
	}

	protected override void CreateHighlightedSquare(Vector2 gridSquare)
	{
		base.CreateHighlightedSquare(gridSquare - m_gridSquare);
		// Keys use the absolute square, e.g. (3, 2) on a 10-wide grid gives 23, while the
		// highlight is drawn at the offset from m_gridSquare.
		m_gridSquareHashes.Add(Mathf.RoundToInt(gridSquare.x) + Mathf.RoundToInt(gridSquare.y) * MonoSingleton<BlockManager>.Instance.m_gridSizeX);
	}

	protected override Vector2[] HighlightedSquaresArray()
	{
		return Scaffolding.GetGridSquares(Mathf.RoundToInt(m_gridSquare.x), Mathf.RoundToInt(m_gridSquare.y)).ToArray();
	}
}
