/*
 * Singleton that, on first lookup, clones each prefab in m_boosts under itself and indexes the
 * clones by boost type in m_boosts order. Lookups go by type or by prefab reference, and merging
 * and deactivation walk the clones by index.
 */
using UnityEngine;

public class BoostRegistry : SingletonResource<BoostRegistry>
{
	public Boost[] m_boosts;

	private IndexedDictionary<BoostContext.eBoostType, Boost> m_boostDictionary;
	
	/// <summary>
	/// Maps a prefab to its clone by position, since the i-th insertion came from m_boosts[i]; a
	/// prefab not in the array gives null.
	/// </summary>
	public Boost GetBoost(Boost b)
	{
		InitBoostDict();
		
		for (int i = 0; i < m_boosts.Length; i++)
		{
			if (b == m_boosts[i])
			{
				return m_boostDictionary.GetPairAtIndex(i).Value;
			}
		}
		
		return null;
	}

	public Boost GetBoost(BoostContext.eBoostType type)
	{
		InitBoostDict();

		Boost boost;
		if (m_boostDictionary.TryGetValue(type, out boost))
		{
			return boost;
		}
		
		return null;
	}
	
	/// <summary>
	/// Builds the index only once; GetBoostType reads the context that each clone's Awake created.
	/// </summary>
	public void InitBoostDict()
	{
		if (m_boostDictionary == null)
		{
			m_boostDictionary = new IndexedDictionary<BoostContext.eBoostType, Boost>(true);

			for (int i = 0; i < m_boosts.Length; i++)
			{
				Boost b = Instantiate(m_boosts[i]) as Boost;
				b.transform.parent = transform;
				m_boostDictionary.Add(b.GetBoostType(), b);
			}
		}
	}
	
	public void MergeData(EvvolorNode liveNode, EvvolorNode localNode)
	{
		//for each boost, let it take the higher value between EVVOLOR and local device
		for (int i = 0; i < m_boosts.Length; i++)
		{
			m_boostDictionary.GetPairAtIndex(i).Value.MergeData(liveNode,localNode);
		}
	}
	
	/// <summary>
	/// With onlyGrid set, only grid boosts are deactivated; boosts that are not in-game boosts are
	/// skipped.
	/// </summary>
	public void ClearInGameBoostActivation(bool onlyGrid = false)
	{
		for (int i = 0; i < m_boosts.Length; i++)
		{
			InGameBoost b = m_boostDictionary.GetPairAtIndex(i).Value as InGameBoost;
			if (b != null) {
				if (!onlyGrid || b is InGameGridBoost) {
                    b.DeactivateInGameBoost();
				}
			}
		}
	}
}
