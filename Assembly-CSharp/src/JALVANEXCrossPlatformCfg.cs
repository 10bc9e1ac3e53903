/*
 * Loads the RESOURCE_NAME text asset once into a static string map and answers key lookups from
 * it, with "bundle" answered by JALVANEXMiscTools instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class JALVANEXCrossPlatformCfg
{
	public const string RESOURCE_NAME = "RRGxpl";	// intentionally abbreviated because of max length restrictions (unity / windows) - 27 does not work, 26 does

	static private Dictionary<string, string> m_cfgData;
	private static bool m_bInitialized = false;

	static JALVANEXCrossPlatformCfg()
	{
		m_cfgData = new Dictionary<string, string>();

		StaticInitialize();
	}

	public static void StaticInitialize()
	{
		if (m_bInitialized)
			return;



		Object crossPlatformFileO = Resources.Load(RESOURCE_NAME);
		if (crossPlatformFileO == null || (crossPlatformFileO as TextAsset) == null)
		{
			Debug.LogError("No XPlatform file found");
			// m_bInitialized stays false here, so every later GetValue retries the load.
			return;
		}

		TextAsset crossPlatformFile = (crossPlatformFileO as TextAsset);


		m_cfgData.Clear();

		// Entries are pipe-separated key,value pairs. An entry without exactly one comma is
		// skipped, e.g. "a,b|c|d,e,f" keeps only a→b. A repeated key keeps its last value.
		string[] cfgLines = crossPlatformFile.text.Split('|');
		foreach (string c in cfgLines)
		{
			string[] kv = c.Split(',');
			if (kv.Length == 2)
			{
				m_cfgData[kv[0]] = kv[1];
			}
		}

		m_bInitialized = true;
	}
	
	public static string GetValue(string key)
	{
		if (!m_bInitialized)
			StaticInitialize();

		// special case bundle
		if (key == "bundle")
			return JALVANEXMiscTools.GetBundleIdentifier();

		if(m_cfgData.ContainsKey(key))
		{
			return m_cfgData[key];
		}

		// A missing key yields an empty string, not null.
		return string.Empty;
	}
}
