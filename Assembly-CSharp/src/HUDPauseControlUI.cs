/*
 * Shows and hides the in-game pause panel and keeps the game's pause state in step with it. The
 * panel opens through TryOpenPanel when the app loses focus or is paused, or through OpenPanel and
 * OpenPanelNoPause. Resume closes it at once, then waits 0.3 seconds before ResumeGame toggles the
 * pause back off. OnPauseToggle flips direction based on the view model's IsGamePaused flag, so
 * opening and resuming must come in pairs. m_blockCollider.enabled doubles as the "panel is open"
 * flag, and the sound and music checkboxes follow the static option events subscribed in Start and
 * removed in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(JALVANEXResetable))]
public class HUDPauseControlUI : MonoBehaviour, JALVANEXNotifyReset
{
    public InGameHUDController m_hudControl;
    public GameObject m_pausePanelUIGroup;
    public Collider m_blockCollider;
    public ExitConfirmControlUI m_exitConfirmPanel;
    public GameObject m_soundButton;
    public GameObject m_musicButton;
    /// <summary>
    /// Set by TryOpenPanel and cleared in every Update, so a focus loss and an application pause
    /// arriving in the same frame try to open the panel only once.
    /// </summary>
    private bool bTriedOpenPanelThisFrame;

    void Start()
    {
        // Runs before subscribing, so the panel starts closed with checkboxes matching the current
        // settings.
        OnReset();
        JALVANEXOptionsHandler.sMusicSettingChanged += this.CheckboxUpdate;
        JALVANEXOptionsHandler.sSfxSettingChanged += this.CheckboxUpdate;
    }

    /// <summary>
    /// The option events are static, so a destroyed panel must unsubscribe or it would still be
    /// called.
    /// </summary>
    void OnDestroy()
    {
        JALVANEXOptionsHandler.sMusicSettingChanged -= this.CheckboxUpdate;
        JALVANEXOptionsHandler.sSfxSettingChanged -= this.CheckboxUpdate;
    }

    public void OnReset()
    {
        this.ClosePanel();
        this.CheckboxUpdate();
    }

    private void CheckboxUpdate()
    {
        if (m_soundButton != null)
        {
            UICheckbox[] checkboxes = m_soundButton.GetComponentsInChildren<UICheckbox>();
            for (int i = 0; i < checkboxes.Length; i++)
            {
                // The mapping is inverted: a ticked box means the sound is off, e.g. IsSFXOn true
                // gives isChecked false. Music below uses the same inversion.
                checkboxes[i].isChecked = !JALVANEXOptionsHandler.IsSFXOn;
            }
        }

        if (m_musicButton != null)
        {
            UICheckbox[] checkboxes = m_musicButton.GetComponentsInChildren<UICheckbox>();
            for (int i = 0; i < checkboxes.Length; i++)
            {
                checkboxes[i].isChecked = !JALVANEXOptionsHandler.IsMusicOn;
            }
        }
    }

    public void ResumeButtonPressed()
    {
        ClosePanel();

        if (MonoSingleton<PopupManager>.Exists()) 
        {
            // The back button stays disabled for the 0.3-second wait and is re-enabled under the
            // same "PauseControl" key in ResumeGame.
            MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(false, "PauseControl");
        }
        MonoSingleton<InGameViewModel>.Instance.ScreenDimHUD(false, "PausePanel");
        // Waits 0.3 seconds through IWaitForRealtimeSeconds, then calls ResumeGame, which performs
        // the actual unpause.
        StartCoroutine(JALVANEXTime.IWaitForRealtimeSeconds(0.3f, this.ResumeGame));
    }

    public void ResumeGame()
    {
        // This is a toggle, not an unpause. It undoes the pause from OpenPanel, but after
        // OpenPanelNoPause on a running game it would pause instead.
        OnPauseToggle();
        if (MonoSingleton<PopupManager>.Exists())
        {
            MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(true, "PauseControl");
        }
    }

    public void MusicButtonPressed()
    {
        // This only flips the stored setting and does not touch the checkboxes itself.
        JALVANEXOptionsHandler.IsMusicOn = !JALVANEXOptionsHandler.IsMusicOn;
    }

    public void SoundButtonPressed()
    {
        JALVANEXOptionsHandler.IsSFXOn = !JALVANEXOptionsHandler.IsSFXOn;
    }

    public void ExitButtonPressed()
    {
        m_exitConfirmPanel.TransitionIn();
        // The game stays paused here because ClosePanel does not call OnPauseToggle.
        ClosePanel();
        MonoSingleton<InGameViewModel>.Instance.ScreenDimHUD(false, "PausePanel");
    }

    private void ClosePanel()
    {
        // Disabling the collider is what lets TryOpenPanel treat the panel as closed again.
        m_blockCollider.enabled = false;
        m_pausePanelUIGroup.SetActive(false);
    }
    
    void OnApplicationFocus(bool bFocus)
    {
        if (!bFocus && !bTriedOpenPanelThisFrame)
        {
            // Try to open panel
            TryOpenPanel();
        }
    }

    void OnApplicationPause(bool bPause)
    {
        if (bPause && !bTriedOpenPanelThisFrame)
        {
            // Try to open panel
            TryOpenPanel();
        }
    }

    private void TryOpenPanel()
    {
        bTriedOpenPanelThisFrame = true;
        // The panel opens only if it is closed, a BlockManager exists and is PLAYING, and time is
        // not already paused. So focus loss while something else holds the pause does nothing.
        if (m_blockCollider.enabled == false 
            && MonoSingleton<BlockManager>.Exists() 
            && MonoSingleton<BlockManager>.Instance.m_state == BlockManager.eState.PLAYING 
            && !JALVANEXTime.IsPaused())
        {
            OpenPanel();
        }
    }

    private void OpenPanelInternal(bool pause)
    {
        if (pause)
        {
            OnPauseToggle();
        }
        m_blockCollider.enabled = true;
        m_pausePanelUIGroup.SetActive(true);
        MonoSingleton<InGameViewModel>.Instance.ScreenDimHUD(true, "PausePanel");
        CheckboxUpdate();
    }

    public void OpenPanel()
    {
        SingletonResource<BoostRegistry>.Instance.ClearInGameBoostActivation(true);
        // OpenPanel pauses, while OpenPanelNoPause shows the same panel without touching pause
        // state or boosts.
        OpenPanelInternal(true);
    }

    public void OpenPanelNoPause()
    {
        OpenPanelInternal(false);
    }

    /// <summary>
    /// The direction comes from Context.IsGamePaused rather than from JALVANEXTime. The flag,
    /// JALVANEXTime and analytics are then all set to the same new state.
    /// </summary>
    public void OnPauseToggle()
    {
        //pause all lame motions (blocks)
        
        if(MonoSingleton<InGameViewModel>.Instance.Context.IsGamePaused == true)
        {
            JALVANEXTime.UnPause();
            MonoSingleton<InGameViewModel>.Instance.Context.IsGamePaused = false;
            JALVANEXAnalytics.OnPause(false);
        }
        else
        {
            JALVANEXTime.Pause();
            MonoSingleton<InGameViewModel>.Instance.Context.IsGamePaused = true;
            JALVANEXAnalytics.OnPause(true);
        }
    }

    public void HelpButtonPressed()
    {
        var eventParams = new System.Collections.Generic.Dictionary<string, string>(); 
        eventParams["where"] = "ingame";
        JALVANEXAnalytics.LogEventWithParameters("Menu.Help", eventParams, false, false);

        if (MonoSingleton<PopupManager>.Exists())
        {
            MonoSingleton<PopupManager>.Instance.ShowHelpPanel();
        }
    }

    #region windows 8.1 phone fixes
    void Update()
    {
        // Clearing the flag each frame lets the next frame's focus or pause event try again.
        bTriedOpenPanelThisFrame = false;
    }
    #endregion
}
