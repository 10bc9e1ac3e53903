/*
 * Tracks named currencies whose amounts live in the player's data node, keyed by currency name.
 * SetupCurrencies must run first, because it fixes the name list, a name-to-index map and one
 * change-callback slot per index. Each write goes through the player data, marks the player dirty
 * and then fires that index's callbacks with the old and new values. The integer-index overloads
 * look up the name and reuse the name-based methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class JALVANEXCurrency : Singleton<JALVANEXCurrency>
{
	const string currencyPrefix = "$";
	public static string [] ms_currencies;
	private static Dictionary<string, int> ms_currencyMap = new Dictionary<string, int>();
	static CurrencyChangedDelegate [] ms_currencyChanged;
	public delegate void CurrencyChangedDelegate(int oldValue, int newValue);

	public static void SetupCurrencies(string [] inCurrencies )
	{
		ms_currencies = inCurrencies;
		ms_currencyMap.Clear();
		// If a name repeats, the map keeps its last index, so GetNumCurrencyTypes can report fewer
		// types than the array holds.
		for (int i=0; i < inCurrencies.Length; i++)
		{
			ms_currencyMap[inCurrencies[i]] = i;
		}

		// This is a fresh array, so calling setup again discards every delegate registered before.
		ms_currencyChanged = new CurrencyChangedDelegate[inCurrencies.Length];
	}

	public string GetCurrencyName(int which)
	{
		if (which < ms_currencies.Length)
		{
			return ms_currencies[which];
		}
		return "@INVALID";
	}

	public void AddCurrency(string currencyName, int amount)
	{
		if (ms_currencyMap.ContainsKey(currencyName))
		{
			int index = ms_currencyMap[currencyName];

			EvvolorNode node = JALVANEXPlayer.Instance.PlayerData;
			int before = node[currencyName].AsInt();
			// The amount is added with no bounds; for example, 10 plus -3 stores 7 and listeners
			// receive (10, 7).
			int after = before + amount;
			node[currencyName].SetValue( after );

			// The player is marked dirty before listeners are notified, so the change is flagged
			// even if a listener throws.
			JALVANEXPlayer.Instance.SetDirty();

			if (ms_currencyChanged[index]!=null)
			{
				ms_currencyChanged[index](before, after );
			}
		}
		else
		{
			Debug.LogError("INVALID currency type: " + currencyName);
		}
	}
	public void AddCurrency(int which, int amount)
	{
		if (which < ms_currencies.Length)
		{
			AddCurrency(ms_currencies[which], amount);
		}
		else
		{
			Debug.LogError("INVALID currency index: " + which);
		}
	}

	public int GetNumCurrencyTypes()
	{
		return ms_currencyMap.Count;
	}

	public int GetCurrencyAmount(string currencyName)
	{
		if (ms_currencyMap.ContainsKey(currencyName))
		{
			EvvolorNode node = JALVANEXPlayer.Instance.PlayerData;
			return node[currencyName].AsInt();
		}
		else
		{
			Debug.LogError("INVALID currency type: " + currencyName);
		}
		return 0;
	}
	public int GetCurrencyAmount(int which)
	{
		if (which < ms_currencies.Length)
		{
			return GetCurrencyAmount(ms_currencies[which]);
		}
		Debug.LogError("INVALID currency index: " + which);
		return 0;
	}

	public void AddChangeDelegate(int currencyType, CurrencyChangedDelegate del)
	{
		if (currencyType < ms_currencies.Length)
		{
			// Combining with an empty (null) slot simply yields the delegate being added.
			ms_currencyChanged[currencyType] += del;
		}
		else
		{
			Debug.LogError("INVALID currency index: " + currencyType);
		}
	}
	public void RemoveChangeDelegate(int currencyType, CurrencyChangedDelegate del)
	{
		if (currencyType < ms_currencies.Length)
		{
			ms_currencyChanged[currencyType] -= del;
		}
		else
		{
			Debug.LogError("INVALID currency index: " + currencyType);
		}
	}
}
