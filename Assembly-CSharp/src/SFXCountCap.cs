/*
 * Limits how many sound-effect objects per group can hold a play token at once, and pools spawned
 * copies for reuse. TrySpawnSFX refuses a spawn when its group is full; otherwise it reactivates a
 * pooled copy or instantiates a new one that records its prefab. Each copy takes a token in
 * OnEnable, counted in ms_cappedSFX against ms_caps. When it is disabled or destroyed, it gives
 * the token back and returns to its prefab's pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class SFXCountCap : MonoBehaviour
{
	public enum eCapGroups
	{
		CRACKS,
		FX,
		VO,
		HOWMANY
	}
	public eCapGroups m_capGroup;

	/// <summary>
	/// Holds one count per group, indexed by eCapGroups and shared by every instance.
	/// </summary>
	protected static int[] ms_cappedSFX = new int[(int)eCapGroups.HOWMANY];

	private GameObject m_myPrefab;
	private bool m_bHasToken = false;
	private static Dictionary<GameObject, Stack<GameObject>> ms_sfxCache = new Dictionary<GameObject, Stack<GameObject>>();
	
	/// <summary>
	/// Caps are listed in eCapGroups order: with FX at 6, a seventh holder is refused until one
	/// releases.
	/// </summary>
	private static readonly int[] ms_caps = {3, 6, 1};
	
	public bool HasPermission
	{
		get
		{
			return m_bHasToken;
		}
	}
	
	public static GameObject TrySpawnSFX(GameObject prefab, Vector3 pos, Quaternion rot)
	{
		SFXCountCap script = prefab.GetComponent<SFXCountCap>();
		if( script != null )
		{
			int i = (int)script.m_capGroup;
			// A group is refused once its count reaches its cap. No token is taken here; OnEnable
			// takes it.
			if( ms_cappedSFX[i] >= ms_caps[i] )
			{
				return null;
			}
		}

		GameObject newFx = null;
		if(ms_sfxCache.ContainsKey(prefab))
		{
			Stack<GameObject> s = ms_sfxCache[prefab];
			// Destroyed copies are also pushed, and they compare equal to null, so they are popped
			// and skipped.
			while(s.Count > 0 && newFx == null)
			{
				newFx = s.Pop ();
			}
			
			if(newFx != null)
			{
				newFx.transform.position = pos;
				newFx.transform.rotation = rot;
				newFx.SetActive(true);
				return newFx;
			}
		}
		else
		{
			ms_sfxCache.Add(prefab, new Stack<GameObject>());
		}
		
		newFx = Instantiate(prefab, pos, rot) as GameObject;
		// Only copies that have the component record a prefab, so only they go back to the pool.
		if( script != null )
			newFx.GetComponent<SFXCountCap>().m_myPrefab = prefab;
		return newFx;
	}
	
	void Start()
	{
		if( m_capGroup >= eCapGroups.HOWMANY )
		{
			Debug.LogError("ERR: invalid sfx cap capgroup set");
		}
	}
	
	void OnEnable()
	{
		if( m_bHasToken == true || !GetPermissionToPlay(m_capGroup) )
		{
			if( m_bHasToken == false )
			{
				Debug.Log("capped " + name + " " + m_capGroup + ": " + ms_cappedSFX[(int)m_capGroup], "SFXCountCap");
			}
			return;
		}
		
		m_bHasToken = true;
		
		Debug.Log("on    " + name + " " + m_capGroup + ": " + ms_cappedSFX[(int)m_capGroup], "SFXCountCap");
	}
	
	private void Release()
	{
		// Pooled whether or not it got a token, so a spawn made while capped or silent is reused.
		if(m_myPrefab != null)
		{
			ms_sfxCache[m_myPrefab].Push(gameObject);
		}
		
		if( m_bHasToken == false )
		{
			return;
		}
		
		ReleasePermission(m_capGroup);
		
		m_bHasToken = false;
		
		Debug.Log("off    " + name + " " + m_capGroup + ": " + ms_cappedSFX[(int)m_capGroup], "SFXCountCap");
	}
	
	void OnDisable()
	{
		Release();
	}
	
	void OnDestroy()
	{
		Release();
	}
	
	private static bool GetPermissionToPlay(eCapGroups capgroup)
	{
		if(JALVANEXOptionsHandler.IsSFXOn == false)
			return false;
		
		if( ms_cappedSFX[(int)capgroup] >= ms_caps[(int)capgroup] )
		{
			return false;
		}
		
		++ms_cappedSFX[(int)capgroup];
		return true;
	}
	
	public static void ReleasePermission(eCapGroups capgroup)
	{
		--ms_cappedSFX[(int)capgroup];
		// The clamp keeps extra releases from driving the count below zero.
		if( ms_cappedSFX[(int)capgroup] < 0 )
		{
			ms_cappedSFX[(int)capgroup] = 0;
		}
	}
}
