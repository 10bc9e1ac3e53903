/*
 * Picks and shows ads for named screen locations: each location holds named ad units with a weight
 * and preload, show and hide callbacks. SetLocations must run first because it creates the
 * per-location maps that AddUnit, ShowAd, DisableAds and the A/B test handler all index into.
 * ShowAd applies a per-location skip counter kept in PlayerPrefs, starts preloads through
 * RecalcWeights, then picks one preloaded unit at random in proportion to its weight. A/B test
 * data can later replace unit weights and skip counts. Only the config postfix and the location
 * names are saved and loaded by the serialization methods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class JALVANEXAdManager : AutoCreatedSingleton<JALVANEXAdManager>, IUnitySerializable
{
	#region public

	//ad configuration
	public string m_cfgPostfix;
	/// <summary>
	/// Set by SetLocations and by Unity_Deserialize; the runtime maps, however, are built only by
	/// SetLocations.
	/// </summary>
	public string[] m_adLocations;
        /// <summary>
        /// Raw key/value pairs from the A/B test service: "&lt;location&gt;_skip" keys set skip
        /// counts and unit-name keys set weights.
        /// </summary>
        public Dictionary<string, string> m_abTestData;

    /// <summary>
    /// One ad source at one location. Its preload state moves from None to Preloading in
    /// CallPreload and to Finished when the source calls MarkPreloaded. MarkNone lets the next
    /// CallPreload run again.
    /// </summary>
    public class AdUnit
    {
		public string m_adName; //for debugging mainly
		public float m_weight = 0;
		public Action<AdUnit> m_preloadAction;
		public Action<AdUnit> m_showAction;
		public Action<AdUnit> m_hideAction;
		
		public delegate bool IsPreloadedFunc();
		
		/// <summary>
		/// When set, it alone decides IsPreloaded and the stored preload state is ignored.
		/// </summary>
		public IsPreloadedFunc m_overrideIsPreloadedFunc = null;  //for odd situations where preloading action async and we need to override state

        private ePreloadState m_preloadState = ePreloadState.None;

        public AdUnit() {}
        public AdUnit(global::System.UIntPtr dummy) {}

        public void MarkPreloaded()
        {
            m_preloadState = ePreloadState.Finished;
        }

        public void MarkNone()
        {
            m_preloadState = ePreloadState.None;
        }

        /// <summary>
        /// Does nothing while a preload is running or finished, so repeated calls from
        /// RecalcWeights do not stack requests.
        /// </summary>
        public void CallPreload()
        {
            if (m_preloadState != ePreloadState.None || m_preloadAction == null)
            {
                return;
            }

            m_preloadState = ePreloadState.Preloading;
            m_preloadAction(this);
        }

        /// <summary>
        /// A unit with no preload action counts as always ready.
        /// </summary>
        public bool IsPreloaded
        {
            get
            {
                if (m_overrideIsPreloadedFunc != null)
                {
                    return m_overrideIsPreloadedFunc();
                }
                else
                {
                    return m_preloadAction == null ||
                            m_preloadState == ePreloadState.Finished;
                }
            }
        }

	}
	
	/// <summary>
	/// Location name to (unit name to unit); a unit is stored under the location given to AddUnit.
	/// </summary>
	private Dictionary<string, Dictionary<string, AdUnit>> m_adCatalogue;
        /// <summary>
        /// Holds per-location settings, currently the skip count, keyed the same way as
        /// m_adCatalogue.
        /// </summary>
        private Dictionary<string, LocationData> m_adCatalogueLocationData;
	
	/// <summary>
	/// Invoked by OnApplicationPause so ad sources can react to the app going to the background and
	/// back.
	/// </summary>
	public Action m_onApplicationResume;
	public Action m_onApplicationPause;
	#endregion


	#region methods
	public JALVANEXAdManager() {}

	void Start()
	{
		// Registers only when the A/B manager already exists; otherwise test data is never
		// applied.
		if (RRGABTestManager.Exists())
		{
		
			RRGABTestManager.Instance.RegisterForABData(ApplyABTestData);
		}
	}
	
	/// <summary>
	/// Replaces all existing units. skips is read in step with locations, so when given it needs at
	/// least as many entries; a null skips leaves every skip count at 0.
	/// </summary>
	public void SetLocations( string[] locations, int[] skips)
	{
		m_adLocations = locations;
	    m_adCatalogue = new Dictionary<string, Dictionary<string, AdUnit>>(locations.Length);
        m_adCatalogueLocationData = new Dictionary<string, LocationData>(locations.Length);
		for(int i =0 ; i < locations.Length ; i++)
		{
			m_adCatalogue[locations[i]] = new Dictionary<string, AdUnit>();
            m_adCatalogueLocationData[locations[i]] = new LocationData();
            if (skips != null)
            {
                m_adCatalogueLocationData[locations[i]].m_skipBefore = skips[i];
            }
		}
	}
	
	/// <summary>
	/// Stores a random number from 1 to 998 under "PUser"; as text that is never "0", so
	/// AreAdsDisabled reads true. Then it hides every location.
	/// </summary>
	public void DisableAds()
	{
		JALVANEXPlayer.Instance.PlayerData["PUser"].SetValue( UnityEngine.Random.Range(1,999));			
		JALVANEXPlayer.Instance.SetDirty();


        foreach (var x in m_adCatalogue)
	    {
	        ShowAd(x.Key, false);
	    }
	}

	
    /// <summary>
    /// True once DisableAds has stored a non-zero value, read through EvvolorNode.AsBool.
    /// </summary>
    public bool AreAdsDisabled
	{
		get { 
			return JALVANEXPlayer.Instance.PlayerData["PUser"].AsBool();
		}
	}
	
	/// <summary>
	/// Returns null for a location not set up by SetLocations. A unit with the same name replaces
	/// the earlier one.
	/// </summary>
	public AdUnit AddUnit(string adType,
		string adName,
		Action<AdUnit> preloadAction,
		Action<AdUnit> showAction,
		Action<AdUnit> hideAction,
		float weight)
	{
        if (!m_adCatalogue.ContainsKey(adType))
        {
            Debug.LogError("INVALID AD TYPE: " + adType);
            return null;
        }

		AdUnit unit = new AdUnit();
		
		unit.m_adName = adName;
		unit.m_preloadAction = preloadAction;
		unit.m_showAction = showAction;
		unit.m_hideAction = hideAction;
		unit.m_weight  = weight;
		
		Dictionary<string, AdUnit> map = m_adCatalogue[adType];
		
		map[adName] = unit;

        // Zero-weight units are not preloaded until A/B data gives them weight.
        if (weight > 0 && preloadAction != null)
        {
            unit.CallPreload();
        }

		return unit;
	}
	
	/// <summary>
	/// Starts a preload for each positive-weight unit not yet ready and sums the weights of the
	/// others, so the total covers only units that can be shown now. For example, A=1 ready, B=3
	/// ready and C=2 still loading give 4.
	/// </summary>
	float RecalcWeights(string adType)
	{ 
        float totalWeight = 0;
        Dictionary<string, AdUnit> map = m_adCatalogue[adType];

        foreach (var x in map)
        {
            if (!x.Value.IsPreloaded && x.Value.m_weight > 0)
            {
                x.Value.CallPreload();
            }
            else
            {
                totalWeight += x.Value.m_weight;
            }
        }
		
		return totalWeight;
	}
	
	/// <summary>
	/// bShow picks and shows one unit; otherwise it calls the hide action of every unit at the
	/// location. bIgnoreAdsOff lets a show through after DisableAds.
	/// </summary>
	public void ShowAd(string adtype, bool bShow, bool bIgnoreAdsOff = false)
	{
        if (m_adCatalogue == null || !m_adCatalogue.ContainsKey(adtype))
        {
            Debug.LogError("INVALID AD TYPE: " + adtype);
            return;
        }

		if (bShow)
		{
			if (AreAdsDisabled && !bIgnoreAdsOff)
			{
				return;
			}

            // Counter kept in PlayerPrefs under "askip" plus the location name. With skip 2 the
            // counter goes 0 to 1 and 1 to 2 with no ad, then at 2 it resets to 0 and the ad
            // shows, so one request in three gets an ad.
            int skip = m_adCatalogueLocationData[adtype].m_skipBefore;
            if (skip > 0)
            {
                int cnt = PlayerPrefs.GetInt("askip" + adtype, 0);
                if (cnt >= skip)
                {
                    PlayerPrefs.SetInt("askip" + adtype, 0);
                }
                else
                {
                    PlayerPrefs.SetInt("askip" + adtype, cnt + 1);
                    return;
                }
            }
		}
		
		// Also runs when hiding, which still starts pending preloads.
		float totalWeight = RecalcWeights(adtype);
		
		if (bShow && totalWeight == 0)
		{
			return;
		}
		
		// The float Range includes both ends. With weights A=1 and B=3 (total 4) and a draw of
		// 2.5, A brings the sum to 1, below 2.5, and B brings it to 4, so B shows. A draw of
		// exactly 0 shows the first ready unit.
		float randWeight = UnityEngine.Random.Range(0, totalWeight);
		float weightSoFar = 0f;
				
		Dictionary<string, AdUnit> map = m_adCatalogue[adtype];
		
		foreach (var x in map)
		{
			AdUnit unit = x.Value;
			
			if (bShow)
			{
				// Same test as in RecalcWeights, so the running sum can reach totalWeight and the
				// loop normally ends in a show.
				if (unit.m_weight > 0 && unit.IsPreloaded)
				{
					weightSoFar += unit.m_weight;
					if (weightSoFar >= randWeight)
					{
						Debug.Log("AD: " + adtype + " : " + x.Key, "AD");
						unit.m_showAction(unit);
						return;
					}
				}
			}
			else
			{
				// Every unit here needs a hide action, since it is called without a null check.
				unit.m_hideAction(unit);
			}
		}
		
		if (bShow)
		{
			Debug.LogWarning("No ad found for: " + adtype,"AD");
		}
	}
	
	/// <summary>
	/// Prefers "AdCfg." plus the postfix, or "AdCfg.wp8" when no postfix is set, and falls back to
	/// plain "AdCfg" when that returns nothing.
	/// </summary>
	private void ApplyABTestData()
	{
            if (m_cfgPostfix != null)
            {
                m_abTestData = RRGABTestManager.Instance.GetTestData("AdCfg." + m_cfgPostfix);
            }
            else
            {
                m_abTestData = RRGABTestManager.Instance.GetTestData("AdCfg.wp8");
            }
		
		if (m_abTestData == null)
		{
	                m_abTestData = RRGABTestManager.Instance.GetTestData("AdCfg");
		}
		
		
		if (m_abTestData != null)
		{
	        foreach (var x in m_abTestData)
	        {
	            foreach (var adLocation in m_adCatalogue)
	            {
                    // A failed parse sets the skip count to 0, which turns skipping off.
                    if (x.Key == adLocation.Key + "_skip")
                    {
                        int.TryParse(x.Value, out m_adCatalogueLocationData[adLocation.Key].m_skipBefore);
                        continue;
                    }

	                Dictionary<string, AdUnit> unitMap = adLocation.Value;
                    // A unit-name key applies only to the first location, in dictionary order,
                    // that has a unit of that name, because of the break below.
                    if (unitMap.ContainsKey(x.Key))
	                {
	                    float weight = 1;
	                    // The starting value of 1 is overwritten by TryParse, so text that fails
	                    // to parse sets the weight to 0.
	                    float.TryParse(x.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out weight);
	                    unitMap[x.Key].m_weight = weight;
	                    break;                        
	                }
	            }
	        }

	        // Starts preloads for units that just gained weight.
	        foreach (var x in m_adCatalogue)
	        {
	            RecalcWeights(x.Key);
	        }
		}
	}
	
	private void OnApplicationPause(bool bPause)
	{
		if (bPause)
		{			
			if (m_onApplicationPause != null)
			{
				m_onApplicationPause();
			}
		}
		else
		{			
			
			if (m_onApplicationResume != null)
			{
				m_onApplicationResume();
			}
		}
	  
	}
	

	#endregion
    #region IUnitySerializable Members
public override void UnityFastInvoke_Start()
{
try { 
this.Start();
}
catch (global::System.Exception e)
{
global::UnityEngine.MonoBehaviour.HandleFastCallException(e);
}
}

    /// <summary>
    /// Writes the postfix, then the location count (0 for null), then each name; Unity_Deserialize
    /// reads in the same order.
    /// </summary>
    public override void Unity_Serialize()
    {
        UnityEngine.Serialization.SerializedStateWriter.Instance.WriteString(m_cfgPostfix);
        if (m_adLocations == null)
        {
            UnityEngine.Serialization.SerializedStateWriter.Instance.WriteInt32(0);
        }
        else
        {
            UnityEngine.Serialization.SerializedStateWriter.Instance.WriteInt32(m_adLocations.Length);
            for (int i = 0; i < m_adLocations.Length; ++i)
            {
                UnityEngine.Serialization.SerializedStateWriter.Instance.WriteString(m_adLocations[i]);
            }
        }
    }
    /// <summary>
    /// A saved null list comes back as an empty array.
    /// </summary>
    public override void Unity_Deserialize()
    {
        m_cfgPostfix = (UnityEngine.Serialization.SerializedStateReader.Instance.ReadString() as global::System.String);
        m_adLocations = new System.String[UnityEngine.Serialization.SerializedStateReader.Instance.ReadInt32()];
        for (int i = 0; i < m_adLocations.Length; ++i)
        {
            m_adLocations[i] = (UnityEngine.Serialization.SerializedStateReader.Instance.ReadString() as global::System.String);
        }
    }
    public override void Unity_RemapPPtrs()
    {
    }
    public  JALVANEXAdManager(  global::System.UIntPtr dummy) : base(dummy) { }
    private enum ePreloadState
    {
        None,
        Preloading,
        Finished
    }
    private class LocationData
    {
        public int m_skipBefore = 0;
        
        public LocationData() {}
        public LocationData(global::System.UIntPtr dummy) {
}
    }

    #endregion
}
