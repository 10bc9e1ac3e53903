/*
 * Runs the goal panel shown before a level. On reset, a SUPPRESSED level skips straight to the
 * finished state; otherwise time is paused, the goal items are hidden and the panel transitions
 * in. Once it is in, ShowGoals adds a fail-condition item once, then slides each goal in a second
 * apart. It next starts Countdown unless the state is HOLD. Countdown shows 5 to 1 and then GO,
 * after which CountdownFinished unpauses and transitions out, and OnClickThroughPressed skips
 * ahead one stage. The static IsPanelUp is set on entry and cleared when the exit finishes, which
 * also deactivates any activated boosts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InitialGoalPanelController : PopupPanelTemplateUI
{
    GameObject m_failInst = null;
    public GameObject m_failPrefab;
    public Transform m_goals;
    public AudioClip[] m_countdownSFX;
    public UILabel m_countdown;
    /// <summary>
    /// Records whether this panel issued JALVANEXTime.Pause, so it unpauses only its own pause and
    /// only once.
    /// </summary>
    private bool isPaused;
    private int m_countdownLength = 5;
    private LocalizedString m_go = new LocalizedString("GO");

    public static bool IsPanelUp
    {
        get;
        private set;
    }
    #region Unity Overrides

    public override void OnReset()
    {
        base.OnReset();

        m_countdown.enabled = false;
        switch (SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection.SelectedItem.GoalPanelState)
        {
            case LevelContext.InitialGoalPanelState.SUPPRESSED:
                // Calls the finish handler directly, so IsPanelUp is cleared and boosts are
                // processed without showing the panel or pausing.
                OnTransitionOutFinished();
                break;

            default:
                if(!isPaused)
                {
                    isPaused = true;
                    JALVANEXTime.Pause();
                }

				var objs = m_goals.GetComponent<UIGrid> ().GetGridObjects ();
				for (int i = 0; i < objs.Count; i++)
                {
                     // Hidden here so ShowGoals can reveal them one at a time.
                     NGUITools.SetActive(objs[i].gameObject, false);
                }

                TransitionIn();
                break;
        }
    }

    public override void TransitionIn()
    {
        // Set only when no transition is already running.
        if (!transitioning)
        {
            IsPanelUp = true;
        }

        base.TransitionIn();
        // The pause button is hidden while the panel is up; CountdownFinished shows it again.
        MonoSingleton<InGameViewModel>.Instance.m_pauseButton.SetActive(false);
    }


    public override void TransitionOut()
    {
        base.TransitionOut();
        ScreenDimHUDOff();
    }

    public override void OnTransitionOutFinished()
    {
        // This replaces the base handler without calling it, clearing transitioning and hiding
        // m_childPanel itself.
        transitioning = false;
        m_childPanel.gameObject.SetActive(false);
        IsPanelUp = false;
        ProcessBoosts();
    }

    public override void OnTransitionInFinished()
    {
        base.OnTransitionInFinished();
        ScreenDimHUDOn();
        StartCoroutine("ShowGoals");

    }
    #endregion

    IEnumerator ShowGoals()
    {
        // The fail item is built at most once for this component, since nothing sets m_failInst
        // back to null on reset.
        if(!MonoSingleton<BlockManager>.Instance.m_isAcademyLevel && m_failInst == null && MonoSingleton<BlockManager>.Instance.FailCond != null)
        {
            m_failInst = Instantiate(m_failPrefab) as GameObject;
            m_failInst.transform.parent = m_goals.transform;
            m_failInst.transform.localScale = Vector3.one;
            m_failInst.transform.localScale = Vector3.one;
            m_failInst.transform.localPosition = new Vector3(0, 0, -1);
            m_goals.GetComponent<UIGrid> ().Reposition ();
        }

		var objs = m_goals.GetComponent<UIGrid> ().GetGridObjects ();

        for (int i = 0; i < objs.Count ; i ++)
        {
            NGUITools.SetActive(objs[i].gameObject, true);
            // Each item tweens from offscreen right back to its grid position, with
            // ignoretimescale set so the slide does not depend on Time.timeScale.
            iTween.MoveFrom(objs[i].gameObject, iTween.Hash("position", InGameViewModel.GetOffscreenRight(objs[i]), "islocal", true, "time", .5f, "ignoretimescale", true, "easetype", iTween.EaseType.easeOutCirc));

            yield return StartCoroutine(JALVANEXMiscTools.Delay(1));

        }

        // In HOLD the goals stay on screen, and neither this method nor OnClickThroughPressed
        // starts the countdown.
        if (SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection.SelectedItem.GoalPanelState != LevelContext.InitialGoalPanelState.HOLD)
        {
            StartCoroutine("Countdown");
        }
        
    }

    /// <summary>
    /// Countdown routine.
    /// </summary>
    IEnumerator Countdown()
    {
        BasicSound bs = GetComponent<BasicSound>();

        // Make sure everything is active
		var objs = m_goals.GetComponent<UIGrid> ().GetGridObjects ();
		for (int i = 0; i < objs.Count; i ++)
        {
            NGUITools.SetActive(objs[i].gameObject, true);
        }

        // Show the counter
        m_countdown.enabled = true;
        // With length 5 the loop runs for 5, 4, 3, 2, 1 and 0, which is six one-second ticks, and
        // 0 shows m_go.
        int countdown = m_countdownLength;

        while (countdown >= 0)
        {
            // The clip index is the current count, e.g. with 4 clips only counts 3 to 0 play a
            // sound, and clip 0 plays with GO.
            if(countdown < m_countdownSFX.Length)
            {
                bs.Play(m_countdownSFX[countdown]);
            }

            m_countdown.text = countdown > 0 ? countdown.ToString() : m_go;

            IEnumerator delay = JALVANEXMiscTools.Delay(1);
            // Stepping the Delay enumerator inside this coroutine keeps the wait part of
            // Countdown, so stopping Countdown by name also ends the wait.
            while (delay.MoveNext())
            {
                yield return delay.Current;
            }
            countdown--;
        }

        CountdownFinished();
    }

    public void OnClickThroughPressed()
    {
        if (SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection.SelectedItem.GoalPanelState != LevelContext.InitialGoalPanelState.HOLD)
        {
            // The enabled label tells which stage is running. During the count, the level starts
            // now; during ShowGoals, the countdown begins early and first activates any goals not
            // yet revealed.
            if (m_countdown.enabled)
            {
                StopCoroutine("Countdown");
                CountdownFinished();
            }
            else
            {
                StopCoroutine("ShowGoals");
                StartCoroutine("Countdown");
            }
        }
    }

    public void CountdownFinished()
    {
        if (isPaused)
        {
            isPaused = false;
            JALVANEXTime.UnPause();
        }
        m_blockCollider.enabled = false;
        m_countdown.enabled = false;
        TransitionOut();
        MonoSingleton<InGameViewModel>.Instance.m_pauseButton.SetActive(true);

    }

    private void ProcessBoosts()
    {
        // Any boost still activated is switched off and ApplyBoost(false) is called for it.
        EZData.Collection<BoostContext> activeBoosts = MonoSingleton<InGameViewModel>.Instance.Context.LevelsInfo.LevelCollection.SelectedItem.BoostCollection;
        for (int i = 0; i < activeBoosts.Count; i++)
        {
            BoostContext bc = activeBoosts.GetItem(i);
            if (bc.P_IsActivated)
            {
                bc.P_IsActivated = false;
                bc.m_boost.ApplyBoost(false);
            }
        }
    }
}
