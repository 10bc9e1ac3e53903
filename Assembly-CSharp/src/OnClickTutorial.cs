/*
 * Base tutorial step that completes on a mouse-button release. Enabling starts WaitClick, which
 * waits two frames, then for the goal panel to be down, then one more frame. It keeps the back
 * button disabled while polling for button 0 to go up, then re-enables it and completes.
 * Subclasses override WaitClick to change this order.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class OnClickTutorial : TutorialBasic {

    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(WaitClick());
    }

    protected virtual IEnumerator WaitClick()
    {
        yield return null;
        yield return null;
        while(InitialGoalPanelController.IsPanelUp)
        {
            yield return null;
		}
        yield return null;
        // In the editor the popup manager is touched only if it already exists; in builds it is
        // always accessed.
        if(MonoSingleton<PopupManager>.Exists() || !Application.isEditor)
            MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(false, "OnClickTutorial");
        while (!AutoCreatedSingleton<InputPoller>.Instance.GetMouseButtonUp(0))
        {
            yield return null;
        }
        if (MonoSingleton<PopupManager>.Exists() || !Application.isEditor)
            MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(true, "OnClickTutorial");
        CompleteTutorial();
    }
}
