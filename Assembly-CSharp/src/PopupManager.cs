/*
 * Owns the modal pop-up panels, which stay alive across scenes, and opens and closes each one
 * through a Show/Dismiss pair. Each pair zooms the panel in or out and claims or releases the
 * shared screen dim under that panel's own source name. The dim and the device back button are
 * counted by string source, so the dim stays on until the last source lets go; it is then faded
 * and switched off after a real-time delay. Some pairs do more: the boost pop-ups pause and
 * unpause game time, the level-info pop-up keeps a one-shot close callback and starts a
 * leaderboard request, and closing the friends or quests pop-up may unlock the selected gate.
 * DismissAllPopups hides the listed panels at once and wipes both counts. PlayButtonPressed drops
 * the level-info callback, closes that pop-up, and then either loads the level picked on the map
 * or restarts the current one.
 */
using UnityEngine;
using System.Collections.Generic;
using EZData;
using AppCode;
using AppCode.Client;
using AppCode.Social;

public class PopupManager : MonoSingleton<PopupManager>
{
    // data
    public GameObject m_LevelInfoPopupPanel;
    public GameObject m_HelpPopupPanel;
    public GameObject m_LivesPopupPanel;
    public GameObject m_GetMorePopupPanel;
    public GameObject m_MessagesPanel;
    public GameObject m_FriendsPanel;
    public GameObject m_GatePanel;
    public GameObject m_QuestsPanel;
    public GameObject m_GenericMessagePanel;
    public GameObject m_BoostLockedPopupPanel;
    public GameObject m_SnappedPanel;
    public GameObject m_UnderConstructionPanel;

    public GameObject m_screenDimFront;
    public GameObject m_inputBlocker;
    public GameObject m_playSFX;
    private TweenAlpha m_dimTween;

    /// <summary>
    /// One-shot callback that DismissLevelInfoPanel runs when the level-info pop-up closes. It is
    /// cleared after it runs, and PlayButtonPressed clears it before closing the pop-up, so
    /// pressing Play skips it.
    /// </summary>
    private System.Action m_onLevelInfoClose = null;

    /// <summary>
    /// Source names that are currently asking for the screen dim. Because this is a set, a source
    /// that asks twice still counts once, and a single release frees it.
    /// </summary>
    private HashSet<string> m_dimmers = new HashSet<string>();
    /// <summary>
    /// Source names that are currently holding the device back button off, counted the same way as
    /// the dimmers.
    /// </summary>
    private HashSet<string> m_backButtonDisableSources = new HashSet<string>();


    protected override void Awake()
    {
        base.Awake();

        // Attaches an NguiRootContext to the popup root and gives it the shared ViewModel context.
        gameObject.AddComponent<NguiRootContext>().SetContext(ViewModel.Instance.Context);
    }

    void Start()
    {
        // Keeps the popups across scene loads, and they start hidden with no dim and no input
        // blocker.
        DontDestroyOnLoad(gameObject);

        DismissAllPopups();
    }

    public void OnDestroy()
    {
        // Drops the static event subscription that ShowMessagesPanel makes, so the event cannot
        // call back into a destroyed manager.
        UCRequests.OnNoMoreMessagesEvent -= DismissMessagesPanel;
    }

    /// <summary>
    /// Hides panels directly; the dim's sources and the back button's locks go with them, so the
    /// next pop-up dims again.
    /// </summary>
    public void DismissAllPopups()
    {
        NGUITools.SetActive(m_LevelInfoPopupPanel, false);
        NGUITools.SetActive(m_HelpPopupPanel, false);
        NGUITools.SetActive(m_LivesPopupPanel, false);
        NGUITools.SetActive(m_GetMorePopupPanel, false);
        NGUITools.SetActive(m_MessagesPanel, false);
        NGUITools.SetActive(m_FriendsPanel, false);
        NGUITools.SetActive(m_GatePanel, false);
        NGUITools.SetActive(m_QuestsPanel, false);
        NGUITools.SetActive(m_GenericMessagePanel, false);
        NGUITools.SetActive(m_BoostLockedPopupPanel, false);
        // The snapped panel is not in this list and keeps whatever state it had.
        NGUITools.SetActive(m_UnderConstructionPanel, false);

        DisableScreenDim();
        DisableInputBlocker();
        m_dimmers.Clear();
        m_backButtonDisableSources.Clear();
        JALVANEX_UIDeviceBackButton.sIsBackButtonEnabled = true;
    }

    public bool IsScreenDimmed
    {
        // Reads the dim object's active state, so this stays true during the 0.3 s fade-out until
        // the delayed switch-off runs.
        get { return m_screenDimFront.activeInHierarchy; }
    }

    /// <summary>
    /// Claims the dim for source when forward is true and releases it otherwise. Example: HelpPanel
    /// then GenericMessagePanel claim it, so the set grows 0→1→2, and only the first claim
    /// activates the dim and plays the tween forward. Releasing GenericMessagePanel leaves 1 and
    /// changes nothing; releasing HelpPanel empties the set, plays the tween backwards and
    /// schedules the switch-off. Releasing a name that never claimed does nothing.
    /// </summary>
    public void ScreenDim(bool forward, string source)
    {
        if (forward)
        {
            if (m_dimmers.Count == 0)
            {
                m_screenDimFront.SetActive(true);

                // The fade tween is looked up lazily under the dim object and cached. If there is
                // none, the dim appears without a fade.
                if (m_dimTween == null)
                {
                    m_dimTween = m_screenDimFront.GetComponentInChildren<TweenAlpha>();
                }

                if (m_dimTween != null)
                {
                    m_dimTween.Play(forward);
                }
            }

            m_dimmers.Add(source);
        }
        else if (m_dimmers.Remove(source))
        {
            if (m_dimmers.Count == 0)
            {
                if (m_dimTween == null)
                {
                    m_dimTween = m_screenDimFront.GetComponentInChildren<TweenAlpha>();
                }

                if (m_dimTween != null)
                {
                    m_dimTween.Play(forward);
                }

                // Turns the dim off after 0.3 s of real time so the fade-out can play even while
                // game time is paused, unless a popup has asked for the dim again meanwhile.
                StartCoroutine(JALVANEXTime.IWaitForRealtimeSeconds(0.3f, () => { if (m_dimmers.Count == 0) DisableScreenDim(); }));
            }
        }
    }

    /// <summary>
    /// Keeps the device back button off while any source holds it. The flag goes false on the first
    /// disable and back to true only when the last holding source re-enables. A re-enable from a
    /// source that holds nothing is ignored.
    /// </summary>
    public void BackButtonEnablerDisable(bool enable, string source)
    {
        if (!enable)
        {
            if (m_backButtonDisableSources.Count == 0)
            {
                JALVANEX_UIDeviceBackButton.sIsBackButtonEnabled = false;
            }

            m_backButtonDisableSources.Add(source);
        }
        else if (m_backButtonDisableSources.Remove(source))
        {
            if (m_backButtonDisableSources.Count == 0)
            {
                JALVANEX_UIDeviceBackButton.sIsBackButtonEnabled = true;
            }
        }
    }

    private void DisableScreenDim()
    {
        m_screenDimFront.SetActive(false);
    }

    public void EnableInputBlocker()
    {
        m_inputBlocker.SetActive(true);
    }

    public void DisableInputBlocker()
    {
        m_inputBlocker.SetActive(false);
    }

    public void ShowGenericMessagePanel(string title, string message)
    {
        // Plain message showing only the OK button, with no callback.
        GenericMessagePanelStartup(title, message, false, null, null, null);
    }

    public void ShowGenericMessagePanel(string title, string message, System.Action okButtonDelegate)
    {
        GenericMessagePanelStartup(title, message, false, okButtonDelegate, null, null);
    }

    public void ShowGenericMessagePanelYesNo(string title, string message, System.Action yesButtonDelegate, System.Action noButtonDelegate)
    {
        GenericMessagePanelStartup(title, message, true, null, yesButtonDelegate, noButtonDelegate);
    }

    /// <summary>
    /// Zooms the panel in, claims the dim under GenericMessagePanel and fills both labels. It then
    /// shows either the OK button alone or the Yes and No buttons. Each non-null callback is added
    /// to the panel's matching delegate with +=, and null ones are skipped.
    /// CloseGenericMessagePanel releases the dim.
    /// </summary>
    private void GenericMessagePanelStartup(string title, string message, bool isYesNo, System.Action okButtonDelegate, System.Action yesButtonDelegate, System.Action noButtonDelegate)
    {
        GenericMessagePanelUI gmp = m_GenericMessagePanel.GetComponent<GenericMessagePanelUI>();

        JALVANEXMenuTools.ZoomSetActive(m_GenericMessagePanel, true);
        ScreenDim(true, "GenericMessagePanel");

        gmp.m_descLabel.text = message;
        gmp.m_titleLabel.text = title;

        gmp.m_okButton.SetActive(!isYesNo);
        gmp.m_yesButton.SetActive(isYesNo);
        gmp.m_noButton.SetActive(isYesNo);

        if (yesButtonDelegate != null)
        {
            gmp.m_yesButtonDelegate += yesButtonDelegate;
        }

        if (noButtonDelegate != null)
        {
            gmp.m_noButtonDelegate += noButtonDelegate;
        }

        if (okButtonDelegate != null)
        {
            gmp.m_okButtonDelegate += okButtonDelegate;
        }
    }

    public void CloseGenericMessagePanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_GenericMessagePanel, false);
        ScreenDim(false, "GenericMessagePanel");
    }

    public void ShowLevelInfoPanel()
    {
        ShowLevelInfoPanel(null);
    }

    public void ShowLevelInfoPanel(System.Action onClose)
    {
        // Stored before the panel opens, so a later Show replaces a callback that has not run yet.
        m_onLevelInfoClose = onClose;

        JALVANEXMenuTools.ZoomSetActive(m_LevelInfoPopupPanel, true);
        ScreenDim(true, "LevelInfoPanel");

        // Subscribes the selected level's LBUpdateDone to the leaderboard updates, then asks for
        // that level's leaderboard to be combined.
        Singleton<JALVANEXLeaderboards>.Instance.m_UpdatesDone += ViewModel.Instance.Context.LevelsInfo.LevelCollection.SelectedItem.LBUpdateDone;
        int currentLevel = ViewModel.Instance.Context.LevelsInfo.LevelCollection.SelectedItem.LevelNum;
        Singleton<JALVANEXLeaderboards>.Instance.CombineLeaderboards(LevelsManager.GetLeaderboardNameFor(currentLevel), true);
    }

    public void DismissLevelInfoPanel()
    {
        // Acts only while the panel is active, so a second call neither releases the dim again nor
        // reruns the callback.
        if (NGUITools.GetActive(m_LevelInfoPopupPanel))
        {
            JALVANEXMenuTools.ZoomSetActive(m_LevelInfoPopupPanel, false);
            ScreenDim(false, "LevelInfoPanel");

            if (m_onLevelInfoClose != null)
            {
                m_onLevelInfoClose();
                m_onLevelInfoClose = null;
            }
        }
    }

    public void ShowBoostLockedPanel()
    {
        // Game time stays paused while this pop-up is open; DismissBoostLockedPanel unpauses it.
        JALVANEXTime.Pause();

        JALVANEXMenuTools.ZoomSetActive(m_BoostLockedPopupPanel, true);
        ScreenDim(true, "BoostLockedPanel");

        BoostContext boost = ViewModel.Instance.Context.SelectedBoost;
        Dictionary<string, string> analyticsParams = new Dictionary<string, string>();
        analyticsParams["which"] = boost.m_boost.name;
        // Logs Game.BoostLocked with the selected boost's name under the key which.
        JALVANEXAnalytics.LogEventWithParameters("Game.BoostLocked", analyticsParams, false, false);
    }

    public void DismissBoostLockedPanel()
    {
        JALVANEXTime.UnPause();

        JALVANEXMenuTools.ZoomSetActive(m_BoostLockedPopupPanel, false);
        ScreenDim(false, "BoostLockedPanel");
    }

    public void ShowHelpPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_HelpPopupPanel, true);
        ScreenDim(true, "HelpPanel");
    }

    public void DismissHelpPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_HelpPopupPanel, false);
        ScreenDim(false, "HelpPanel");
    }

    public void ShowLivesPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_LivesPopupPanel, true);
        ScreenDim(true, "LivesPanel");
    }

    public void DismissLivesPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_LivesPopupPanel, false);
        ScreenDim(false, "LivesPanel");
    }

    public void ShowUnderConstructionPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_UnderConstructionPanel, true);
        ScreenDim(true, "UnderConstructionPanel");
    }

    public void DismissUnderConstructionPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_UnderConstructionPanel, false);
        ScreenDim(false, "UnderConstructionPanel");
    }

    public void ShowFriendsPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_FriendsPanel, true);
        ScreenDim(true, "FriendsPanel");
    }

    public void DismissFriendsPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_FriendsPanel, false);
        ScreenDim(false, "FriendsPanel");

        // After the panel closes, the selected gate unlocks if enough friends were gathered. For
        // example, 3 acquired against 3 required unlocks it, while 2 against 3 does not.
        GateContext gate = SocialGateManager.Instance.m_context.GateCollection.SelectedItem;

        if (gate.FriendsAcquired >= gate.FriendsRequired)
        {
            gate.UnlockGate();
        }
    }

    public void ShowGatePanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_GatePanel, true);
        ScreenDim(true, "GatePanel");
    }

    public void DismissGatePanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_GatePanel, false);
        ScreenDim(false, "GatePanel");
    }

    public void ShowQuestsPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_QuestsPanel, true);
        ScreenDim(true, "QuestsPanel");
    }

    public void DismissQuestsPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_QuestsPanel, false);
        ScreenDim(false, "QuestsPanel");

        GateContext gate = SocialGateManager.Instance.m_context.GateCollection.SelectedItem;

        // Syncs the lock state of the gate's next quest and unlocks the gate only when that quest
        // reports COMPLETED.
        if (gate.SyncNextQuestLockState() == QuestContext.eState.COMPLETED)
        {
            gate.UnlockGate();
        }
    }

    public void ShowMessagesPanel()
    {
        JALVANEXMenuTools.ZoomSetActive(m_MessagesPanel, true);
        ScreenDim(true, "MessagesPanel");

        // The panel closes itself when UCRequests reports there are no more messages.
        // DismissMessagesPanel removes this handler first, whether it is called from the event or
        // from elsewhere.
        UCRequests.OnNoMoreMessagesEvent += DismissMessagesPanel;
    }

    public void DismissMessagesPanel()
    {
        UCRequests.OnNoMoreMessagesEvent -= DismissMessagesPanel;

        JALVANEXMenuTools.ZoomSetActive(m_MessagesPanel, false);
        ScreenDim(false, "MessagesPanel");
    }

    public void PlayButtonPressed()
    {
        if (m_playSFX != null)
        {
            Object.Instantiate(m_playSFX);
        }

        // Cleared before closing so that the close callback, such as the exit to map set by
        // RetryControlUI, does not run when the player chooses Play.
        m_onLevelInfoClose = null;

        DismissLevelInfoPanel();

        // Resumes game time if the in-game context marks the game as paused, and clears that mark.
        if (InGameViewModel.Instance.Context.IsGamePaused)
        {
            JALVANEXTime.UnPause();
            InGameViewModel.Instance.Context.IsGamePaused = false;
        }

        // On the Main UI root, the level is picked from the map. A negative selected index does
        // nothing. Any other index loads that level, first logging Game.ReplayPrev with its star
        // count when the index is below P_MaxUnlockedLevel; for example, index 2 with a value of 5
        // logs it.
        if (AutoCreatedSingleton<UIRootManager>.Instance.ActiveRootName == UC_GameInfo.eUIRoots.Main.ToString())
        {
            Collection<LevelContext> levels = LevelsManager.Instance.GetContext().LevelCollection;

            if (levels.SelectedIndex >= 0)
            {
                if (levels.SelectedIndex < LevelsManager.Instance.GetContext().P_MaxUnlockedLevel)
                {
                    Dictionary<string, string> p = new Dictionary<string, string>();
                    p["numStars"] = levels.GetItem(levels.SelectedIndex).P_NumStars.ToString();
                    JALVANEXAnalytics.LogEventWithParameters("Game.ReplayPrev", p, false, false);
                }

                LevelsManager.Instance.LoadLevel(levels.SelectedIndex);
            }
        }

        else
        {
            // On any other root, the current level restarts. Its scene is loaded if it is not the
            // one running; otherwise the level is reset in place and BlockManager's scene
            // analytics start again.
            int nLevel = LevelsManager.Instance.GetContext().CurrentLevel;

            JALVANEXAnalytics.OnLevelRestart(nLevel.ToString(), null);

            string nLevelScene = LevelsManager.Instance.GetSceneFor(nLevel);
            if (Application.loadedLevelName != nLevelScene)
            {
                LevelsManager.Instance.LoadLevel(nLevel);
            }
            else
            {
                AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
                BlockManager.Instance.AnalyticsSceneStart();
            }
        }
    }

    public void ShowGetMorePanel()
    {
        // Game time stays paused until DismissGetMorePanel unpauses it.
        JALVANEXTime.Pause();

        BoostContext boost = ViewModel.Instance.Context.SelectedBoost;
        // The panel's store button sells the boost it is about.
        m_GetMorePopupPanel.GetComponentsInChildren<StoreButton>(true)[0].ChangeStoreItem(boost.StoreItem);
        JALVANEXMenuTools.ZoomSetActive(m_GetMorePopupPanel, true);
        ScreenDim(true, "GetMorePanel");

        Dictionary<string, string> analyticsParams = new Dictionary<string, string>();
        analyticsParams["which"] = boost.m_boost.name;
        // Logs Game.BoostOut with the selected boost's name under the key which.
        JALVANEXAnalytics.LogEventWithParameters("Game.BoostOut", analyticsParams, false, false);
    }

    public void DismissGetMorePanel()
    {
        JALVANEXTime.UnPause();

        JALVANEXMenuTools.ZoomSetActive(m_GetMorePopupPanel, false);
        ScreenDim(false, "GetMorePanel");
    }

    public void AskFriendsPressed()
    {
        // Sends an AskForLife request through UCRequests.
        UCRequests.Instance.SendRequestFor(UCRequests.eRequestType.AskForLife);
    }

    public void ShowSnappedScreen(bool bShow)
    {
        // Shows or hides the snapped panel without touching the dim or the back button.
        NGUITools.SetActive(m_SnappedPanel, bShow);
    }
}
