using UnityEngine;

/// <summary>
/// Fairly simple component, reduces the weight of a block's neighbor
/// slightly after it takes in some weight. This could be improved by
/// separating this inherently, we are assuming that ALL will need to have
/// this distribution type.
/// </summary>
public class ReduceNeighborWeight : MonoBehaviour
{
	public float amount = 0f;
	
	/// <summary>
	/// Reduces neighboring blocks per one using the passed in bp.
	/// </summary>
	/// <param name="bp">The weight taking block.</param>
	public void PostWeightDistribution(BlockPiece bp)
	{
		IndexedHashSet<Block> adjBlocks = bp.CheckForAdjacentBlocks();
		for (int l_i = 0; l_i < adjBlocks.Count; ++l_i)
		{
			Block adjBlock = adjBlocks.GetItemAtIndex(l_i);
			// Every adjacent block loses the same fixed amount, with the result clamped at zero.
			adjBlock.m_gridInfo.m_weight -= amount;
			if (adjBlock.m_gridInfo.m_weight < 0.0f)
			{
				adjBlock.m_gridInfo.m_weight = 0.0f;
			}
			
			// Each touched neighbour is marked as a support boost even if its weight was already
			// zero.
			adjBlock.BoostType = BoostContext.eBoostType.BLOCK_SUPPORT;
		}
	}
}
