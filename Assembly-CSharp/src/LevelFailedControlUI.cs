/*
 * Runs the level-failed popup, opened through the ViewModel's level-failed delegate. On academy
 * levels TransitionIn shows nothing: it stops spawning, logs the failure and a restart, resets the
 * level and gives a life back. Otherwise it pauses time, dims the HUD, blocks the back button and
 * reveals the buttons one by one. Leaving without a purchase clears pieces, opens the retry panel,
 * shows a rewarded-video ad and logs the failure. After a purchase, OnGetMoreFinished leaves the
 * popup and resumes the level instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelFailedControlUI : PopupPanelTemplateUI
{
    public RetryControlUI m_retryControl;
    public GameObject[] m_buttons;

    /// <summary>
    /// This flag picks the TransitionOut branch. It is set only by a successful purchase and
    /// cleared in each OnTransitionInFinished.
    /// </summary>
    private bool boughtMore = false;
    
    public override void Start()
    {
        if (MonoSingleton<ViewModel>.Exists())
        {
            MonoSingleton<ViewModel>.Instance.Context.m_LevelFailedDelegate += this.TransitionIn;
        }

        base.Start();
    }

    public override void OnReset()
    {
        base.OnReset();
        foreach( var but in m_buttons )
        {
            // Hidden on reset so ShowButtons can reveal them in turn.
            but.SetActive( false );
        }
    }

    void OnDestroy()
    {
        if (MonoSingleton<ViewModel>.Exists())
        {
            MonoSingleton<ViewModel>.Instance.Context.m_LevelFailedDelegate -= this.TransitionIn;
        }
    }

    public override void OnTransitionInFinished()
    {
        base.OnTransitionInFinished();
        StartCoroutine( ShowButtons() );
        boughtMore = false; 
    }

    #region PopupPanelTemplateUI
    public override void TransitionIn()
    {

        if(MonoSingleton<BlockManager>.Instance.m_isAcademyLevel)
        {
            MonoSingleton<BlockDeliveryBase>.Instance.StopSpawning();
            MonoSingleton<BlockManager>.Instance.DestroyExtraPieces();
            JALVANEXAnalytics.OnLevelFailed(new Dictionary<string, string>() { { "scene", Application.loadedLevelName } });
            AutoCreatedSingleton<UC_Analytics>.Instance.NotifyFailed();
            var level = SingletonResource<LevelsManager>.Instance.GetContext().CurrentLevel;
            JALVANEXAnalytics.OnLevelRestart(level.ToString());
            AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
            MonoSingleton<BlockManager>.Instance.AnalyticsSceneStart();
            AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.GainLife();
        }
        else
        {
            if (!transitioning)
            {
                // Values "", "0" and "false" mean off; any other value shows the building
                // inspector first. It is checked only when no transition is running, and the
                // purchase path in TransitionOut hides the inspector again.
                switch (AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestValue("ShowInspectorBeforeUpsell"))
                {
                    case "":
                    case "0":
                    case "false":
                        break;
                    default:
                        SingletonResource<ScoreVisual>.Instance.ShowBuildingInspector();
                        break;
                }
            }

            base.TransitionIn();
            // This pairs with the UnPause in OnTransitionOutFinished.
            JALVANEXTime.Pause();
            ScreenDimHUDOn();
            if (MonoSingleton<PopupManager>.Exists())
            {
                MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(false, "EOGControlUI");
            }
        }
    }

    public override void OnTransitionOutFinished()
    {
        base.OnTransitionOutFinished();
        JALVANEXTime.UnPause();
        if (MonoSingleton<PopupManager>.Exists())
        {
            MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(true, "EOGControlUI");
        }
    }

    public override void TransitionOut()
    {

        base.TransitionOut();

        if (!boughtMore)
        {
            MonoSingleton<BlockDeliveryBase>.Instance.StopSpawning();
            MonoSingleton<BlockManager>.Instance.DestroyExtraPieces();
            m_retryControl.TransitionIn();
            if (AutoCreatedSingleton<JALVANEXAdManager>.Exists())
            {
				AutoCreatedSingleton<JALVANEXAdManager>.Instance.ShowAd(UC_AdsCfg.eAdLocations.RewardedVid.ToString(), true);
            }

            JALVANEXAnalytics.OnLevelFailed(new Dictionary<string, string>() { { "scene", Application.loadedLevelName } });
            AutoCreatedSingleton<UC_Analytics>.Instance.NotifyFailed();
        }
        else
        {
            switch (AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestValue("ShowInspectorBeforeUpsell"))
            {
                case "":
                case "0":
                case "false":
                    break;
                default:
                    SingletonResource<ScoreVisual>.Instance.HideBuildingInspector();
                    break;
            }
        }

        ScreenDimHUDOff();
    }
    #endregion

    private IEnumerator ShowButtons()
    {
        IEnumerator delay = JALVANEXMiscTools.Delay( .2f );
        while( delay.MoveNext() )
        {
            yield return delay.Current;
        }
        // The first button appears after 0.2 s, then one every 0.15 s, e.g. three buttons finish
        // at about 0.2 + 3 × 0.15 = 0.65 s.
        for( int i = 0; i < m_buttons.Length; ++i )
        {
            m_buttons[ i ].gameObject.SetActive( true );
            delay = JALVANEXMiscTools.Delay( .15f );
            while( delay.MoveNext() )
            {
                yield return delay.Current;
            }
        }
    }

    public void OnKeepPlayingPressed()
    {
        // This only subscribes; OnGetMoreFinished removes the handler on its first call, whatever
        // the result.
        MonoSingleton<ViewModel>.Instance.Context.m_PurchasedMoreOnDeathDelegate += OnGetMoreFinished;
    }

    public void OnGetMoreFinished(bool purchased)
    {
        MonoSingleton<ViewModel>.Instance.Context.m_PurchasedMoreOnDeathDelegate -= OnGetMoreFinished;
        if (purchased)
        {
            boughtMore = true;
            TransitionOut();
            // Runs after TransitionOut with boughtMore true, so spawning is not stopped and the
            // retry panel does not open.
            MonoSingleton<BlockManager>.Instance.ResumeFromFail();
        }
    }
}
