/*
 * Holds the A/B test data pushed from analytics as a map from location keys to string property
 * maps, and answers lookups by location or by category prefix. Listeners added through
 * RegisterForABData run at once if data is already present, and again on each non-empty delivery.
 * The static TryGet helpers change the caller's value only when the key exists; for numbers an
 * unparsable text writes 0, since TryParse always assigns its out value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;


public class RRGABTestManager : AutoCreatedSingleton<RRGABTestManager> {

	private Dictionary<string, Dictionary<string, string> > m_abTestData;
	public bool IsTestDataReady { get; private set; }

	Action m_dataDelegate;

	public string GetTestValue(string location)
	{
		Dictionary<string, string> data = GetTestData(location);
		if (data != null)
			return data.SafeGetString("description");
		// A missing location or data not yet received both give an empty string.
		return string.Empty;
	}
	
	public Dictionary<string, string> GetTestData(string location)
	{
		Dictionary<string, string> out_data = null;
		if (m_abTestData != null)
			m_abTestData.TryGetValue(location, out out_data);
		
		return out_data;
	}

	public List<Dictionary<string,string>> GetAllInCategory(string category)
	{
		List<Dictionary<string,string>> outList = new List<Dictionary<string, string>>();
		// The dot is part of the prefix, so category "shop" matches "shop.price" but not
		// "shopping.price".
		string match = category + '.';

		if (m_abTestData == null)
			return outList;

		foreach(var kvp in m_abTestData)
		{
			if (kvp.Key.StartsWith(match))
			{
				outList.Add(kvp.Value);
			}
		}

		return outList;
	}

	void Start() {
	}

	public static void TryGetIntValue(Dictionary<string, string> data, string key, ref int val)
	{
		if (data != null)
		{
			if (data.ContainsKey(key) == true)
				int.TryParse(data.SafeGetString(key), out val);
		}
	}

	public static void TryGetFloatValue(Dictionary<string, string> data, string key, ref float val)
	{
		if (data != null)
		{
			if (data.ContainsKey(key) == true)
				float.TryParse(data.SafeGetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out val);
		}
	}

	public static void TryGetStringValue(Dictionary<string, string> data, string key, ref string val)
	{
		if (data != null)
		{
			if (data.ContainsKey(key) == true)
				val = data.SafeGetString(key);
		}
	}

	public void ReceiveABTestData(Dictionary<string, Dictionary<string, string> > in_data)
	{
		m_abTestData = in_data;
		// Ready turns true even for null or empty data, but listeners fire only when there are
		// entries.
		IsTestDataReady = true;
		
		if (m_dataDelegate != null && m_abTestData != null && m_abTestData.Count > 0)
		{
			m_dataDelegate();
		}
	}

	public void RegisterForABData(Action onABInfoReceived)
	{
		// Added before the check, so a listener registered after data arrives runs now and again
		// on any later delivery.
		m_dataDelegate += onABInfoReceived;

		if (m_abTestData != null && m_abTestData.Count > 0)
		{
			onABInfoReceived();
		}
	}

	public void UnregisterForABData(Action oldDelegate)
	{
		m_dataDelegate -= oldDelegate;
	}
}
