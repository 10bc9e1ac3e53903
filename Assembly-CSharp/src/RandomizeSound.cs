/*
 * Plays a randomly chosen clip on the object's AudioSource, on enable by default, unless an
 * SFXCountCap on the object holds no token or sound effects are off.
 */
using UnityEngine;

public class RandomizeSound : MonoBehaviour
{
	public AudioClip[] m_SoundSelection;
	public bool m_playOnEnable = true;
	
	private bool m_setSettingsChanged = false;
	
	/// <summary>
	/// The setter acts only on a change, so Play is never subscribed twice.
	/// </summary>
	protected bool SetSettingsChanged
	{
		get { return m_setSettingsChanged; }
		set
		{
			if( m_setSettingsChanged != value )
			{
				m_setSettingsChanged = value;
				
				if( value )
				{
					JALVANEXOptionsHandler.sSfxSettingChanged += Play;
				}
				else
				{
					JALVANEXOptionsHandler.sSfxSettingChanged -= Play;
				}
			}
		}
	}
	
	private void OnEnable()
	{
		if( !m_playOnEnable )
		{
			return;
		}
		
		Play();
	}
	
	public virtual void Play()
	{
		SFXCountCap countCap = GetComponent<SFXCountCap>();
		if( countCap != null && !countCap.HasPermission )
		{
			
			return;
		}
		
		// A looping sound subscribes before the SFX check, so even when silenced here it is played
		// again by a later settings change.
		if( audio.loop )
		{ 
			SetSettingsChanged = true;
		}
		

		if( !JALVANEXOptionsHandler.IsSFXOn )
		{
			audio.Stop();
			return;
		}
		
		audio.clip = m_SoundSelection[ Random.Range(0, m_SoundSelection.Length) ];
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
