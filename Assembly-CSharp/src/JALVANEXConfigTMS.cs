/*
 * Config subclass that reads its data as a dictionary through
 * RRGXBoxLiveBridge.CloudReadFileDictionary. It starts a read on every sign-in and on due
 * refreshes, then calls ProcessCfg with null text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class JALVANEXConfigTMS : JALVANEXConfig
{
	private void Awake()
	{
		RRGXBoxLiveBridge.OnSigninSuccess += OnSignedIn;
	}

	private void OnDestroy()
	{
		RRGXBoxLiveBridge.OnSigninSuccess -= OnSignedIn;
	}
	
	private void OnSignedIn(string gamertag, string xuid)
	{
		StartCoroutine(DownloadCfg_impl());
	}
	/// <summary>
	/// Only stores the file name; the read starts on sign-in or through DownloadCfgIfTime.
	/// </summary>
	public override void DownloadCfg(string fn)
	{
		m_cfgURL = fn;
	}

	protected override IEnumerator DownloadCfg_impl()
	{
		RRGXBoxLiveBridge.Instance.CloudReadFileDictionary(m_cfgURL, true, delegate (System.Object dict)
		                                                   {
				// A result that is not a Dictionary<string, object> leaves m_data null.
				m_data = (dict as Dictionary<string, System.Object>);
				ProcessCfg(null);
			});

		yield break;
	}

	protected override void ApplyABTests()
	{
	}
}
