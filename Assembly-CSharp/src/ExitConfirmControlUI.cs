/*
 * Confirms quitting a level in progress. On opening, it shows a dimmed confirmation only after the
 * player's first move; otherwise it records the quit and exits to the map at once. Quit and Play
 * each store an action and close the panel. OnTransitionOutFinished runs that action once the
 * closing transition ends and then clears it, so the next step starts only after the panel is
 * gone.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class ExitConfirmControlUI : PopupPanelTemplateUI, IUnitySerializable
{
	/// <summary>
	/// Signature of the action held until the closing transition finishes.
	/// </summary>
	private delegate void transitionOutDelegate();

	public InGameHUDController m_hudControl;

	public HUDPauseControlUI m_pauseControl;

	public LevelFailedControlUI m_failedControl;

	/// <summary>
	/// Pending action set by Quit or Play and consumed in OnTransitionOutFinished.
	/// </summary>
	private ExitConfirmControlUI.transitionOutDelegate m_transitionOutDel;

	public ExitConfirmControlUI()
		: base()
	{
	}

	public override void TransitionIn()
	{
		// Without a fail condition, or before the first move, the panel is never shown and no
		// stored action is involved.
		if (MonoSingleton<BlockManager>.Instance.FailCond != null && MonoSingleton<BlockManager>.Instance.FailCond.HasTakenFirstMove)
		{
			base.TransitionIn();
			this.ScreenDimHUDOn();
			return;
		}
		JALVANEXAnalytics.OnLevelQuit(null);
		this.m_hudControl.ExitToMap();
	}

	public override void TransitionOut()
	{
		base.TransitionOut();
		this.ScreenDimHUDOff();
	}

	public void QuitButtonPressed()
	{
		JALVANEXAnalytics.OnLevelQuit(null);
		// Deferred until closing finishes: marks the level lost, releases the held piece, stops
		// spawning and opens the failed control's retry panel.
		this.m_transitionOutDel = delegate
		{
			MonoSingleton<BlockManager>.Instance.m_state = BlockManager.eState.LOST;
			MonoSingleton<BlockManager>.Instance.ReleasePiece();
			MonoSingleton<BlockDeliveryBase>.Instance.StopSpawning();
			this.m_failedControl.m_retryControl.TransitionIn();
		};		this.TransitionOut();
	}

	public void PlayButtonPressed()
	{
		// Resumes play through the pause control's OpenPanelNoPause once the panel has closed.
		this.m_transitionOutDel = this.m_pauseControl.OpenPanelNoPause;
		this.TransitionOut();
	}

	public override void OnTransitionOutFinished()
	{
		// Null when the panel closes without Quit or Play having been pressed since it last closed.
		if (this.m_transitionOutDel != null)
		{
			this.m_transitionOutDel();
			this.m_transitionOutDel = null;
		}
		base.OnTransitionOutFinished();
	}

	public ExitConfirmControlUI(System.UIntPtr dummy) : base(dummy)
	{
	}

	/// <summary>
	/// The write order must match the read order in Unity_Deserialize; the pending action is not
	/// written.
	/// </summary>
	public override void Unity_Serialize()
	{
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_blockCollider);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_childPanel);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_hudControl);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_pauseControl);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_failedControl);
	}

	public override void Unity_Deserialize()
	{
		this.m_blockCollider = (SerializedStateReader.Instance.ReadUnityEngineObject() as Collider);
		this.m_childPanel = (SerializedStateReader.Instance.ReadUnityEngineObject() as UIPanel);
		this.m_hudControl = (SerializedStateReader.Instance.ReadUnityEngineObject() as InGameHUDController);
		this.m_pauseControl = (SerializedStateReader.Instance.ReadUnityEngineObject() as HUDPauseControlUI);
		this.m_failedControl = (SerializedStateReader.Instance.ReadUnityEngineObject() as LevelFailedControlUI);
	}

	/// <summary>
	/// Replaces each non-null reference with the instance the remapper returns.
	/// </summary>
	public override void Unity_RemapPPtrs()
	{
		if (this.m_blockCollider != null)
		{
			this.m_blockCollider = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_blockCollider) as Collider);
		}
		if (this.m_childPanel != null)
		{
			this.m_childPanel = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_childPanel) as UIPanel);
		}
		if (this.m_hudControl != null)
		{
			this.m_hudControl = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_hudControl) as InGameHUDController);
		}
		if (this.m_pauseControl != null)
		{
			this.m_pauseControl = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_pauseControl) as HUDPauseControlUI);
		}
		if (this.m_failedControl != null)
		{
			this.m_failedControl = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_failedControl) as LevelFailedControlUI);
		}
	}
}
