/*
 * Fetches URLs through one-shot WWW components and can cache response text on disk. Cache files
 * live in persistentDataPath, named by a fixed prefix plus the URL's string hash in hex. The text
 * is written with a hash added by JALVANEXCrypt and checked on read, and a missing file or failed
 * check gives null. Each WWWProcessor handles one request: GetURL prepares the URL by its
 * behavior, and Process waits for the reply, stores it when caching, calls back and destroys its
 * GameObject.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Text;
using System.IO;

public class WWWCachedData {

	private const string kCacheFilePrefix = "RRGC_";

	public static string CheckForCached(string url)
	{
		int hash = url.GetHashCode();
		string path = Application.persistentDataPath;
		string file = kCacheFilePrefix + hash.ToString("X");
		string fullPath = path + "/" + file;
		if (File.Exists(fullPath))
		{
			using (StreamReader stream = new StreamReader(fullPath))
			{
				string results = stream.ReadToEnd();
				// Validation takes the text by reference, and what it leaves there is returned.
				if (!JALVANEXCrypt.ValidateFileHash(ref results, true))
				{
					Debug.LogError("Tampered cache");
					return null;
				}

				return results;
			}
		}
		else
		{
			return null;
		}
	}
	public static void CacheData(string url, string results)
	{
		int hash = url.GetHashCode();
		string path = Application.persistentDataPath;
		string file = kCacheFilePrefix + hash.ToString("X");
		string fullPath = path + "/" + file;

		//hash out the results..
		results = JALVANEXCrypt.AddFileHash(results, true);
		

		using (StreamWriter stream = new StreamWriter(fullPath))
		{
			stream.Write(results);
		}
	}

	public static void DestroyData(string url)
	{
		int hash = url.GetHashCode();
		DestroyData(hash);
	}
	/// <summary>
	/// Takes the URL's hash directly, the same value the string overload computes.
	/// </summary>
	public static void DestroyData(int hash)
	{
		string path = Application.persistentDataPath;
		string file = kCacheFilePrefix + hash.ToString("X");
		string fullPath = path + "/" + file;
		if (File.Exists(fullPath))
		{
			File.Delete(fullPath);
		}
	}





}

//Handler for network connections.
public class WWWProcessor : MonoBehaviour
{
	public enum Behavior
	{
		Normal,
		UniqueURL,
		CachedResults,
	}

    public Behavior m_behavior;

    public static WWWProcessor CreateInstance()
	{
		GameObject go = new GameObject("WWWProcessor");
        return go.AddComponent<WWWProcessor>();
	}

	/// <summary>
	/// Appends a time-derived parameter so each request URL differs, using '&amp;' when a query
	/// already exists.
	/// </summary>
	private string UniqifyURL(string url)
	{
		if (url.Contains("?"))
		{
			url = url + "&rrgut=" + System.DateTime.Now.GetHashCode();
		}
		else
		{
			url = url + "?rrgut=" + System.DateTime.Now.GetHashCode();
		}
		return url;
	}

    public void GetURL(string url, Dictionary<string, string> headers, string data, Action<bool, string> callback)
    {
		if (m_behavior == Behavior.UniqueURL)
		{
			url = UniqifyURL(url);
		}
		else if (m_behavior == Behavior.CachedResults)
		{
			// Only the URL-only overload reads or writes the cache; these requests are switched to
			// Normal so Process does not store their replies.
			m_behavior = Behavior.Normal;
		}

        UTF8Encoding encoding = new UTF8Encoding();
        byte[] bytes = encoding.GetBytes(data);
        WWW www = new WWW(url, bytes, headers);   
        StartCoroutine(Process(www, callback));
    }
    public void GetURL(string url, WWWForm form, Action<bool, string> callback)
	{
		if (m_behavior == Behavior.UniqueURL)
		{
			url = UniqifyURL(url);
		}
		else if (m_behavior == Behavior.CachedResults)
		{
			m_behavior = Behavior.Normal;
		}

        WWW www = new WWW(url, form);
        StartCoroutine(Process(www, callback));
    }
	public void GetURL(string url, Action<bool, string> callback)
	{
		if (m_behavior == Behavior.UniqueURL)
		{
			url = UniqifyURL(url);
		}
		else if (m_behavior == Behavior.CachedResults)
		{
			string cachedResults = WWWCachedData.CheckForCached(url);
			// An empty cached text counts as a miss, and the request is made.
			if (cachedResults != null && cachedResults != string.Empty)
			{
				if(callback != null)
				{
					callback(true, cachedResults);       
				}

				return;
			}
		}

		WWW www = new WWW(url);
		StartCoroutine(Process(www, callback));
	}
    
	private IEnumerator  Process(WWW www, Action<bool, string> callback)
    	{
			// Keeps the request alive across scene loads until the reply is handled.
			DontDestroyOnLoad(gameObject);

			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				if (m_behavior == Behavior.CachedResults)
				{
					// Stored under the request's URL, which for this behavior was not made unique.
					WWWCachedData.CacheData(www.url, www.text);
				}
				if (callback != null)
				{
					callback(true, www.text);       
				}

			}
			else
			{
				Debug.LogError("WWWProcessor request failed: " + www.error + " / " + www.text + " / " + www.url);
				if (callback != null)
				{
					callback(false, www.error);
				}
                    
			}

			Destroy(gameObject);
	      }
	


}
