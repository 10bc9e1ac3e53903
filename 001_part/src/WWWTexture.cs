using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;



public class WWWTexture : MonoBehaviour 
{

    /// <summary>
    /// Every instance shares this limit, so downloads run one at a time.
    /// </summary>
    private const int kMaxActiveStreams = 1;
    internal static int ms_numActive = 0;

	public string m_serverPath;
    private string m_finalURL;
	public bool m_bDownloadAtStart;
	public Action<Texture2D> m_onNewTextureEvent;
    public Texture2D RemoteTexture { get; protected set; }

    private bool m_bNeedsDownloadOnEnable;
    private bool m_bIsDownloading;
    private bool m_bWaitingForTex;

    private static Dictionary<string, Texture2D> ms_texCache = new Dictionary<string, Texture2D>();

    public List<Renderer> m_interestedRenderers = new List<Renderer>();
    

	public virtual void Start () 
	{
		if(m_bDownloadAtStart)
		{
			StartDownload();
		}
	}

    /// <summary>
    /// A new URL cancels the running download; asking again for the same URL while it loads does
    /// nothing.
    /// </summary>
    public void Download(string url)
    {
        if (m_bIsDownloading)
        {
            if (url != m_serverPath)
            {
                // Stop Current download
                StopAllCoroutines();
                m_bIsDownloading = false;
            }
            else
            {
                // This is the same download... dont do anything.
                return;
            }
        }
        
        m_serverPath = url;

        Download();
    }

	void OnDestroy()
	{
	}

    public void Download()
    {
        if (m_bIsDownloading)
            return;
        
        // Cached textures are applied at once, even while disabled.
        if (ms_texCache.ContainsKey(m_serverPath))
        {
            RemoteTexture = ms_texCache[m_serverPath];
            ApplyNewTexture();
            return;
        }



        // Inactive objects cannot run coroutines, so the download waits until OnEnable.
        if (!enabled || !gameObject.activeInHierarchy)
        {
            m_bNeedsDownloadOnEnable = true;
            return;
        }

		m_retries = 0;
        StartDownload();

    }

    private void OnEnable()
    {
        if (m_bNeedsDownloadOnEnable)
        {
            m_bNeedsDownloadOnEnable = false;
            StartDownload();
        }
    }


	private void StartDownload()
	{
        m_finalURL = m_serverPath;

		StartCoroutine(Download_Impl());
	}


    private const int MAX_RETRIES = 3;
    private int m_retries; 

	private IEnumerator Download_Impl()
	{

        if (string.IsNullOrEmpty(m_finalURL))
			yield break;
        m_bIsDownloading = true;
		string url = m_finalURL;

        while (ms_numActive >= kMaxActiveStreams )
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Decremented only after the request finishes; stopping the coroutine mid-request leaves
        // the count raised and blocks all later downloads.
        ms_numActive++;

        WWW  cachedData = new WWW(url);

		yield return cachedData;
        ms_numActive--;
        m_bIsDownloading = false;
        
		if (string.IsNullOrEmpty(cachedData.error))
		{
			// Responses starting with this marker are rejected and not cached.
			if (cachedData.text.Substring(0, 7) == "GIF89a2")
			{
				Debug.LogError("No good: " + url);
			}
			else
			{
				RemoteTexture = cachedData.texture;
				
				ms_texCache[url] = RemoteTexture;
				
				ApplyNewTexture();
			}

		}
		else
		{
			Debug.LogError("WWWTexture error: " + cachedData.error);

			// Up to MAX_RETRIES retries, one second apart; Download resets the counter, but a
			// retry leaves it.
			if (m_retries < MAX_RETRIES)
			{
				yield return new WaitForSeconds(1f);
				m_retries++;
				StartDownload();
			}
		}
	}

	protected virtual void ApplyNewTexture()
	{
		if(renderer != null)
		{
			renderer.material.mainTexture = RemoteTexture;
		}

		foreach (Renderer rend in m_interestedRenderers)
		{
			rend.material.mainTexture = RemoteTexture;
		}

		if (m_onNewTextureEvent != null)
		{
			m_onNewTextureEvent(RemoteTexture);
		}
	}

    /// <summary>
    /// Without a texture yet, the renderer is remembered and set when the download finishes.
    /// </summary>
    public void ApplyToRenderer(Renderer rend)
    {
        if (RemoteTexture != null)
        {
            rend.material.mainTexture = RemoteTexture;
        }
        else
        {
            m_interestedRenderers.Add(rend);
        }
    }

	/// <summary>
	/// Restores shared materials and destroys the per-renderer copies that material access created.
	/// </summary>
	public virtual void ResetTexture()
	{
		if(renderer != null)
		{
			var origMat = renderer.material;

			renderer.material = renderer.sharedMaterial;

			Destroy( origMat);
		}

		foreach (Renderer rend in m_interestedRenderers)
		{
			var origMat = rend.material;
			
			rend.material = rend.sharedMaterial;
			
			Destroy( origMat);
		}
	}
}
