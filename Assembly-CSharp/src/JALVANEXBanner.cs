/*
 * Rotates a banner through a list of image URLs, each paired by index with a click action, and
 * moves on every m_adRotation seconds of real time while the banner object is active. The two
 * parallel arrays come either from a downloaded config (DownloadSimpleCfg, then OnSimpleKVP) or
 * from A/B test data (ApplyABTestData), and each source then calls SelectAd. Update adds up
 * elapsed time in m_timer, and SelectAd advances m_urlIdx, loads the image through WWWTexture, and
 * logs a "shown" event. OnClicked logs a "clicked" event and routes the current action.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(WWWTexture))]
public class JALVANEXBanner:SingletonResource<JALVANEXBanner>
{
	public static Action<string> ms_OnHandleAction;
	
	public float		m_adRotation = 20;
	private float		m_timer;
	private float		m_lastTime;
	string[]			m_customActions;
	string[]			m_imageUrls;
	int m_urlIdx = -1;
	
	/// <summary>
	/// Creates the instance on first use and always hides the bridge's other banner, so showing or
	/// hiding this one switches back to the downloaded images.
	/// </summary>
	public static void ShowBanner(bool bShow)
	{
		if (SingletonResource<JALVANEXBanner>.Exists() == false)
			SingletonResource<JALVANEXBanner>.CreateInstance();

		SingletonResource<JALVANEXBanner>.Instance.gameObject.SetActive(bShow);
		AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAdDuplex(false);
	}
	
	void Awake()
	{
		RRGABTestManager.Instance.RegisterForABData(  ApplyABTestData ) ;
		// Starts hidden, so nothing shows until ShowBanner(true).
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		// Resetting m_lastTime keeps hidden time out of m_timer. Within 5 seconds of rotation (for
		// example, rotation 20 and timer 16) a new ad is picked at once, as is any ad skipped
		// while inactive.
		m_lastTime = Time.realtimeSinceStartup;

		if (m_timer >= m_adRotation - 5.0f)
			SelectAd();
	}

	void Update()
	{
		m_timer += Time.realtimeSinceStartup - m_lastTime;

		if (m_timer >= m_adRotation)
			SelectAd();

		m_lastTime = Time.realtimeSinceStartup;
	}
	
	protected void OnClicked()
	{
		Dictionary<string, string> analyticsParams = new Dictionary<string,string>();
		analyticsParams["loc"] = Application.loadedLevelName;
		
		// Also covers m_urlIdx of -1 (nothing selected yet) and an actions list shorter than the
		// image list.
		if (m_urlIdx >= 0 && m_urlIdx < m_customActions.Length)
		{
			analyticsParams["dest"] = m_customActions[m_urlIdx];
			JALVANEXAnalytics.LogEventWithParameters( "JALVANEXBannerClicked", analyticsParams, false, false );
			if (m_customActions[m_urlIdx].Contains(":"))
			{
				JALVANEXMetroBridge.OpenURL(m_customActions[m_urlIdx]);
				return;
			}
			if (ms_OnHandleAction!=null)
			{
				ms_OnHandleAction(m_customActions[m_urlIdx]);
				return;
			}
		}

		analyticsParams["dest"] = "default";
		JALVANEXAnalytics.LogEventWithParameters( "JALVANEXBannerClicked", analyticsParams, false, false );
		if (ms_OnHandleAction!=null)
			ms_OnHandleAction(string.Empty);
	}

	void SelectAd()
	{
		if (gameObject.activeInHierarchy == false)
		{
			// float.MaxValue makes the next OnEnable pick an ad straight away.
			m_timer = float.MaxValue; //ignore next cycle as well
			return;
		}
		Dictionary<string, string> analyticsParams = new Dictionary<string,string>();
		analyticsParams["loc"] = Application.loadedLevelName;
		
		m_timer = 0;

		if (m_imageUrls != null && m_imageUrls.Length > 0)
		{
			// The first pick starts at 0, then the index wraps: with 3 images it runs 0, 1, 2, 0.
			if (m_urlIdx < 0)
				m_urlIdx = 0;
			else
				m_urlIdx = (m_urlIdx + 1) % m_imageUrls.Length;
			

			if (m_urlIdx < m_customActions.Length && m_customActions[ m_urlIdx ] == "adduplex")
			{
				AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAdDuplex(true);
				// Deactivating also stops Update, so rotation pauses until ShowBanner shows this
				// object again.
				gameObject.SetActive(false);
			}
			else
			{
				if (m_imageUrls[m_urlIdx].StartsWith("http") )
					GetComponent<WWWTexture>().Download(m_imageUrls[m_urlIdx]);
				else
					GetComponent<WWWTexture>().ResetTexture();
			}


			// An image with no action of its own logs as "default", as its click does.
			analyticsParams["dest"] = m_urlIdx < m_customActions.Length ? m_customActions[m_urlIdx] : "default";
		}
		else
		{
			analyticsParams["dest"] = "default";
		}
		
		JALVANEXAnalytics.LogEventWithParameters( "JALVANEXBannerShown", analyticsParams, false, false );
	}

	//example config. img|action|img|action
	//img will just generate click event and we expect our code/button to handle so duplex can set its button visible
	public void DownloadSimpleCfg(string url)
	{
		GameObject go = new GameObject();
		WWWProcessor proc = go.AddComponent<WWWProcessor>();
		proc.GetURL(url, OnSimpleKVP);
	}
	
	private void OnSimpleKVP(bool bSuccess, string data)
	{
		if (bSuccess == false)
			return;

		// Both arrays are replaced, but m_urlIdx is kept, so SelectAd continues from the old index
		// modulo the new length.
		SimpleLineKVPParser.ParseKVPKeysValues(data, out m_imageUrls, out m_customActions);
		
		SelectAd();
	}

	void ApplyABTestData()
	{
		Dictionary<string,string> testData = RRGABTestManager.Instance.GetTestData("JALVANEXBanner" );

		if (testData!=null)
		{
			if (testData.ContainsKey("description") && testData.ContainsKey("action"))
			{
				// Both lists are pipe-separated and are replaced only when both keys exist, while
				// SelectAd runs whenever any test data exists.
				m_imageUrls = testData["description"].Split('|');
				m_customActions = testData["action"].Split('|');
			}
			SelectAd();
		}
	}

}
