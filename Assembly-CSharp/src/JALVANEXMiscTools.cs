/*
 * Gathers static helpers: base names from paths, scene paths of transforms, build identity values
 * (bundle id, version, unique id), a dotted-version comparison, throttled garbage collection and a
 * real-time wait coroutine. Identity values are looked up once and then cached in static fields.
 * In the editor they come from PlayerPrefs with fixed defaults. Elsewhere they come from the
 * platform bridge or fixed strings. CompareVersions builds on GetBundleVersion, so a version set
 * through SetVersionString is the one it compares against.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JALVANEXMiscTools
{
	public static string FNExtractBaseName(string path)
	{
		int start = path.LastIndexOf('/') + 1;
		if (start < 0)
		{
			start = 0;
		}
		// Takes the text between the last slash and the last dot, so "a/b/level.png" gives
		// "level". A path with no dot after the last slash gives the whole file name.
		int dot = path.LastIndexOf('.');
		return path.Substring(start, (dot < start ? path.Length : dot) - start);
	}

	public static string StringFormat(string baseStr, params object[] args)
	{
		return string.Format(baseStr, args);
	}

	public static string GetObjectScenePath(Transform xf)
	{
		// Walks up the parents recursively, so a leaf under Root/Arm gives "Root/Arm/Leaf" and a
		// root object gives just its own name.
		return (!(xf.parent != null)) ? xf.name : (GetObjectScenePath(xf.parent) + "/" + xf.name);
	}

	/// <summary>
	/// Cached version string; once it is non-empty, GetBundleVersion returns it without any lookup.
	/// </summary>
	private static string ms_verString = string.Empty;

	public static void SetVersionString(string inver)
	{
		JALVANEXMiscTools.ms_verString = inver;
	}

	public static bool IsQABuild()
	{
		return AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.DbEnabled();
	}

	private static string ms_bundleID;

	public static string GetBundleIdentifier()
	{
		// A null or empty cache falls through to the lookup below, whose result is stored so later
		// calls skip it.
		if (JALVANEXMiscTools.ms_bundleID != null && JALVANEXMiscTools.ms_bundleID.Length > 0)
		{
			return JALVANEXMiscTools.ms_bundleID;
		}
		if (Application.isEditor)
		{
			JALVANEXMiscTools.ms_bundleID = PlayerPrefs.GetString("__JALVANEXCrossPlat_bundle", "Editor");
		}
		else
		{
			JALVANEXMiscTools.ms_bundleID = "UNKNOWN";
		}
		return JALVANEXMiscTools.ms_bundleID;
	}

	public static string GetBundleVersion()
	{
		if (JALVANEXMiscTools.ms_verString != null && JALVANEXMiscTools.ms_verString.Length > 0)
		{
			return JALVANEXMiscTools.ms_verString;
		}
		if (Application.isEditor)
		{
			JALVANEXMiscTools.ms_verString = PlayerPrefs.GetString("__JALVANEXCrossPlat_ver", "EditorVersion");
			// Editor versions get a "_QA" suffix unless they already contain "QA", so a stored
			// "1.4" becomes "1.4_QA"; CompareVersions strips this suffix before comparing.
			if (!JALVANEXMiscTools.ms_verString.Contains("QA"))
			{
				JALVANEXMiscTools.ms_verString += "_QA";
			}
		}
		else
		{
			JALVANEXMiscTools.ms_verString = JALVANEXMetroBridge.GetVersion();
		}
		return JALVANEXMiscTools.ms_verString;
	}

	public static bool CompareVersions(string inVer)
	{
		string[] newParts = inVer.Split(new char[]
		{
			'.'
		});
		string bundleVersion = JALVANEXMiscTools.GetBundleVersion();
		if (bundleVersion.EndsWith("_QA"))
		{
			// Cuts from the "_QA" onward, so "1.2.5_QA" becomes "1.2.5".
			bundleVersion = bundleVersion.Remove(bundleVersion.IndexOf("_QA"));
		}
		string[] currentParts = bundleVersion.Split(new char[]
		{
			'.'
		});
		// Parts the running version lacks read as 0, so "1.2.1" is newer than "1.2".
		Array.Resize(ref currentParts, Math.Max(newParts.Length, currentParts.Length));
		for (int i = 0; i < currentParts.Length; i++)
		{
			// Parts past the end of inVer are skipped, so equal prefixes give false.
			if (newParts.Length >= i + 1 && newParts[i] != (currentParts[i] ?? "0"))
			{
				// The first differing part decides the result: inVer "1.3.0" against "1.2.5" stops
				// at index 1 and returns 3 > 2, true. A part that fails to parse counts as 0.
				int newPart;
				int.TryParse(newParts[i], out newPart);
				int currentPart;
				int.TryParse(currentParts[i], out currentPart);
				return newPart > currentPart;
			}
		}
		return false;
	}

	public static string GetUniqueID()
	{
		if (Application.isEditor)
		{
			string debugUID = PlayerPrefs.GetString("_debugUID", string.Empty);
			// A non-empty "_debugUID" pref takes the place of the generated editor id.
			return (debugUID == string.Empty) ? ("Editor_" + JALVANEXMiscTools.GetInternalID()) : debugUID;
		}
		UnityEngine.Debug.LogWarning("WARN: revisit this for non-android devices!!!");
		return SystemInfo.deviceUniqueIdentifier;
	}

	private static string GetInternalID()
	{
		string internalID = PlayerPrefs.GetString("__intID", string.Empty);
		if (internalID.Length == 0)
		{
			// Built once from the current time's hash and a random int, then saved under
			// "__intID", so later calls reuse the same value.
			internalID = DateTime.Now.GetHashCode().ToString() + UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			PlayerPrefs.SetString("__intID", internalID);
		}
		return internalID;
	}

	public static string GetManufacturer()
	{
		return (!Application.isEditor) ? "NA" : "Editor";
	}

	public string GetMacAddress()
	{
		return null;
	}

	public static void LockCursorIfFullscreen(bool isFullscreen)
	{
	}

	public static bool IsOnline()
	{
		return AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.IsOnTheInternet;
	}

	public static void ManualGC(float regularity)
	{
		// timeSinceLastGC starts at float.MinValue, so the first call always collects. With
		// regularity 30 and a collection at 100 s, a call at 120 s does nothing and one at 131 s
		// collects.
		if (Time.realtimeSinceStartup - JALVANEXMiscTools.timeSinceLastGC > regularity)
		{
			GC.Collect();
			JALVANEXMiscTools.timeSinceLastGC = Time.realtimeSinceStartup;
		}
	}

	private static float timeSinceLastGC = float.MinValue;

	public static IEnumerator Delay(float sec)
	{
		// Waits in the player's real time, so Time.timeScale has no effect, and the coroutine
		// resumes once per frame until then.
		float done = UnityEngine.Time.realtimeSinceStartup + sec;
		while (UnityEngine.Time.realtimeSinceStartup < done)
		{
			yield return 0;
		}
		yield break;
	}
}
