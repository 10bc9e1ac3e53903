/*
 * Keeps the music, sound-effect and cursor settings in static fields behind an auto-created
 * singleton. The music and sound-effect choices persist in PlayerPrefs under "music" and "sfx",
 * and changes are announced through the static sMusicSettingChanged and sSfxSettingChanged
 * callbacks. The instance's Start reads the saved state and subscribes to the bridge's music-state
 * event. After that, OnMusicStateChanged and OnApplicationPause refresh the music fields and fire
 * the callback when the effective music state shifts. Effective music combines the saved setting,
 * whether the user's own music is playing, and the snapped flag.
 */
using UnityEngine;

public class JALVANEXOptionsHandler : AutoCreatedSingleton<JALVANEXOptionsHandler>
{
	public delegate void SettingChanged();
	
	private static bool m_bUserMusicOn;
	
	private static bool m_bMusicOn = true;
	
	private static bool m_isSnapped;
	
	private static bool m_bSfxOn = true;
	
	public static JALVANEXOptionsHandler.SettingChanged sMusicSettingChanged;
	
	public static JALVANEXOptionsHandler.SettingChanged sSfxSettingChanged;
	
	private static bool m_bHardwareCursorOn = true;
	
	public static bool m_lastInputTouch;
	
	private static bool m_bMultiTouchOn;
	
	public static bool IsMusicOn
	{
		get
		{
			// Reading the setting first creates the singleton if none exists yet.
			if (!AutoCreatedSingleton<JALVANEXOptionsHandler>.Exists())
			{
				AutoCreatedSingleton<JALVANEXOptionsHandler>.CreateInstance();
			}
			return !JALVANEXOptionsHandler.m_bUserMusicOn && JALVANEXOptionsHandler.m_bMusicOn && !JALVANEXOptionsHandler.m_isSnapped;
		}
		set
		{
			// The setter compares against the stored setting, not the combined getter, so turning
			// music on while user music plays still saves and fires the callback even though
			// IsMusicOn stays false.
			if (value == JALVANEXOptionsHandler.m_bMusicOn)
			{
				return;
			}
			JALVANEXOptionsHandler.m_bMusicOn = value;
			PlayerPrefs.SetInt("music", (!JALVANEXOptionsHandler.m_bMusicOn) ? 0 : 1);
			PlayerPrefs.Save();
			if (JALVANEXOptionsHandler.sMusicSettingChanged != null)
			{
				JALVANEXOptionsHandler.sMusicSettingChanged();
			}
		}
	}

	public static bool IsSFXOn
	{
		get
		{
			if (!AutoCreatedSingleton<JALVANEXOptionsHandler>.Exists())
			{
				AutoCreatedSingleton<JALVANEXOptionsHandler>.CreateInstance();
			}
			return JALVANEXOptionsHandler.m_bSfxOn && !JALVANEXOptionsHandler.m_isSnapped;
		}
		set
		{
			if (value == JALVANEXOptionsHandler.m_bSfxOn)
			{
				return;
			}
			JALVANEXOptionsHandler.m_bSfxOn = value;
			PlayerPrefs.SetInt("sfx", (!JALVANEXOptionsHandler.m_bSfxOn) ? 0 : 1);
			PlayerPrefs.Save();
			if (JALVANEXOptionsHandler.sSfxSettingChanged != null)
			{
				JALVANEXOptionsHandler.sSfxSettingChanged();
			}
		}
	}

	private void OnSnapChanged(Vector2 snapSettings)
	{
	}

	public static bool LastInputTouch
	{
		get
		{
			return false;
		}
		set
		{
			JALVANEXOptionsHandler.m_lastInputTouch = value;
		}
	}

	public static bool ShowSoftwareCursor
	{
		get
		{
			return !JALVANEXOptionsHandler.LastInputTouch;
		}
	}

	public static bool IsHardwareCursorOn
	{
		get
		{
			return JALVANEXOptionsHandler.m_bHardwareCursorOn;
		}
		set
		{
			// The bridge counter moves by 500 only on a real transition, so repeated sets of the
			// same value leave it unchanged.
			if (JALVANEXOptionsHandler.m_bHardwareCursorOn && !value)
			{
				JALVANEXMetroBridge._bMetroNeedsCursor -= 500;
				JALVANEXOptionsHandler.m_bHardwareCursorOn = value;
			}
			else if (!JALVANEXOptionsHandler.m_bHardwareCursorOn && value)
			{
				JALVANEXMetroBridge._bMetroNeedsCursor += 500;
				JALVANEXOptionsHandler.m_bHardwareCursorOn = value;
			}
		}
	}

	public static bool MultiTouchOn
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	private bool IsUserMusicPlaying()
	{
		return AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.IsUserMusicPlaying;
	}

	protected override void Awake()
	{
		base.Awake();
		if (AutoCreatedSingleton<JALVANEXMetroBridge>.Exists())
		{
			this.OnSnapChanged(new Vector2(Screen.width, Screen.height));
		}
	}

	private void Start()
	{
		// Runs once before subscribing, so the fields hold the current state even before the
		// bridge raises its event.
		this.OnMusicStateChanged();
		AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.OnMusicStateChanged += this.OnMusicStateChanged;
		JALVANEXOptionsHandler.IsSFXOn = (PlayerPrefs.GetInt("sfx", 1) > 0);
		// Writing the field first means the property set below sees no transition and leaves the
		// bridge's cursor counter untouched.
		JALVANEXOptionsHandler.m_bHardwareCursorOn = false;
		JALVANEXOptionsHandler.IsHardwareCursorOn = false;
		JALVANEXOptionsHandler.LastInputTouch = JALVANEXMetroBridge.IsTouchPresent;
	}

	private void OnMusicStateChanged()
	{
		// The effective state is captured before the refresh so the callback fires only on a
		// change. For example, user music starting turns IsMusicOn from true to false and fires
		// it.
		bool isMusicOn = JALVANEXOptionsHandler.IsMusicOn;
		JALVANEXOptionsHandler.m_bUserMusicOn = this.IsUserMusicPlaying();
		JALVANEXOptionsHandler.m_bMusicOn = (PlayerPrefs.GetInt("music", 1) > 0);
		if (isMusicOn != JALVANEXOptionsHandler.IsMusicOn && JALVANEXOptionsHandler.sMusicSettingChanged != null)
		{
			JALVANEXOptionsHandler.sMusicSettingChanged();
		}
	}

	private void OnApplicationPause(bool bPause)
	{
		if (bPause)
		{
			bool isMusicOn = JALVANEXOptionsHandler.IsMusicOn;
			// Pausing clears the music flag in memory only, not in PlayerPrefs, so resuming can
			// restore the saved choice.
			JALVANEXOptionsHandler.m_bMusicOn = false;
			if (isMusicOn && JALVANEXOptionsHandler.sMusicSettingChanged != null)
			{
				JALVANEXOptionsHandler.sMusicSettingChanged();
			}
		}
		else
		{
			bool bUserMusicOn = this.IsUserMusicPlaying();
			if (JALVANEXOptionsHandler.m_bUserMusicOn != bUserMusicOn)
			{
				JALVANEXOptionsHandler.m_bUserMusicOn = bUserMusicOn;
			}
			JALVANEXOptionsHandler.m_bMusicOn = (PlayerPrefs.GetInt("music", 1) > 0);
			// Fires whenever music ends up on after resume, since pausing had switched it off.
			if (JALVANEXOptionsHandler.IsMusicOn && JALVANEXOptionsHandler.sMusicSettingChanged != null)
			{
				JALVANEXOptionsHandler.sMusicSettingChanged();
			}
		}
	}
}
