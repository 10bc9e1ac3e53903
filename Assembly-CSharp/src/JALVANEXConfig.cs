/*
 * Base MonoBehaviour for fetching a configuration text. DownloadCfg stores the URL and starts a
 * WWW coroutine. When the stored key is set, the downloaded text must carry a hash header that
 * JALVANEXCrypt.ValidateFileHash accepts; failing text is replaced by the bundled
 * m_fallbackConfig. Accepted text goes to ProcessCfg, which subclasses override to parse, and
 * which then applies A/B tests, marks the data ready and notifies registered listeners. Resuming
 * the app triggers a refresh once the interval has elapsed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class JALVANEXConfig : MonoBehaviour
{
	/// <summary>
	/// Compared against elapsed JALVANEXTime.realtimeSinceStartup seconds.
	/// </summary>
	public float timeBetweenCfgRefresh = 3600.0f;   // 1 hour
	private System.Action<JALVANEXConfig>	m_newDataDelegate = null;
	protected string					m_cfgURL;
	private float						m_lastUpdateTime;
	public TextAsset					m_fallbackConfig = null;
	private bool m_bDataReady = false;
	public bool m_bEncryped = true;
	protected Dictionary<string, System.Object> m_data = null;

	private void OnApplicationPause(bool bPause)
	{
		if(!bPause)
		{
			DownloadCfgIfTime();
		}
	}

	// returns true if it started a download
	public bool DownloadCfgIfTime()
	{
		// A download starts only once a URL is set, and either nothing has been processed yet
		// (m_lastUpdateTime still 0) or more than timeBetweenCfgRefresh seconds have passed since
		// the last time data was processed.
		if(m_cfgURL != null && m_cfgURL.Length > 0 &&
			(m_lastUpdateTime <= 0 || (JALVANEXTime.realtimeSinceStartup-m_lastUpdateTime) > timeBetweenCfgRefresh) )
		{
			StartCoroutine(DownloadCfg_impl());
			return(true);
		}
		else
		{
			return(false);
		}
	}

	public virtual void DownloadCfg(string url)
	{
		// Each call stores a URL with a query value taken from the current time's hash; later
		// refreshes reuse the stored URL unchanged.
		m_cfgURL = url + "?ut=" + System.DateTime.Now.GetHashCode();
		StartCoroutine(DownloadCfg_impl());
	}

	protected virtual IEnumerator DownloadCfg_impl()
	{
		Debug.Log("URL: " + m_cfgURL, "CFG");
		WWW www = new WWW(m_cfgURL);
		yield return www;

		// A body containing "404 Not Found" is treated like a transport error and goes to
		// UseFallbackCfg.
		if(www.error == null && www.text.Contains("404 Not Found") == false)
		{
			Debug.Log("result: " + www.text, "CFG");
			string data = www.text;
			if(m_bEncryped)
			{
				// Validation also strips the header line from data, so ProcessCfg receives only
				// the body. If the fallback is missing or also fails, the coroutine ends without
				// processing anything.
				if (!JALVANEXCrypt.ValidateFileHash(ref data, true))
				{
					Debug.LogError("INVALID CONFIG FILE FROM ONLINE");
					// use the install config
					if (m_fallbackConfig != null)
					{
						data = m_fallbackConfig.text;
						if (!JALVANEXCrypt.ValidateFileHash(ref data, true))
						{
							Debug.LogError("FALLBACK CONFIG FILE FAILED VALIDATION");
							yield break;
						}
					}
					else
						yield break;
				}

			}
			else
			{
				Debug.LogError("WARN: cfg is set to not have defensive hash!");
			}

			// Also set when the bundled fallback replaced a rejected online file.
			m_lastUpdateTime = JALVANEXTime.realtimeSinceStartup;

			CacheData(data);

			ProcessCfg(data);
		}
		else
		{
			Debug.LogError("DownloadCfg Error: " + www.url + " / " + www.error + " / " + www.text);
			UseFallbackCfg();
		}
	}

	public static void ClearCache()
	{
		Debug.LogError("ClearCache not implemented");
	}

	private void CacheData(string data)
	{
		Debug.LogError("CacheData not implemented");
	}

	private string LoadData()
	{
		Debug.LogError("CacheData not implemented");
		return null;
	}

	// can be called manually if download failed
	public void UseFallbackCfg()
	{
		// LoadData returns null, so this path depends on m_fallbackConfig; without one, nothing is
		// processed.
		string data = LoadData();
		// use the cache or the install config
		if (data == null && m_fallbackConfig != null)
		{
			data = m_fallbackConfig.text;
			if (m_bEncryped)
			{
				if (!JALVANEXCrypt.ValidateFileHash(ref data, true))
				{
					Debug.LogError("FALLBACK CONFIG FILE FAILED VALIDATION");
					return;
				}
			}
			else
				Debug.LogError("WARN: fallback cfg is set to not have defensive hash!");
		}
			
		if (data != null)
		{
			ProcessCfg(data);
		}
	}

	// after download or reading from the cache.
	protected virtual void ProcessCfg(string text)
	{
		// Overrides parse the text and then call this base, which must run last so listeners see
		// the finished data.
		if(RRGABTestManager.Exists())
		{
			ApplyABTests();
		}

		m_bDataReady = true;

		if(m_newDataDelegate != null)
		{
			m_newDataDelegate.Invoke(this);
		}
	}

	protected abstract void ApplyABTests();

	/// <summary>
	/// Returns the dictionary itself, which stays null until a subclass fills m_data.
	/// </summary>
	public Dictionary<string, System.Object> GetData()
	{
		return m_data;
	}

	public void RegisterForUpdates(System.Action<JALVANEXConfig> newDelegate)
	{
		m_newDataDelegate += newDelegate;
		// A listener that registers after data has arrived is called at once, so it does not miss
		// the configuration already processed.
		if(m_bDataReady)
		{
			newDelegate(this);
		}
	}

	public void UnregisterForUpdates(System.Action<JALVANEXConfig> oldDelegate)
	{
		m_newDataDelegate -= oldDelegate;
	}
}
