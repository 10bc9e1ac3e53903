using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class BasicSound:MonoBehaviour
{
    public bool m_playOnEnable = true;
    private bool m_setSettingsChanged;
    protected bool SetSettingsChanged
    {
        get
        {
            return m_setSettingsChanged;
        }
        set
        {
            if (m_setSettingsChanged != value)
            {
                m_setSettingsChanged = value;
                if (value)
                    JALVANEXOptionsHandler.sSfxSettingChanged += Play;
                else
                    JALVANEXOptionsHandler.sSfxSettingChanged -= Play;
            }
        }
    }

    void OnEnable()
    {
        if (!m_playOnEnable)
            return;
        Play();
    }

    public void Play()
    {
        Play(null);
    }

    public void Play(AudioClip c)
    {
        SFXCountCap sfx = GetComponent<SFXCountCap>();
        if (sfx != null && !sfx.HasPermission) 
            return;
        
        if (audio.loop)
            SetSettingsChanged = true;

        if (!JALVANEXOptionsHandler.IsSFXOn)
        {
            audio.Stop();
            return;
        }
        if (audio.isPlaying)
            audio.Stop();
        if (c != null && audio.clip != c)
            audio.clip = c;
        audio.Play();
    }

    public void Stop()
    {
        SetSettingsChanged = false;
        audio.Stop();
    }

    void OnDestroy()
    {
        SetSettingsChanged = false;
    }
}
