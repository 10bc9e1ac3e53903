using UnityEngine;

[System.Serializable]
public class MapArea : MonoBehaviour
{
	public int m_areaNum;

	private bool m_isUnlocked = false;

	public GameObject m_lockSprite;



	// Use this for initialization
	private void Start ()
	{
		ViewModel.Instance.Context.m_onResetInfo += RefreshAreaInfo;
		// An area open already when the map is built is no news.
		m_isUnlocked = !CheckAreaLocked();
		// Delayed slightly so the refresh runs after other map objects have finished their own
		// startup.
		Invoke("RefreshAreaInfo", 0.05f);
	}

	private void OnDestroy()
	{
		if (ViewModel.Exists())
		{
			ViewModel.Instance.Context.m_onResetInfo -= RefreshAreaInfo;
		}
	}

	public void RefreshAreaInfo()
	{
		if (m_lockSprite != null)
			m_lockSprite.SetActive(CheckAreaLocked());
		// An area that opens is a new kingdom on the player's wall.
		if (!m_isUnlocked && !CheckAreaLocked())
		{
			m_isUnlocked = true;
			UCWallPosts.PostForUnlockKingdom(m_areaNum + 1);
		}
	}


	/// <summary>
	/// An area is locked only while none of its child levels is at or below the max unlocked level;
	/// an area with no levels stays locked.
	/// </summary>
	public bool CheckAreaLocked()
	{
		bool isLocked = true;
		MapLevel[] levels = GetComponentsInChildren<MapLevel>();
		
		foreach(MapLevel level in levels)
		{
			if( ViewModel.Instance.Context.LevelsInfo.P_MaxUnlockedLevel >= level.m_levelNum)
			{
				isLocked = false;
				break;
			}
		}

		return isLocked;
	}

	public void AreaUnlockedAnim() {
	}
}
