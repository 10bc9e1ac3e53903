/*
 * Shows a message popup with yes, no and OK buttons, each running an action set by the caller.
 * After any button's action runs, all three actions are cleared and the popup manager is asked to
 * close the panel. As a result, an action fires at most once per display and must be set again
 * before the next one. The actions are not part of the serialized state.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class GenericMessagePanelUI : MonoBehaviour, IUnitySerializable
{
	public UILabel m_descLabel;

	public UILabel m_titleLabel;

	public GameObject m_yesButton;

	public GameObject m_noButton;

	public GameObject m_okButton;

	/// <summary>
	/// Callers assign these three before showing the panel; any may be null, in which case that
	/// button only closes it.
	/// </summary>
	public System.Action m_yesButtonDelegate;

	public System.Action m_noButtonDelegate;

	public System.Action m_okButtonDelegate;

	public PopupManager m_popupManager;

	public GenericMessagePanelUI()
		: base()
	{
	}

	public void YesButtonPressed()
	{
		if (this.m_yesButtonDelegate != null)
		{
			this.m_yesButtonDelegate();
		}
		this.AnyButtonPressed();
	}

	public void NoButtonPressed()
	{
		if (this.m_noButtonDelegate != null)
		{
			this.m_noButtonDelegate();
		}
		this.AnyButtonPressed();
	}

	public void OkButtonPressed()
	{
		if (this.m_okButtonDelegate != null)
		{
			this.m_okButtonDelegate();
		}
		this.AnyButtonPressed();
	}

	/// <summary>
	/// Subtracting a delegate from its whole self leaves null, so each field is emptied. Since this
	/// runs after the handler, anything the handler assigned during its call is cleared too.
	/// </summary>
	private void AnyButtonPressed()
	{
		if (this.m_okButtonDelegate != null)
		{
			this.m_okButtonDelegate -= this.m_okButtonDelegate;
		}
		if (this.m_noButtonDelegate != null)
		{
			this.m_noButtonDelegate -= this.m_noButtonDelegate;
		}
		if (this.m_yesButtonDelegate != null)
		{
			this.m_yesButtonDelegate -= this.m_yesButtonDelegate;
		}
		// Closing is left to the popup manager, so m_popupManager must be set.
		this.m_popupManager.CloseGenericMessagePanel();
	}

	public GenericMessagePanelUI(System.UIntPtr dummy) : base(dummy)
	{
	}

	/// <summary>
	/// Writes only the six object references, in the order Unity_Deserialize reads them.
	/// </summary>
	public override void Unity_Serialize()
	{
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_descLabel);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_titleLabel);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_yesButton);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_noButton);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_okButton);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_popupManager);
	}

	public override void Unity_Deserialize()
	{
		this.m_descLabel = (SerializedStateReader.Instance.ReadUnityEngineObject() as UILabel);
		this.m_titleLabel = (SerializedStateReader.Instance.ReadUnityEngineObject() as UILabel);
		this.m_yesButton = (SerializedStateReader.Instance.ReadUnityEngineObject() as GameObject);
		this.m_noButton = (SerializedStateReader.Instance.ReadUnityEngineObject() as GameObject);
		this.m_okButton = (SerializedStateReader.Instance.ReadUnityEngineObject() as GameObject);
		this.m_popupManager = (SerializedStateReader.Instance.ReadUnityEngineObject() as PopupManager);
	}

	/// <summary>
	/// Replaces each non-null reference with the instance the remapper returns.
	/// </summary>
	public override void Unity_RemapPPtrs()
	{
		if (this.m_descLabel != null)
		{
			this.m_descLabel = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_descLabel) as UILabel);
		}
		if (this.m_titleLabel != null)
		{
			this.m_titleLabel = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_titleLabel) as UILabel);
		}
		if (this.m_yesButton != null)
		{
			this.m_yesButton = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_yesButton) as GameObject);
		}
		if (this.m_noButton != null)
		{
			this.m_noButton = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_noButton) as GameObject);
		}
		if (this.m_okButton != null)
		{
			this.m_okButton = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_okButton) as GameObject);
		}
		if (this.m_popupManager != null)
		{
			this.m_popupManager = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_popupManager) as PopupManager);
		}
	}
}
