/*
 * Lose pop-up shown in game. Sliding in fades the music, plays the lose sound, pauses time and
 * dims the HUD, and sliding out removes the dim; once the slide-out finishes, time is unpaused. At
 * that point it either exits to the map or, after Retry, opens the level-info pop-up with exiting
 * to the map as its close callback.
 */
using UnityEngine;

public class RetryControlUI : PopupPanelTemplateUI
{
    public InGameHUDController m_hudControl;
    private bool retry = false;

    public override void TransitionIn()
    {
        base.TransitionIn();

        MusicPlayer.Instance.FadeOut(true, 0.25f);

            Instantiate(BlockManager.Instance.m_sfxLose);

            JALVANEXTime.Pause();

            retry = false;
        // The building inspector is shown first only when the test value is 0, false or empty;
        // null or any other value skips it.
        string autoShowAb = AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestValue("ShowInspectorBeforeUpsell");
        if(autoShowAb != null)
        {
            switch(autoShowAb)
            {
                case "0":
                case "false":
                case "":
                    ScoreVisual.Instance.ShowBuildingInspector();
                    break;

                default:
                    break;
            }
        }
        
        ScreenDimHUDOn();
    }

    public override void TransitionOut()
    {
        // Checked before the base call sets the flag, so the inspector is hidden only when a new
        // slide-out actually starts.
        if(!transitioning)
        {
            ScoreVisual.Instance.HideBuildingInspector();
        }

        base.TransitionOut();

        ScreenDimHUDOff();
    }

    public override void OnTransitionOutFinished()
    {
        base.OnTransitionOutFinished();

        JALVANEXTime.UnPause();

        if (retry)
        {
            // Closing level info without pressing Play exits to the map; PlayButtonPressed clears
            // this callback.
            PopupManager.Instance.ShowLevelInfoPanel(() => m_hudControl.ExitToMap());
        }
        else
        {
            m_hudControl.ExitToMap();
        }
    }

    public void OnRetryPressed()
    {
        // With no lives left, the lives pop-up opens and this panel stays. Otherwise retry is
        // flagged and the panel slides out.
        if (MonoSingleton<InGameViewModel>.Instance.Context.PlayerInfo.Lives <= 0)
        {
            PopupManager.Instance.ShowLivesPanel();
        }
        else
        {
            retry = true;
            TransitionOut();
        }
    }
}
