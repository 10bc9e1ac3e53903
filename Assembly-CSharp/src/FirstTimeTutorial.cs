/*
 * Shows a one-time intro panel over a dimmed screen unless the player's firstTutorial flag is set,
 * and sets that flag when the panel's button is pressed. OnEnable defers the check to a coroutine
 * until the popup manager and player exist. Base enable runs only on the path that shows the
 * panel, and base disable runs only while the flag reads false.
 */
using System.Collections;
using Prime31;
using UnityEngine;

public class FirstTimeTutorial : TutorialBasic
{
	public GameObject m_panel;

	protected override void OnEnable ()
	{
		StartCoroutine(WaitPopupManager());
	}

	private IEnumerator WaitPopupManager()
	{
		while (!MonoSingleton<PopupManager>.Exists() || !AutoCreatedSingleton<JALVANEXPlayer>.Exists())
		{
			yield return 0;
		}

		Debug.Log ("Checking for first tutorial: " + AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["firstTutorial"].AsBool(), "game");

		if(AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["firstTutorial"].AsBool())
        {
			// Skip tutorial and disable

		    m_initialEnabled = false;
		    enabled = false;
		    gameObject.SetActive(false);
		}
		else
		{
			base.OnEnable();

			JALVANEXMenuTools.ZoomSetActive(m_panel, true);
			MonoSingleton<PopupManager>.Instance.ScreenDim(true, "FirstTimeTutorial");
		}
	}

	protected override void OnDisable()
	{
		if (!AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["firstTutorial"].AsBool())
		{
			base.OnDisable();
		}
	}

	public void ButtonPressed()
	{
		JALVANEXMenuTools.ZoomSetActive(m_panel, false);
		MonoSingleton<PopupManager>.Instance.ScreenDim(false, "FirstTimeTutorial");
		CompleteTutorial();
		
		// Set the flag.
		AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["firstTutorial"].SetValue(1);
		AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();

		MonoSingleton<PopupManager>.Instance.PlayButtonPressed();
	}
}
