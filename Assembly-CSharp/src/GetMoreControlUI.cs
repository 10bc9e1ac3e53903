/*
 * Popup opened by the ViewModel's get-more delegate. Opening pauses game time and blocks the back
 * button, and a successful purchase report closes it. Only a completed close resumes time and
 * re-enables the back button, so each opening relies on a close that finishes its transition.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class GetMoreControlUI : PopupPanelTemplateUI, IUnitySerializable
{
	public GetMoreControlUI()
		: base()
	{
	}

	public override void Start()
	{
		if (MonoSingleton<ViewModel>.Exists())
		{
			// Added here and removed in OnDestroy, so the popup answers the delegate for its whole
			// lifetime.
			MonoSingleton<ViewModel>.Instance.Context.m_GetMoreDelegate += new System.Action(this.TransitionIn);
		}
		base.Start();
	}

	/// <summary>
	/// The purchase handler is attached only while the object is enabled; OnDisable removes it
	/// using an equal delegate built from the same method.
	/// </summary>
	private void OnEnable()
	{
		if (!Application.isEditor || MonoSingleton<ViewModel>.Exists())
		{
			MonoSingleton<ViewModel>.Instance.Context.m_PurchasedMoreOnDeathDelegate += new System.Action<bool>(this.TransitionOutOnPurchaseComplete);
		}
	}

	private void OnDisable()
	{
		if (MonoSingleton<ViewModel>.Exists())
		{
			MonoSingleton<ViewModel>.Instance.Context.m_PurchasedMoreOnDeathDelegate -= new System.Action<bool>(this.TransitionOutOnPurchaseComplete);
		}
	}

	/// <summary>
	/// A failed purchase leaves the panel open.
	/// </summary>
	private void TransitionOutOnPurchaseComplete(bool bSuccess)
	{
		if (bSuccess)
		{
			this.TransitionOut();
		}
	}

	public void OnDestroy()
	{
		if (MonoSingleton<ViewModel>.Exists())
		{
			MonoSingleton<ViewModel>.Instance.Context.m_GetMoreDelegate -= new System.Action(this.TransitionIn);
		}
	}

	public override void TransitionIn()
	{
		base.TransitionIn();
		// Paired with UnPause in OnTransitionOutFinished.
		JALVANEXTime.Pause();
		if (MonoSingleton<PopupManager>.Exists())
		{
			MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(false, "EOGControlUI");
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

	public GetMoreControlUI(System.UIntPtr dummy) : base(dummy)
	{
	}

	/// <summary>
	/// Only the base fields are written, since this class adds none.
	/// </summary>
	public override void Unity_Serialize()
	{
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_blockCollider);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_childPanel);
	}

	public override void Unity_Deserialize()
	{
		this.m_blockCollider = (SerializedStateReader.Instance.ReadUnityEngineObject() as Collider);
		this.m_childPanel = (SerializedStateReader.Instance.ReadUnityEngineObject() as UIPanel);
	}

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
	}
}
