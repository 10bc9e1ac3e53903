using UnityEngine;

/// <summary>
/// Shows, on the UITexture of its object, the picture at the address its path is bound to; the
/// download goes through a WWWTexture on the same object. A new address replaces the picture; an
/// empty one clears it.
/// </summary>
public class NguiWWWTextureBinding : NguiBinding
{
	private string m_url;

	private WWWTexture m_download;

	void Update()
	{
		object value;
		if (!TryGetValue(out value))
		{
			return;
		}
		string url = value as string;
		if (url == m_url)
		{
			return;
		}
		m_url = url;
		if (string.IsNullOrEmpty(url))
		{
			OnNewTexture(null);
			return;
		}
		if (m_download == null)
		{
			m_download = GetComponent<WWWTexture>() ?? gameObject.AddComponent<WWWTexture>();
			m_download.m_onNewTextureEvent += OnNewTexture;
		}
		m_download.Download(url);
	}

	private void OnNewTexture(Texture2D tex)
	{
		UITexture target = GetComponent<UITexture>();
		if (target != null)
		{
			target.mainTexture = tex;
			target.MarkAsChanged();
		}
	}
}
