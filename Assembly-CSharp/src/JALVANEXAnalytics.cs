/*
 * Routes game analytics to two sinks: optional static delegates and a Swrve component that exists
 * only after StartSwrve or a config update turns it on. Most static entry points reach the
 * singleton instance, let m_defaultFillDictionary add properties when set, forward to the delegate
 * and, unless marked Flurry-only, send a Swrve named event. User info logged before Swrve starts
 * is merged into a queue that StartSwrve flushes. Level reporting pairs OnLevelStart with
 * OnLevelBeat, OnLevelFailed or OnLevelQuit through one TimedEvent held on the instance. Swrve A/B
 * results are passed on to RRGABTestManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class JALVANEXAnalytics : AutoCreatedSingleton<JALVANEXAnalytics> {


	string m_apiKey;
	
	public enum ABStatus {
		None,
		Downloading,
		Done,
		Error
	}

	/// <summary>
	/// Goes from None to Downloading when StartSwrve requests user resources, then to Done or Error
	/// from the Swrve callbacks.
	/// </summary>
	public ABStatus ABTestStatus { get; private set; }

	SwrveComponent m_swrve;
	int m_swrveID;
	string m_swrveKey;

	JALVANEXConfig m_cfg;


	/// <summary>
	/// User info logged while Swrve is off; null when nothing is queued, and cleared once
	/// StartSwrve has sent it.
	/// </summary>
	Dictionary<string,string> m_queuedUserInfo;

	public static JALVANEXMetroBridge.MetroFuncStringArg	_metroStartSession;
	
	public delegate void		MetroFuncLogEvent(string s1, object dict, bool bTimed);
	public delegate void		MetroFuncEndEvent(string s1, object dict);

	public static MetroFuncLogEvent			_metroLogEvent;
	public static MetroFuncEndEvent			_metroEndEvent;

    // called if not null, to fill in extra properties that should be logged to every event
    public static Action<Dictionary<string, string>> m_defaultFillDictionary;
    
	public static Action<bool>				m_onPause;
	public static Action<string>			m_onMenuShown;
	public static JALVANEXMetroBridge.MetroFunc2StringArg		m_onUpsell;    
	public static Action<string, bool>		m_onUpsellResult;
	public static Action<string>			m_onIapComplete;

	public static JALVANEXMetroBridge.MetroFuncNoArg			m_onLevelStartedEvent;
	public static JALVANEXMetroBridge.MetroFuncObjArg			m_onBeatLevelEvent;
	public static JALVANEXMetroBridge.MetroFuncNoArg			m_onFailedLevelEvent;
	public static JALVANEXMetroBridge.MetroFuncNoArg			m_onQuitLevelEvent;
	public static JALVANEXMetroBridge.MetroFuncNoArg			m_onRestartEvent;

	/// <summary>
	/// Starts a timed event on construction and ends it on the first Dispose only, so disposing
	/// twice ends it once.
	/// </summary>
	public class TimedEvent : IDisposable
	{
		public object m_data;
		string m_eventName;
		bool m_bDisposed;
		
		public TimedEvent(string eventName, Dictionary<string,string> dict = null, bool bFlurryOnly = false)
		{
			// The start reaches both sinks, but EndTimedEvent only reaches _metroEndEvent, so
			// Swrve sees just the start.
			JALVANEXAnalytics.LogEventWithParameters(eventName, dict, true, bFlurryOnly);
			this.m_eventName = eventName;
		}
		
		public void Dispose()
		{
			if (!m_bDisposed)
			{
				JALVANEXAnalytics.EndTimedEvent(this.m_eventName);
				m_bDisposed = true;
			}
		}
	}

	TimedEvent m_levelTimedEvent;
	/// <summary>
	/// Reused by the two-argument LogUserInfo to avoid allocating per call; the queue copies
	/// entries out of it rather than keeping it.
	/// </summary>
	Dictionary<string, string> tempDict = new Dictionary<string, string>(1);

	public static void StartSession(string apiKey)
	{
        if (_metroStartSession != null)
            _metroStartSession (apiKey);
	}

	public bool IsSwrveOn { get { return m_swrve != null; } }

	public void SetSwrveInfo(int gameID, string key)
	{
		m_swrveID = gameID;
		m_swrveKey = key;
	}

	public void StartSwrve()
	{
		// Requires SetSwrveInfo first; a zero id or null key logs an error and leaves Swrve off.
		if (m_swrveID == 0 || m_swrveKey == null)
		{
			Debug.LogError("Tried to start swrve with no game info");
			return;
		}

		m_swrve = gameObject.AddComponent<SwrveComponent>();


		string storeCode = "wp8";
		
		// The reported version is the bundle version with "wp8" appended directly, with no
		// separator.
		m_swrve.AppVersion = JALVANEXMiscTools.GetBundleVersion() + storeCode;
		m_swrve.Init(m_swrveID, m_swrveKey, JALVANEXMiscTools.GetUniqueID(), storeCode);

		// The buffer-full handler is attached before loading and starting the session, so overflow
		// from then on flushes through PushEvents.
		m_swrve.m_onBufferFullEvent += HandleSwrveBufferFull;
		m_swrve.LoadFromDisk();
		m_swrve.SessionStart();


		m_swrve.GetUserResources(HandleSwrveABTestsReady, HandleOnABTestsError);
		ABTestStatus = ABStatus.Downloading;
		

		// Info logged before Swrve existed is sent in one update, then the queue is dropped.
		if (m_queuedUserInfo != null)
			LogUserInfo(m_queuedUserInfo);
		m_queuedUserInfo = null;
		Debug.Log("Swrve started","Swrve");

	}

	void HandleSwrveBufferFull()
	{
		PushEvents();
	}

	void HandleSwrveABTestsReady(Dictionary<string, Dictionary<string, string> > in_data, string abTestCandidate)
	{
		// Status becomes Done even when no data arrives; only non-null data goes to the manager.
		ABTestStatus = ABStatus.Done;

		if (in_data != null)
		{
			Debug.Log("new ab test data deployed","Swrve");
			AutoCreatedSingleton<RRGABTestManager>.Instance.ReceiveABTestData(in_data);
		}
	}

	void HandleOnABTestsError(Exception e)
	{
		Debug.LogError("AB TEST receive error: " + e.Message);
		ABTestStatus = ABStatus.Error;
	}
	
	public static void PushEvents()
	{
		// Does nothing while Swrve is off.
		if (AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve != null)
		{
			AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve.SendQueuedEvents();
		}
	}

	public void RegisterWithCfg(JALVANEXConfig inCfg)
	{
		m_cfg = inCfg;
		// Only the last config passed here is stored for unregistering in OnDestroy.
		inCfg.RegisterForUpdates(UseXMLData);
	}

	void OnDestroy()
	{
		if (m_cfg != null)
		{
			m_cfg.UnregisterForUpdates(UseXMLData);
		}
	}

    void UseXMLData(JALVANEXConfig cfg)
    {
		var analyticsCfg = cfg.GetData();
		if (analyticsCfg == null)
			return;

		object swrveOverride = null;
				
		if (analyticsCfg.ContainsKey("analytics"))
		{
			var swrveData = analyticsCfg["analytics"] as Dictionary<string, object>;
			if (swrveData !=  null)
			{
				swrveData.TryGetValue("bUseSwrve", out swrveOverride);
			}
		}

		// With no "bUseSwrve" entry Swrve stays as it is; a number above zero turns it on.
		if (swrveOverride == null)
			return;
		// Invariant culture makes a string such as "0.5" parse the same under any device locale; a
		// value that cannot convert throws.
		var useSwrve = Convert.ToDouble(swrveOverride, System.Globalization.CultureInfo.InvariantCulture) > 0.0;
		
		//Swrve disable/enable handling
		if (m_swrve == null && useSwrve)
		{
			//turn it on
			StartSwrve();
		}
		else if(m_swrve != null && !useSwrve)
		{
			//turn it off
			Destroy(m_swrve);
		}
    }

	/// <summary>
	/// Keeps a running total under "metric_&lt;key&gt;" and logs the total rather than the
	/// increment; e.g. stored 5 plus val 3 stores and logs "8".
	/// </summary>
	public static void UpdateUserStat(string key, int val)
	{
		var newVal = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["metric_" + key].AsInt();
		newVal += val;

		AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["metric_" + key].SetValue(newVal);
		LogUserInfo(key, newVal.ToString());
	}
	
	public static void LogUserInfo(string key, string val)
	{
		var dict = AutoCreatedSingleton<JALVANEXAnalytics>.Instance.tempDict;
		dict.Clear();
		dict[key] = val;
		LogUserInfo(dict);		
	}


	/// <summary>
	/// With Swrve on, the data is sent and flushed at once; otherwise the first call copies it into
	/// a new queue and later calls merge into it, newer values replacing older ones per key.
	/// </summary>
	public static void LogUserInfo(Dictionary<string,string> data)
	{	
		if(AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve != null)
		{
			AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve.UserUpdate(data);
			PushEvents();
		}
		else  if (AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_queuedUserInfo == null)
		{
			AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_queuedUserInfo = new Dictionary<string, string>(data);
		}
		else
		{
			foreach(var kvp in data)
			{
				AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_queuedUserInfo[kvp.Key] = kvp.Value;
			}
		}


	}

	/// <summary>
	/// A passed dictionary is filled in place. A clean purchase goes to the delegate only as a
	/// named event and to Swrve as a typed purchase; a suspect one goes to both sinks as a
	/// "_suspect" named event and never as a purchase.
	/// </summary>
	public static void LogBuyItem(string itemName, Dictionary<string,string> data, int upgradeLevel, int cost, int currencyType, bool bSuspicious = false)
	{
		if (data == null)
			data = new Dictionary<string, string>();
		
		data["upgLevel"] = upgradeLevel.ToString();
		data["cost"] = cost.ToString();
		data["currencyType"] = currencyType.ToString();

		if (bSuspicious)
		{
			LogEventWithParameters("Store.Bought_" + itemName + "_suspect", data, false, false);
		}
		else
		{
			LogEventWithParameters("Store.Bought_" + itemName, data, false, true);

			if (AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve != null)
			{
                // A non-negative currencyType names an in-game currency; a negative one is logged
                // as real money with cost in cents, e.g. 199 becomes 1.99 USD, and the sku taken
                // from data.
                if (currencyType >= 0)
                {
                    // Special event type for "internal" currencies
                    string svCurrency = Singleton<JALVANEXCurrency>.Instance.GetCurrencyName(currencyType);
                    AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve.Purchase(itemName, svCurrency, cost, 1);
                }
                else
                {
					var rewardData = new IapRewards();
					rewardData.AddItem(itemName, 1);
					AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve.Iap(1, data.SafeGetString("sku"), cost / 100f,"USD", rewardData);
                }
				PushEvents();
			}
		}
	}


    /// <summary>
    /// parameters is written to without a null check; suspect purchases skip Swrve's BuyIn
    /// entirely.
    /// </summary>
    public static void LogBuyCurrency(string eventName, Dictionary<string, string> parameters, JALVANEXCurrencyIAPManager.IAPInfo iapInfo, bool bSuspicious)
    {
        if (AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve != null && bSuspicious == false)
        {
            float priceOut;
            // Parsing uses the device culture, and a price that fails to parse leaves priceOut at
            // 0.
            float.TryParse(iapInfo.internalUSDPrice, out priceOut);

            AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve.BuyIn(Singleton<JALVANEXCurrency>.Instance.GetCurrencyName(iapInfo.currencyType), iapInfo.currencyValue, priceOut, "USD", AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve.AppStore);
            PushEvents();
        }

        // Maintain a consistent format, for parsing
        parameters["IAP"] = iapInfo.id;
        parameters["price"] = iapInfo.price.ToString();
        parameters["salePrice"] = iapInfo.salePrice.ToString();

        if (bSuspicious)
        {
            LogEventWithParameters(eventName + "_suspect", parameters, false, false);
        }
        else
        {
            LogEventWithParameters(eventName, parameters, false, true);
        }
    }
    
    /// <summary>
    /// Reaches Swrve only; no delegate event is logged.
    /// </summary>
    public static void LogGivenCurrency(int currencyType, int amount)
    {
        if (AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve != null)
        {
            string svCurrency = Singleton<JALVANEXCurrency>.Instance.GetCurrencyName(currencyType);
            AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve.CurrencyGiven(svCurrency, amount);
        }        
    }
	
	/// <summary>
	/// With a default filler set, the event goes through LogEventWithParameters so it gets the
	/// default properties; otherwise it is sent with no parameters.
	/// </summary>
	public static void LogEvent(string eventName, bool isTimed = false, bool bFlurryOnly = false)
	{
        if (m_defaultFillDictionary != null)
        {
            LogEventWithParameters(eventName, null, isTimed, bFlurryOnly);
        }
        else
        {
            if (_metroLogEvent != null)
				_metroLogEvent (eventName, null, isTimed);

		 	if(!bFlurryOnly && AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve != null)
				AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve.NamedEvent(eventName, null);
        }
	}
	
	/// <summary>
	/// Reaches only the delegate sink.
	/// </summary>
	public static void EndTimedEvent(string eventName)
	{
        if (_metroEndEvent != null)
            _metroEndEvent (eventName, null);
	}
	
	public static void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed = false, bool bFlurryOnly = false)
	{
        if ( m_defaultFillDictionary != null )
        {
            // A null dictionary is replaced so the filler has somewhere to write; a caller's
            // dictionary is filled in place.
            if ( parameters == null )
                parameters = new Dictionary<string, string>();

            m_defaultFillDictionary( parameters );
        }

        if (_metroLogEvent != null)
            _metroLogEvent (eventName, parameters, isTimed);

		// bFlurryOnly keeps the event off Swrve; the delegate sink gets every event.
		if(!bFlurryOnly && AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve != null ) 
			AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_swrve.NamedEvent(eventName, parameters);
		
	}

	public static void LogEventWithLocation(string eventName, string objName, Vector3 loc, float clampAmount)
	{
	}
	
	public override void OnApplicationQuit()
	{
	    base.OnApplicationQuit();
	}

	/// <summary>
	/// A level still open is ended first with an error log, so only one level timer runs; the level
	/// id is kept in m_data for the end event's name.
	/// </summary>
	public static void OnLevelStart(string levelID, Dictionary<string,string> inData)
	{
		if (m_onLevelStartedEvent != null)
			m_onLevelStartedEvent( );
		
		if (AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_levelTimedEvent != null)
		{
			Debug.LogError("OnLevelStart - already a level timed event, something has gone wrong!");
			AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_levelTimedEvent.Dispose();
		}
		
		AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_levelTimedEvent = new TimedEvent("Game.PlayLevel_" + levelID, inData, false);
		AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_levelTimedEvent.m_data = levelID;
		
	}
	
	/// <summary>
	/// Without an open level the event is "Game.LevelEnd_NA"; e.g. after OnLevelStart("3"),
	/// OnLevelBeat logs "Game.LevelEnd_3" with result "win".
	/// </summary>
	void ReportLevelEnd(string result, Dictionary<string, string> inData)
	{
		string levelID = "NA";
		
		if (AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_levelTimedEvent == null)
		{
			Debug.LogError("OnLevelBeat - no valid level timed event!");
		}
		else
		{
			levelID = AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_levelTimedEvent.m_data as string;
			AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_levelTimedEvent.Dispose();
			AutoCreatedSingleton<JALVANEXAnalytics>.Instance.m_levelTimedEvent = null;
		}
		
		if (inData == null)
			inData = new Dictionary<string, string>();
			
		inData["result"] = result;
		
		LogEventWithParameters("Game.LevelEnd_" + levelID, inData, false);

	}
	
	public static void OnLevelBeat(Dictionary<string,string> inData)
	{
		if (m_onBeatLevelEvent != null)
			m_onBeatLevelEvent(inData );
		
		AutoCreatedSingleton<JALVANEXAnalytics>.Instance.ReportLevelEnd("win", inData );
	}

	public static void OnLevelFailed(Dictionary<string,string> inData)
	{
		if (m_onFailedLevelEvent != null)
			m_onFailedLevelEvent( );
		
		// Each failure raises a persistent "failcounter" and reports the new count as the "Age"
		// user property.
		int newVal = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["failcounter"].AsInt() ;
		newVal++;

		AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["failcounter"].SetValue(newVal);

		LogUserInfo("Age", newVal.ToString() );
		
		AutoCreatedSingleton<JALVANEXAnalytics>.Instance.ReportLevelEnd("fail", inData );
	}
	
	public static void OnLevelQuit(Dictionary<string,string> inData)
	{
		if (m_onQuitLevelEvent != null)
			m_onQuitLevelEvent();
		
		AutoCreatedSingleton<JALVANEXAnalytics>.Instance.ReportLevelEnd("quit", inData );
	}

	/// <summary>
	/// Leaves any open level timer running; only a retry event carrying the level id is logged.
	/// </summary>
	public static void OnLevelRestart(string levelID, Dictionary<string,string> inData = null)
	{
		if (m_onRestartEvent != null)
			m_onRestartEvent();
		
		if (inData == null)
			inData = new Dictionary<string, string>();
		
		inData["level"] = levelID;
			
		LogEventWithParameters("Game.Retry", inData, false);
	}

    /// <summary>
    /// The event is logged before m_onPause is notified.
    /// </summary>
    public static void OnPause(bool bPaused)
    {
		if (bPaused)
			LogEvent("Menu.Pause", false);
		else
			LogEvent("Menu.Unpause", false);
		
		if (m_onPause!=null)
			m_onPause(bPaused);
	}
	
	/// <summary>
	/// The callback runs before the menu event is logged.
	/// </summary>
	public static void OnMenuShown(string menuName)
	{
		if (m_onMenuShown != null)
		{
			m_onMenuShown(menuName);
		}
		LogEvent("Menu." + menuName, false);
	}
	
	public static void OnUpsell(string tag, string guid)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["guid"] = guid;
		// Logged to both sinks before the m_onUpsell callback runs.
		LogEventWithParameters("Upsell." + tag, parameters, false);
		
		if (m_onUpsell != null)
        {
			m_onUpsell(tag, guid);
        }
    }
	
	public static void OnUpsell(string tag)
	{
		LogEventWithParameters("Upsell." + tag, null, false);

		if (m_onUpsell != null)
        {
			m_onUpsell(tag, null);
        }
    }
	
	public static void OnUpsellResult(string tag, bool bAffirmative)
	{
        if (m_onUpsellResult != null)
        {
            m_onUpsellResult(tag, bAffirmative);
        }
    }
	
	public static void OnBoughtIAP(string sku)
	{
		if (m_onIapComplete != null)
		{
			m_onIapComplete(sku);
		}

		string eventName = "Store.BoughtIAP";
		var args = new Dictionary<string,string>();
		args.Add("sku", sku);
		// Flurry-only, so Swrve gets purchase records only through LogBuyItem and LogBuyCurrency.
		LogEventWithParameters(eventName, args, false, true);
	}
}
