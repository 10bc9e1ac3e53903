/*
 * Resolves a key string to text in the current language and caches the result until the language
 * or the key changes. When lookup gives nothing, the key itself is shown. Only the key is
 * serialized.
 */
using System;

[Serializable]
public class LocalizedString : UnityEngine.IUnitySerializable
{
    /// <summary>
    /// The cache is valid only while m_lastString and m_lang match the current key and language.
    /// </summary>
    private string m_lastString;
    private string m_localized;
    private LanguageCode m_lang;

	public string m_string = string.Empty;

    /// <summary>
    /// Not serialized, so a deserialized instance keeps "default".
    /// </summary>
    private string m_category = "default";
	public string Category { get { return m_category; } }
	
	public LocalizedString()
	{
        m_localized = null;
    }

    public LocalizedString(string inString, string inCategory)
        : this(inString)
    {
        m_category = inCategory;
    }

    public LocalizedString(string inString)
    {
        m_string = inString;
        m_localized = null;
    }

    /// <summary>
    /// Clearing the cache forces a new lookup on the next read.
    /// </summary>
    public void SetString(string inString)
    {
        m_string = inString;
        m_localized = null;
    }

	public override string ToString()
	{
		if (m_string == null)
		{
			return string.Empty;
		}
		
        LanguageCode lang = Language.CurrentLanguage();

        // A failed lookup leaves the cache empty, so the lookup is retried on every call until a
        // translation appears.
        if (m_localized == null || lang != m_lang || m_lastString != m_string)
        {
            m_localized = null;

            string localized = Language.Get(m_string);

            if (localized != null && localized.Length > 0)
            {
                m_lastString = m_string;
                m_localized = localized;
                m_lang = lang;
            }
        }

        if (m_localized != null)
        {
            return m_localized;
        }
        
        return m_string;
    }

	/// <summary>
	/// Hashes the key, not the translated text, so the hash stays the same when the language
	/// changes.
	/// </summary>
	public override int GetHashCode()
	{
		if (m_string == null)
		{
			return 0;
		}
		
		return m_string.GetHashCode();
	}
	
	public static implicit operator string( LocalizedString lstring)
	{
		if (lstring.m_string == null)
		{
			return string.Empty;
		}
		
		return lstring.ToString();
	}

    #region IUnitySerializable Members    
public LocalizedString(global::System.UIntPtr dummy) { }
public virtual void Unity_Serialize()
{
global::UnityEngine.Serialization.SerializedStateWriter.Instance.WriteString(m_string);
}

public virtual void Unity_Deserialize()
{
this.m_string = (global::UnityEngine.Serialization.SerializedStateReader.Instance.ReadString() as global::System.String);
}

public virtual void Unity_RemapPPtrs() { }

    #endregion
}
