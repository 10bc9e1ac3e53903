/*
 * Decides in Awake whether its GameObject survives, destroying it through KillMe when a rule
 * fails. The rules run in order. Any matching destroy filter kills it. A non-empty keep-filter
 * list must have at least one match. QA-only objects need a QA build. Finally, only m_WP8 among
 * the platform flags is checked.
 */
using System;
using UnityEngine;

public class JALVANEXPlatformHandler : MonoBehaviour
{
	[Serializable]
	public class Filter
	{
		public string m_key;
		
		public string m_value;
	}

	public bool m_iOS = true;
	
	public bool m_Android = true;
	
	public bool m_Amazon = true;
	
	public bool m_Desktop = true;
	
	public bool m_MetroX86 = true;
	
	public bool m_MetroARM = true;
	
	public bool m_WP8 = true;
	
	public bool m_browser = true;
	
	public bool m_Flash = true;
	
	public bool m_QABuildOnly;
	
	public JALVANEXPlatformHandler.Filter[] m_destroyFilters;
	
	public JALVANEXPlatformHandler.Filter[] m_keepFilters;
	
	private bool CheckCriteria(JALVANEXPlatformHandler.Filter f)
	{
		// A value of "!^" matches when the key has any non-empty config value; otherwise the
		// config value must equal m_value exactly.
		return (!(f.m_value == "!^")) ? (JALVANEXCrossPlatformCfg.GetValue(f.m_key) == f.m_value) : (JALVANEXCrossPlatformCfg.GetValue(f.m_key) != string.Empty);
	}

	public void Awake()
	{
		if (this.m_destroyFilters != null)
		{
			foreach (JALVANEXPlatformHandler.Filter f in this.m_destroyFilters)
			{
				if (this.CheckCriteria(f))
				{
					this.KillMe();
					return;
				}
			}
		}
		if (this.m_keepFilters != null && this.m_keepFilters.Length > 0)
		{
			bool bKeep = false;
			foreach (JALVANEXPlatformHandler.Filter f in this.m_keepFilters)
			{
				if (this.CheckCriteria(f))
				{
					bKeep = true;
					break;
				}
			}
			if (!bKeep)
			{
				this.KillMe();
				return;
			}
		}
		if (this.m_QABuildOnly && !JALVANEXMiscTools.IsQABuild())
		{
			this.KillMe();
			return;
		}
		if (this.m_WP8)
		{
			return;
		}
		this.KillMe();
	}

	/// <summary>
	/// Virtual, so subclasses can change how removal happens.
	/// </summary>
	protected virtual void KillMe()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
