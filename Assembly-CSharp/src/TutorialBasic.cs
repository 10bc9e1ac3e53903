/*
 * Runs one step of a chained tutorial. When enabled, it can pause time, then waits for the level
 * and block managers. Outside the editor it switches itself off if a later level is already
 * unlocked. Otherwise it blocks block moving or rotating, waits out the goal panel, fades in its
 * panels and spawns a tip. When the tip finishes or CompleteTutorial is called, NextTutorial logs
 * analytics, can hand the open tip to the next step, hides this object and enables the next one.
 * OnDisable undoes the pause, tip and blocks, and OnReset restores the starting enabled state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(JALVANEXResetable))]
public class TutorialBasic : MonoBehaviour, JALVANEXNotifyReset
{
	public TutorialBasic m_nextTutorial;
	public LocalizedString m_title, m_label;

	public bool m_pause;
	public bool m_autoCloseTip;
	public bool m_longTip;
	public bool m_saveTipForNextTutorial;
	public bool m_preventMove, m_preventRotate;

	protected bool m_initialEnabled;
	protected TipsPanelController.Tip m_tip;
	JALVANEXAnalytics.TimedEvent m_tutTimedEvent;

	void Awake()
	{
		// The inspector enabled state is kept for OnReset. A tutorial that starts disabled also
		// hides its object until a previous step activates it.
		m_initialEnabled = enabled;
		if (!m_initialEnabled) { gameObject.SetActive(false); }

		gameObject.GetComponent<JALVANEXResetable>().m_bAlwaysExists = true;
	}

	public void NextTutorial()
	{
		int level = LevelsManager.Instance.GetContext().CurrentLevel;
		JALVANEXAnalytics.LogEvent("Onboarding.TutDone_" + level + "_" + name, true, false);
		JALVANEXAnalytics.PushEvents();
		// If the tip wasnt auto-closed, save it for the next tutorial.
		if (m_tip != null && m_saveTipForNextTutorial && m_nextTutorial != null)
		{
			// SpawnTip only spawns when m_tip is null, so the next step keeps this tip, and the
			// tip's completion now drives that step.
			m_nextTutorial.m_tip = m_tip;
			m_tip.onComplete = m_nextTutorial.OnTipFinished;
		
			// Clearing m_tip stops the OnDisable caused by the next statement from closing the
			// handed-over tip.
			m_tip = null;
		}

		// Disabling runs OnDisable at once, which unpauses, closes any tip still held and lifts
		// the move and rotate blocks.
		enabled = false;
		if (gameObject.GetComponent<UIPanel>())
		{
			// The root is deactivated by ClosePanel after the 0.15 second fade, while child panels
			// only fade.
			StartCoroutine(InGameViewModel.FadePanel(gameObject, false, 0.15f, ClosePanel));
			UIPanel[] panels = gameObject.GetComponentsInChildren<UIPanel>();
			for (int i = 0; i < panels.Length; i++)
			{
				if (panels[i].gameObject != gameObject)
					StartCoroutine(InGameViewModel.FadePanel(panels[i].gameObject, false, 0.15f));
			}
		}
		else
		{
			// Instant
			gameObject.SetActive(false);
		}

		// Activate the next tutorial if it's referenced.
		if (m_nextTutorial != null)
		{
			// Activating and then enabling makes the next step's OnEnable start its own SpawnTip.
			m_nextTutorial.gameObject.SetActive(true);
			m_nextTutorial.enabled = true;
		}
	}

	public void ClosePanel()
	{
		gameObject.SetActive(false);
	}

	protected virtual void OnEnable()
	{
		// Each Pause here is matched by the UnPause in OnDisable.
		if (m_pause) { JALVANEXTime.Pause(); }
		StartCoroutine(SpawnTip());
	}

	protected virtual void OnDisable()
	{
		if (m_tutTimedEvent != null)
		{
			m_tutTimedEvent.Dispose();
			m_tutTimedEvent = null;
		}

		if (m_pause)
		{
			JALVANEXTime.UnPause();
		}
		if (TipsPanelController.Exists() && m_tip != null)
		{
			// The callback is cleared first, so closing the tip cannot route back into
			// OnTipFinished.
			m_tip.onComplete = null;
			TipsPanelController.Instance.CloseTip(m_tip);
		}

		if (m_preventMove && BlockManager.Exists())
			BlockManager.Instance.m_preventMoving.Remove(this);
		if (m_preventRotate && BlockManager.Exists())
			BlockManager.Instance.m_preventRotating.Remove(this);

		m_tip = null;
	}

	protected void CompleteTutorial()
	{
		NextTutorial();
	}

	IEnumerator SpawnTip()
	{
		while (!BlockManager.Exists()) { yield return 0; }
		while (!LevelsManager.Exists()) { yield return 0; }
		int currlvl = LevelsManager.Instance.GetContext().CurrentLevel;
		// Example: current level 3 with max unlocked level 5 turns the step off. Clearing
		// m_initialEnabled keeps OnReset from bringing it back.
		if ((!Application.isEditor)
		 && LevelsManager.Instance.GetContext().P_MaxUnlockedLevel > currlvl)
		{
			m_initialEnabled = false;
			this.enabled = false;
			this.gameObject.SetActive(false);
			yield break;
		}

		if (m_preventMove)
			BlockManager.Instance.m_preventMoving.Add(this);
		if (m_preventRotate)
			BlockManager.Instance.m_preventRotating.Add(this);

		m_tutTimedEvent = new JALVANEXAnalytics.TimedEvent("Onboarding.TutStart_" + currlvl + "_" + this.name, null, false);

		// WAIT FOR GOAL PANEL TO LEAVE
		if (LevelsManager.Instance.GetContext().LevelCollection.SelectedItem.GoalPanelState == default(LevelContext.InitialGoalPanelState))
		{
			List<GameObject> activeGOs = new List<GameObject>();
			for (int i = 0; i < transform.childCount; i++)
			{
				GameObject go = transform.GetChild(i).gameObject;
				if (go.activeSelf)
				{
					go.SetActive(false);
					activeGOs.Add(go);
				}
			}
			yield return 0;
			while (InitialGoalPanelController.IsPanelUp) { yield return 0; }

			for (int i = 0; i < activeGOs.Count; i++)
			{
				activeGOs[i].SetActive(true);
			}
		}

		UIPanel[] panels = gameObject.GetComponentsInChildren<UIPanel>();
		foreach (UIPanel p in panels)
		{
			StartCoroutine(InGameViewModel.FadePanel(p.gameObject, true, 0.15f));
		}

		// WAIT A FRAME TO MAKE SURE TIPS ARE COMPLETELY REMOVED
		yield return 0;

		TipsPanelController tpc = TipsPanelController.Instance;
		if (!Application.isEditor || tpc != null)
		{
			// A tip handed over by the previous step is kept. A new one needs both title and label
			// to be non-empty.
			if (m_tip == null && !string.IsNullOrEmpty(m_title) && !string.IsNullOrEmpty(m_label))
			{
				m_tip = tpc.SpawnTip(m_title, m_label, m_autoCloseTip, OnTipFinished, m_longTip);
			}
		}

		StartCoroutine(CheckLevelQuit());
	}

	IEnumerator CheckLevelQuit()
	{
		while (!BlockManager.Exists()) { yield return 0; }
		yield return 0;
		// Any block manager state other than the default turns this step off.
		while (BlockManager.Instance.m_state == default(BlockManager.eState)) { yield return 0; }

		// Kill the tip.
		this.enabled = false;
		this.gameObject.SetActive(false);
	}

	protected virtual void OnTipFinished()
	{
		// A tip finishing after this step was disabled does not advance the chain.
		if (enabled) { NextTutorial(); }
	}

	public virtual void OnReset()
	{
		// Stops SpawnTip and CheckLevelQuit so they cannot act on the restored state.
		StopAllCoroutines();
		if (m_initialEnabled)
		{
			// Disabling before activating ensures that setting enabled back to true triggers
			// exactly one fresh OnEnable.
			enabled = false;
			gameObject.SetActive(true);
			enabled = true;
		}
		else
		{
			gameObject.SetActive(false);
			enabled = false;
		}

		if (m_tutTimedEvent != null)
		{
			m_tutTimedEvent.Dispose();
			m_tutTimedEvent = null;
		}
	}

}
