using UnityEngine;

/// <summary>
/// Spreads the piece's total weight evenly over its blocks.
/// </summary>
public class EvenWeightDist : MonoBehaviour
{
	/// <summary>
	/// Called when weight has been distributed.
	/// </summary>
	public void PostWeightDistribution(BlockPiece bp)
	{
		float totalWeight = 0.0f;
		// Without a blocks array, scaffold children are used instead.
		if (bp.m_blocks == null)
		{
			ScaffoldBlock[] scaffoldBlocks = bp.gameObject.GetComponentsInChildren<ScaffoldBlock>();
			int slen = scaffoldBlocks.Length;
			for (int s = 0; s < slen; ++s)
			{
				Block block = scaffoldBlocks[s];
				if (block != null)
				{
					totalWeight += block.m_gridInfo.m_weight;
				}
			}
			
			for (int s = 0; s < slen; ++s)
			{
				Block block = scaffoldBlocks[s];
				if (block != null)
				{
					// Dividing by the full count includes null entries. For example, weights 2 and
					// 4 give 3 each. With no scaffold blocks the loop does not run.
					block.m_gridInfo.m_weight = totalWeight / slen;
				}
			}
		}
		else
		{
			int len = bp.m_blocks.Length;
			int count = 0;
			for (int i = 0; i < len; ++i)
			{
				Block block = bp.GetBlockAt(i);
				if (block != null)
				{
					totalWeight += block.m_gridInfo.m_weight;
					++count;
				}
			}
			
			for (int i = 0; i < len; ++i)
			{
				Block block = bp.GetBlockAt(i);
				if (block != null)
				{
					// Every block gets the average over the blocks still there, e.g. weights 1, 2
					// and 3 become 2 each, also beside an empty slot.
					block.m_gridInfo.m_weight = totalWeight / count;
				}
			}
		}
	}
}
