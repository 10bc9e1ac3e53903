using UnityEngine;
using System.Collections;


public class WaitTutorial: TutorialBasic
{
    public float time;

    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(Wait());
    }

    IEnumerator Wait()
    {
        // Uses Unity's WaitForSeconds while paused, otherwise the game's own delay, then completes
        // either way.
        if (JALVANEXTime.IsPaused())
        {
            yield return new WaitForSeconds(time);
        }
        else
        {
            yield return StartCoroutine(JALVANEXMiscTools.Delay(time));
        }

        CompleteTutorial();
    }
}
