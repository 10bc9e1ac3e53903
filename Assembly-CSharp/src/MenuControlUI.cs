/*
 * Drives the map menu screen: it wires menu buttons to panels, popups, the settings slide-out and
 * the sound and music options. It also polls in the background for Facebook app requests and
 * connectivity. Start clears the panel stack, launches the request poll, logs gate analytics and
 * syncs the checkboxes, then subscribes OnReset to option changes. OnEnable and OnDisable resume
 * and stop the coroutines as the object is toggled. Found requests go through ConsumeFBAndCheck,
 * which may open the messages panel once.
 */
using Bitrave;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(JALVANEXResetable))]
public class MenuControlUI : MonoSingleton<MenuControlUI>, JALVANEXNotifyReset
{
    // REFERENCES (Set in Inspector)
    public ViewModel            m_viewModel;
    public Ui                   m_ui;
    public GameObject           m_soundButton;
    public GameObject           m_musicButton;
    public TweenPosition        m_settingsPanelTween;
    public GameObject           m_settingsGearIcon;
    public GameObject           m_MainMapPanel;
    public GameObject           m_AchievementPanel;
    public GameObject           m_LeaderboardsPanel;
    
    /// <summary>
    /// Seconds CheckForAppRequests waits between polls, so with the default of 20 a check runs
    /// about three times a minute.
    /// </summary>
    public float m_timeBetweenFBRequestChecks = 20.0f;
    /// <summary>
    /// Becomes true on the poll's first pass. OnEnable and OnDisable read it so that only a poll
    /// that has already started is resumed or stopped.
    /// </summary>
    private bool m_bCoroutineRunning = false;     // A flag to track if the app request coroutine has been started

    // INTERNAL STATE
    private JALVANEX_UIPanelStack    m_panelStack = new JALVANEX_UIPanelStack(                    );
    /// <summary>
    /// Starts true and is cleared the first time ConsumeFBAndCheck opens the messages panel, so
    /// that panel opens by itself at most once per instance.
    /// </summary>
    private bool                m_bFirstTimeMessagesComplete = true;                    // To check for app requests and then display the message dlg

    // INITIALIZE       
	private void                Start()
    {
        // Overwrites any Inspector value of m_ui with the view model's context.
        m_ui = m_viewModel.Context;
        m_panelStack.ClearStack();
        OnReceivedOnlineRequests();

        // Logs analytics only when the current gate exists and is in the REACHED state.
        GateContext gate = SocialGateManager.Instance.m_context.GetCurrentGate();
        if ( gate != null && gate.P_ActiveState_InCode == GateContext.eActiveState.REACHED )
        {
            JALVANEXAnalytics.LogEvent("Social.CheckGate", false, false);
            JALVANEXAnalytics.UpdateUserStat("Social.NumGateChecks", 1);
        }
        // Syncs the checkboxes now; the subscriptions below resync them whenever either
        // option-changed event is raised.
        OnReset(); // Reset Button State
        JALVANEXOptionsHandler.sMusicSettingChanged += this.OnReset;
        JALVANEXOptionsHandler.sSfxSettingChanged += this.OnReset;
	}

    /// <summary>
    /// Each checkbox shows the inverse of its setting, checked meaning off. For example, with
    /// IsSFXOn true every sound checkbox is unchecked.
    /// </summary>
    public void OnReset()
    {
        if (m_soundButton != null)
        {
            UICheckbox[] allCheckboxes = m_soundButton.GetComponentsInChildren<UICheckbox>();
            for( int i = 0; i < allCheckboxes.Length; ++i )
            {
                allCheckboxes[i].isChecked = !JALVANEXOptionsHandler.IsSFXOn;
            }
        }

        if (m_musicButton != null)
        {
            UICheckbox[] allCheckboxes = m_musicButton.GetComponentsInChildren<UICheckbox>();
            for( int i = 0; i < allCheckboxes.Length; ++i )
            { 
                allCheckboxes[i].isChecked = !JALVANEXOptionsHandler.IsMusicOn;
            }
        }
    }

    private void OnReceivedOnlineRequests()
    {
        {
            // Stopping by name first means only one CheckForAppRequests poll runs, even if this is
            // called again.
            StopCoroutine("CheckForAppRequests");
            StartCoroutine("CheckForAppRequests");
        }            
    }

    /// <summary>
    /// Every 5 seconds, forever, it tells the social context that the application was activated;
    /// only StopAllCoroutines in OnDisable ends it.
    /// </summary>
    private IEnumerator CheckOnlineStatus()
    {
        while(true)
        {
            yield return new WaitForSeconds(5.0f);
            ViewModel.Instance.Context.Social.OnMetroApplicationActivated();
        }

    }

    private void OnEnable()
    {
        SingletonResource<MusicControl>.Instance.MapMusic();

        if(m_bCoroutineRunning)
        {
            StartCoroutine("CheckForAppRequests");
        }

        StartCoroutine("CheckOnlineStatus");
    }

    private void OnDisable()
    {
        if(m_bCoroutineRunning)
        {
            StopAllCoroutines();
        }
    }

    /// <summary>
    /// Requests already held in memory are consumed at once. Otherwise it asks Facebook for them,
    /// and the local bWaitingFBResult flag stops a second query while a callback is still pending.
    /// </summary>
    private IEnumerator CheckForAppRequests()
    {
        bool bWaitingFBResult = false;

        while (true)
        {
            m_bCoroutineRunning = true;
            JALVANEXFacebook facebook = JALVANEXFacebook.Instance;
            if (facebook.IsLoggedIn() && facebook.CurrentUser != null)
            {
                if (facebook.CurrentUser.m_requests != null && facebook.CurrentUser.m_requests.Count > 0)
                {
                    ConsumeFBAndCheck();
                }
                else if (!bWaitingFBResult)
                {
                    bWaitingFBResult = true;
                    // Clears the wait flag in the callback, so the next pass can query again even
                    // after a failure.
                    JALVANEXFacebook.Instance.CheckForAppRequests(bSuccess =>
                    {
                        bWaitingFBResult = false;
                        // Re-checks CurrentUser and m_requests because they may have changed while
                        // the query was pending.
                        if (bSuccess && facebook.CurrentUser != null && facebook.CurrentUser.m_requests != null)
                        {
                            ConsumeFBAndCheck();
                        }
                    });
                }
            }

            yield return new WaitForSeconds(m_timeBetweenFBRequestChecks);
        }
    }

    private void ConsumeFBAndCheck()
    {
        {
            // The count guard matters because the callback path can arrive here with an empty
            // request list.
            if (JALVANEXFacebook.Instance.CurrentUser.m_requests.Count > 0)
            {
                UCRequests.Instance.ConsumeFBRequests();
            }

            // The messages panel opens only on the first pass that has active requests and at
            // least one unlocked level beyond zero.
            if (m_bFirstTimeMessagesComplete
                && UCRequests.Instance.m_context.ActiveRequests.Count > 0
                && MonoSingleton<ViewModel>.Instance.Context.LevelsInfo.P_MaxUnlockedLevel > 0)
            {
                m_bFirstTimeMessagesComplete = false;
                PopupManager popupManager = PopupManager.Instance;
                popupManager.ShowMessagesPanel();
            }
        }
    }

#region ButtonListeners

    public void ExitToTitleButtonPressed()
    {
        ToTitleScreen();
    }

    /// <summary>
    /// Besides loading the title scene, it records the menu view, dismisses the level info popup
    /// and clears the active UI root.
    /// </summary>
    private void ToTitleScreen()
    {
        Application.LoadLevel("TitleScene");
        JALVANEXAnalytics.OnMenuShown("Title");
        PopupManager popupManager = PopupManager.Instance;
        popupManager.DismissLevelInfoPanel();
        AutoCreatedSingleton<UIRootManager>.Instance.SetActiveUIRoot(null);
    }

  
    public void                 OnBackButtonPressed             (               )
    {
        m_panelStack.PopPanel();
    }
    
    public void                 OnAchievementButtonPressed      (               )
    {
        m_panelStack.PushPanelOpen(m_AchievementPanel, false);
    }
    
    /// <summary>
    /// When offline, it shows a no-internet popup with an empty callback and returns without
    /// opening the leaderboards.
    /// </summary>
    public void OnFriendsButtonPressed()
    {
        if (!JALVANEXMiscTools.IsOnline())
        {
            JALVANEXMetroBridge bridge = AutoCreatedSingleton<JALVANEXMetroBridge>.Instance;
            bridge.ShowPopup(UCRequests.m_noInternetTitleText, UCRequests.m_noInternetText, () => { });
            return;
        }

        m_panelStack.PushPanelOpen(m_LeaderboardsPanel, false);
    }
    
    public void                 ShowLevelInfoPanel             (                )
    {
		PopupManager popupManager = MonoSingleton<PopupManager>.Instance;
		popupManager.ShowLevelInfoPanel();
    }
 
    public void                 OnSettingsButtonPressed         (               )
    {
        // A tween factor below 0.5 counts as closed. It resyncs the checkboxes, slides the panel
        // open and turns the gear to 300 degrees over 0.7 seconds. Otherwise the panel plays in
        // reverse and the gear returns to 0.
        if(m_settingsPanelTween.tweenFactor < 0.5f)
        {
            OnReset();

            m_settingsPanelTween.Play(true);
            iTween.RotateTo(m_settingsGearIcon,iTween.Hash
                (
                "rotation",new Vector3(0,0,300.0f),
                "time",0.7f,
                "easetype",iTween.EaseType.easeOutSine
                ));
        }
        else
        {
            m_settingsPanelTween.Play(false);
            iTween.RotateTo(m_settingsGearIcon,iTween.Hash
                (
                "rotation",new Vector3(0,0,0),
                "time",0.7f,
                "easetype",iTween.EaseType.easeOutSine
                ));
        }
    }

    public void CloseSettings()
    {
        // Toggles only when the panel is at least half open, so calling this on a closed panel
        // does nothing.
        if (m_settingsPanelTween.tweenFactor >= 0.5f)
        {
            OnSettingsButtonPressed();
        }
    }


    public void                 HelpButtonPressed               (               )
    {
		PopupManager popupManager = MonoSingleton<PopupManager>.Instance;
		popupManager.ShowHelpPanel();
		// Tags the help event with where = map so analytics can tell where it came from.
		System.Collections.Generic.Dictionary<string, string > levelParams = new System.Collections.Generic.Dictionary<string, string>();
		levelParams["where"] = "map";
		JALVANEXAnalytics.LogEventWithParameters("Menu.Help", levelParams, false, false);
    }

    public void                 LivesButtonPressed              (               )
    {
        PopupManager popupManager = MonoSingleton<PopupManager>.Instance;
        popupManager.ShowLivesPanel();
    }
    
    public void                 MessagesButtonPressed               (               )
    {
        PopupManager popupManager = MonoSingleton<PopupManager>.Instance;
        popupManager.ShowMessagesPanel();
    }
    
    public void                 CreditsButtonPressed            (               )
    {
        // Opens the credits page in the external browser.
        Application.OpenURL(@"http://svc.game.example/CreditsPage/Credits.html");
    }

    public void             SoundButtonPressed  (               )
    {
        // Only flips the stored flag; the checkboxes update through OnReset when the options
        // handler raises its change event.
        JALVANEXOptionsHandler.IsSFXOn = !JALVANEXOptionsHandler.IsSFXOn;
    }

    public void             MusicButtonPressed(                 )
    {
        JALVANEXOptionsHandler.IsMusicOn = !JALVANEXOptionsHandler.IsMusicOn;
    }

#endregion
};
