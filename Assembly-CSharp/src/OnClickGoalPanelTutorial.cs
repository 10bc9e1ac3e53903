/*
 * Waits until the goal panel is no longer up, skips one frame, then waits for a left-button
 * release. It then tells a GoalsPanel-tagged controller that its countdown finished and completes
 * the step.
 */
using System.Collections;
using UnityEngine;

public class OnClickGoalPanelTutorial : OnClickTutorial
{
    protected override IEnumerator WaitClick()
    {
        while(InitialGoalPanelController.IsPanelUp)
        {
            yield return null;
        }

        yield return null;
        while (!AutoCreatedSingleton<InputPoller>.Instance.GetMouseButtonUp(0))
        {
            yield return null;
        }

        var go = GameObject.FindGameObjectWithTag("GoalsPanel");
        // If no tagged object or controller is found, the step still completes.
        if (go != null)
        {
            var g = go.GetComponent<InitialGoalPanelController>();
            if (g != null)
            {
                g.CountdownFinished();
            }
        }

        CompleteTutorial();
    }
}
