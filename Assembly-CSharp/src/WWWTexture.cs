/*
 * Downloads an image from m_serverPath and puts it on this object's renderer and on any renderers
 * handed to ApplyToRenderer, each through its own material copy that ResetTexture can undo.
 * Downloaded textures go into a static cache keyed by URL, so a later request for the same URL in
 * any instance applies at once. A static count shared by all instances allows kMaxActiveStreams
 * requests at a time, and the stop paths use m_bWaitingForTex to give a slot back. A download
 * asked for while disabled waits for OnEnable.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;



public class WWWTexture : MonoBehaviour 
{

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
    // Each renderer's shared material from before its copy was made, which ResetTexture restores.
    private Dictionary<Renderer, Material> m_sharedMaterials = new Dictionary<Renderer, Material>();
    

	public virtual void Start () 
	{
		if(m_bDownloadAtStart)
		{
			StartDownload();
		}
	}

    /// <summary>
    /// A new URL cancels the running download and releases its slot; the same URL leaves it
    /// running.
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
                if (m_bWaitingForTex)
                    ms_numActive--;
                m_bWaitingForTex = false;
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
        
        // A cached texture is applied without taking a request slot.
        if (ms_texCache.ContainsKey(m_serverPath))
        {
            RemoteTexture = ms_texCache[m_serverPath];
            ApplyNewTexture();
            return;
        }



        if (!enabled || !gameObject.activeInHierarchy)
        {
            m_bNeedsDownloadOnEnable = true;
            return;
        }

		// Each new request made here gets the full number of retries.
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

    private void OnDisable()
    {
        // Hiding stops the download's coroutine: its stream is given back, and it starts again on
        // enable.
        if (m_bIsDownloading)
        {
            StopAllCoroutines();
            m_bIsDownloading = false;
            m_bNeedsDownloadOnEnable = true;
            if (m_bWaitingForTex)
                ms_numActive--;
            m_bWaitingForTex = false;
        }
    }


	private void StartDownload()
	{
        m_finalURL = m_serverPath;

		StartCoroutine(Download_Impl());
	}


    private const int MAX_RETRIES = 3;
    private int m_retries; 

	/// <summary>
	/// Polls every 0.1 seconds for a free slot. An error is logged and retried after one second, up
	/// to MAX_RETRIES times.
	/// </summary>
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

        // Decremented after the request finishes, or where the download is stopped mid-request.
        ms_numActive++;
        m_bWaitingForTex = true;

        WWW  www = new WWW(url);

		yield return www;
        ms_numActive--;
        m_bWaitingForTex = false;
        m_bIsDownloading = false;
        
		if (string.IsNullOrEmpty(www.error))
		{
			// Replies whose text begins with this prefix are logged and neither cached nor
			// applied.
			if (www.text.StartsWith("GIF89a2", StringComparison.Ordinal))
			{
				Debug.LogError("No good: " + url);
			}
			else
			{
				RemoteTexture = www.texture;
				
				ms_texCache[url] = RemoteTexture;
				
				ApplyNewTexture();
			}

		}
		else
		{
			Debug.LogError("WWWTexture error: " + www.error);

			if (m_retries < MAX_RETRIES)
			{
				yield return new WaitForSeconds(1f);
				m_retries++;
				StartDownload();
			}
		}
	}

	/// <summary>
	/// The main-texture assignment goes through OwnMaterial, so shared materials stay untouched;
	/// m_onNewTextureEvent then receives the texture.
	/// </summary>
	protected virtual void ApplyNewTexture()
	{
		if(renderer != null)
		{
			OwnMaterial(renderer).mainTexture = RemoteTexture;
		}

		foreach (Renderer rend in m_interestedRenderers)
		{
			OwnMaterial(rend).mainTexture = RemoteTexture;
		}

		if (m_onNewTextureEvent != null)
		{
			m_onNewTextureEvent(RemoteTexture);
		}
	}

    /// <summary>
    /// Before the texture arrives, the renderer is queued and ApplyNewTexture fills it in later.
    /// </summary>
    public void ApplyToRenderer(Renderer rend)
    {
        if (RemoteTexture != null)
        {
            OwnMaterial(rend).mainTexture = RemoteTexture;
        }
        else
        {
            m_interestedRenderers.Add(rend);
        }
    }

    /// <summary>
    /// The renderer's own copy of its material, its shared one remembered first.
    /// </summary>
    private Material OwnMaterial(Renderer rend)
    {
        // Only the first shared material is kept, so repeated calls still remember the renderer's
        // material from before any copy.
        if (!m_sharedMaterials.ContainsKey(rend))
            m_sharedMaterials[rend] = rend.sharedMaterial;
        return rend.material;
    }

	/// <summary>
	/// Reading material first gets the copy; once the shared one is restored, reading it would make
	/// a fresh copy instead. The texture itself stays in the shared cache and is not destroyed.
	/// </summary>
	public virtual void ResetTexture()
	{
		if(renderer != null && m_sharedMaterials.ContainsKey(renderer))
		{
			var ownMat = renderer.material;

			renderer.sharedMaterial = m_sharedMaterials[renderer];

			Destroy( ownMat);
		}

		foreach (Renderer rend in m_interestedRenderers)
		{
			if (!m_sharedMaterials.ContainsKey(rend))
				continue;
			var ownMat = rend.material;
			
			rend.sharedMaterial = m_sharedMaterials[rend];
			
			Destroy( ownMat);
		}
	}
}
